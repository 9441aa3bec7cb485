/*
 * Two pseudo-random helpers: one advances an integer seed by multiplying and turns its bits into a
 * float, the other hashes a 2D seed with no state.
 */
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;
using quaternion = Unity.Mathematics.quaternion;

namespace Bounce.Mathematics {
    public static class Random {
        public static unsafe float frand(ref int seed) {
            // seed is passed by ref, so each call moves the caller's sequence on.
            seed *= 16807;
            uint t = ((uint)seed >> 9) | 0x3F800000u;
            return *(float*)(&t) - 1f;
        }

        public static float StatelessRand(float2 seed) {
            // frac keeps the result in [0, 1).
            return frac(43758.5453f*sin(dot(seed.xy,float2(12.9898f, 78.233f))));
        }
    }
}
