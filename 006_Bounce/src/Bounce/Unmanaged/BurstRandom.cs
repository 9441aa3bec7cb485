using Unity.Burst;
using Unity.Mathematics;

namespace Bounce.Unmanaged
{
	[BurstCompile]
	public static class BurstRandom
	{
		/// <summary>
		/// Indempodent single random float from a float2.
		/// </summary>
		public static float SfRand2(float2 seed)
		{
			// The same seed always gives the same value, and math.frac keeps the result in [0, 1)
			// even when the sine is negative.
			return math.frac(math.sin(math.dot(seed.xy, math.float2(12.9898f, 78.233f))) * 43758.5453f);
		}

		/// <summary>
		/// Returns the next float in the sequence, advancing the seed value forward through the sequence.
		/// </summary>
		public static unsafe float SfRand(ref int seed)
		{
			// A multiply by 16807 that wraps in int; a seed of zero stays zero forever.
			seed *= 16807;
			// The top 23 bits of the seed become the mantissa of a float in [2, 4), so subtracting
			// 3 gives [-1, 1).
			int x = (int)(((uint)(seed) >> 9) | 0x40000000);
			return *(float*)(&x) - 3.0f;
		}

		/// <summary>
		/// Returns a float in [0, 1) from the seed without advancing it.
		/// </summary>
		public static unsafe float UfRand(ref int seed)
		{
			int x = (int)(((uint)(seed) >> 9) | 0x3f800000);
			return *(float*)(&x) - 1.0f;
		}
	}
}
