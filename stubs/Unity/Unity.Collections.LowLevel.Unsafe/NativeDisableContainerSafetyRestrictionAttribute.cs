// Stand-in for Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestrictionAttribute (Unity.Collections): plain marker.
using System;

namespace Unity.Collections.LowLevel.Unsafe
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableContainerSafetyRestrictionAttribute : Attribute
    {
    }
}
