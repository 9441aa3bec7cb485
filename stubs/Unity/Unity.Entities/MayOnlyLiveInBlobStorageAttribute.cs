// Stand-in for Unity.Entities.MayOnlyLiveInBlobStorageAttribute (Entities package): plain marker attribute.
using System;

namespace Unity.Entities
{
    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class MayOnlyLiveInBlobStorageAttribute : Attribute
    {
    }
}
