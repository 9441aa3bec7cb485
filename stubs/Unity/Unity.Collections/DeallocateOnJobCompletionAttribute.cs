// Stand-in for Unity.Collections.DeallocateOnJobCompletionAttribute (Unity.Collections): plain marker; nothing is freed for it.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DeallocateOnJobCompletionAttribute : Attribute
    {
    }
}
