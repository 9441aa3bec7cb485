// Stand-in for Unity.Burst.BurstDiscardAttribute (Unity.Burst): marker; with no Burst, the marked method always runs.
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class BurstDiscardAttribute : Attribute
    {
    }
}
