// Stand-in for Unity.Burst.NoAliasAttribute (Unity.Burst): plain marker.
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class NoAliasAttribute : Attribute
    {
    }
}
