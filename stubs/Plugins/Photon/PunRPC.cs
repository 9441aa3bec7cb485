// Stand-in for PunRPC (PUN classic): marks the methods that PhotonView.RPC may call by name.
using System;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}
