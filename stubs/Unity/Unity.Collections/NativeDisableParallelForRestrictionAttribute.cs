// Stand-in for Unity.Collections.NativeDisableParallelForRestrictionAttribute (Unity.Collections): plain marker.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute
    {
    }
}
