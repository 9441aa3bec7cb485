// Stand-in for Aabb (com.unity.physics): an axis-aligned box; real overlap and union.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct Aabb
    {
        public float3 Min;
        public float3 Max;

        /// <summary>The full size of the box.</summary>
        public float3 Extents => Max - Min;
        public float3 Center => (Max + Min) * 0.5f;

        public static Aabb Empty => new Aabb { Min = new float3(float.MaxValue), Max = new float3(float.MinValue) };

        public bool Overlaps(Aabb other) => math.all(Max >= other.Min & Min <= other.Max);

        public bool Contains(float3 point) => math.all(point >= Min & point <= Max);

        public void Include(float3 point)
        {
            Min = math.min(Min, point);
            Max = math.max(Max, point);
        }

        public void Include(Aabb aabb)
        {
            Min = math.min(Min, aabb.Min);
            Max = math.max(Max, aabb.Max);
        }

        public static Aabb Union(Aabb a, Aabb b)
        {
            a.Include(b);
            return a;
        }
    }
}
