// Stand-in for the convex pieces of Unity.Physics colliders (com.unity.physics): one convex shape in world space with a real support function, used by every query.
using Unity.Mathematics;

namespace Unity.Physics
{
    /// <summary>
    /// One convex piece of a collider placed in world space: a point set (sphere, capsule, triangle,
    /// hull) grown by a radius, a box, or a cylinder. Compounds and meshes are broken into these.
    /// </summary>
    internal unsafe struct ConvexLeaf
    {
        internal const int KindPoints = 0;
        internal const int KindBox = 1;
        internal const int KindCylinder = 2;

        public int Kind;
        // Up to three points are kept inline; a hull points at its vertices in the blob.
        public float3 P0, P1, P2;
        public int NumInline;
        public float3* Verts;
        public int NumVerts;
        public float Radius;
        // Box and cylinder shape frame inside the collider; the cylinder axis is local z.
        public float3 Center;
        public quaternion Orientation;
        public float3 Half;
        public RigidTransform World;
        public CollisionFilter Filter;
        public Material Material;
        public uint Key;

        public static ConvexLeaf Point(float3 p)
        {
            return new ConvexLeaf
            {
                Kind = KindPoints, P0 = p, NumInline = 1,
                Orientation = quaternion.identity, World = RigidTransform.identity,
                Filter = CollisionFilter.Default
            };
        }

        /// <summary>Farthest point of the core shape (without radius) along a world direction.</summary>
        public float3 SupportCore(float3 dir)
        {
            float3 ld = math.rotate(math.conjugate(World.rot), dir);
            float3 lp;
            switch (Kind)
            {
                case KindBox:
                {
                    float3 sd = math.rotate(math.conjugate(Orientation), ld);
                    float3 p = math.select(-Half, Half, sd >= 0);
                    lp = Center + math.rotate(Orientation, p);
                    break;
                }
                case KindCylinder:
                {
                    float3 sd = math.rotate(math.conjugate(Orientation), ld);
                    float2 radial = sd.xy;
                    float len = math.length(radial);
                    float2 r = len > 1e-12f ? radial / len * Half.x : float2.zero;
                    float3 p = new float3(r.x, r.y, sd.z >= 0 ? Half.z : -Half.z);
                    lp = Center + math.rotate(Orientation, p);
                    break;
                }
                default:
                {
                    int count = Verts != null ? NumVerts : NumInline;
                    float best = float.MinValue;
                    lp = P0;
                    for (int i = 0; i < count; i++)
                    {
                        float3 v = Verts != null ? Verts[i] : (i == 0 ? P0 : i == 1 ? P1 : P2);
                        float d = math.dot(v, ld);
                        if (d > best)
                        {
                            best = d;
                            lp = v;
                        }
                    }
                    break;
                }
            }
            return math.transform(World, lp);
        }

        /// <summary>Farthest point of the whole shape, radius included.</summary>
        public float3 Support(float3 dir)
        {
            float3 p = SupportCore(dir);
            if (Radius > 0)
            {
                float len = math.length(dir);
                if (len > 1e-12f) p += dir / len * Radius;
            }
            return p;
        }

        public float3 Centroid()
        {
            float3 lp;
            if (Kind != KindPoints)
            {
                lp = Center;
            }
            else
            {
                int count = Verts != null ? NumVerts : NumInline;
                lp = float3.zero;
                for (int i = 0; i < count; i++)
                    lp += Verts != null ? Verts[i] : (i == 0 ? P0 : i == 1 ? P1 : P2);
                lp /= math.max(count, 1);
            }
            return math.transform(World, lp);
        }

        public Aabb Bounds()
        {
            float3 min, max;
            min.x = Support(new float3(-1, 0, 0)).x; max.x = Support(new float3(1, 0, 0)).x;
            min.y = Support(new float3(0, -1, 0)).y; max.y = Support(new float3(0, 1, 0)).y;
            min.z = Support(new float3(0, 0, -1)).z; max.z = Support(new float3(0, 0, 1)).z;
            return new Aabb { Min = min, Max = max };
        }

        /// <summary>Directions worth trying first when looking for the least penetration.</summary>
        public int AxisHints(float3* dst)
        {
            int n = 0;
            if (Kind == KindBox || Kind == KindCylinder)
            {
                quaternion q = math.mul(World.rot, Orientation);
                dst[n++] = math.rotate(q, new float3(1, 0, 0));
                dst[n++] = math.rotate(q, new float3(0, 1, 0));
                dst[n++] = math.rotate(q, new float3(0, 0, 1));
            }
            else if (Verts == null && NumInline == 3)
            {
                float3 nrm = math.cross(P1 - P0, P2 - P0);
                if (math.lengthsq(nrm) > 1e-20f) dst[n++] = math.rotate(World.rot, math.normalize(nrm));
            }
            else if (Verts == null && NumInline == 2)
            {
                float3 axis = P1 - P0;
                if (math.lengthsq(axis) > 1e-20f) dst[n++] = math.rotate(World.rot, math.normalize(axis));
            }
            return n;
        }
    }
}
