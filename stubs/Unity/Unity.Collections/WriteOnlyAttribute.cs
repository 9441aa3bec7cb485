// Stand-in for Unity.Collections.WriteOnlyAttribute (Unity.Collections): marks a job field as write only; plain marker.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class WriteOnlyAttribute : Attribute
    {
    }
}
