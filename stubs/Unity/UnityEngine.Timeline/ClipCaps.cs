// Stand-in for ClipCaps (Timeline package): what a clip can do (blend, loop, ...).
using System;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1 << 0,
        Extrapolation = 1 << 1,
        ClipIn = 1 << 2,
        SpeedMultiplier = 1 << 3,
        Blending = 1 << 4,
        All = ~None
    }
}
