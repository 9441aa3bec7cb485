// Stand-in for Unity.Collections.NotBurstCompatibleAttribute (Unity.Collections): plain marker.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.All)]
    public class NotBurstCompatibleAttribute : Attribute
    {
    }
}
