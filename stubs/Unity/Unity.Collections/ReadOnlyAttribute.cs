// Stand-in for Unity.Collections.ReadOnlyAttribute (Unity.Collections): marks a job field as read only; plain marker.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}
