// Stand-in for the collision queries of Unity.Physics (com.unity.physics): breaks colliders into convex pieces and answers ray, collider cast, distance and overlap queries against every body (no broadphase tree; each body's bounds are checked first).
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;

namespace Unity.Physics
{
    internal static unsafe class QueryEngine
    {
        /// <summary>Every convex piece of a collider, placed in world space by worldFromCollider.</summary>
        internal static void GatherLeaves(Collider* c, RigidTransform worldFromCollider, List<ConvexLeaf> leaves, uint key = 0)
        {
            var leaf = new ConvexLeaf
            {
                World = worldFromCollider,
                Orientation = quaternion.identity,
                Filter = c->m_Header.Filter,
                Material = c->m_Header.Material,
                Key = key
            };
            // Quad, triangle and terrain collider types match no case, so they give no pieces.
            // Queries then never hit them, and BoundsOf returns a single point for them, while
            // Unity.Physics supports all three.
            switch (c->Type)
            {
                case ColliderType.Sphere:
                {
                    var g = ((SphereCollider*)c)->Geometry;
                    leaf.Kind = ConvexLeaf.KindPoints; leaf.P0 = g.Center; leaf.NumInline = 1; leaf.Radius = g.Radius;
                    leaves.Add(leaf);
                    break;
                }
                case ColliderType.Capsule:
                {
                    var g = ((CapsuleCollider*)c)->Geometry;
                    leaf.Kind = ConvexLeaf.KindPoints; leaf.P0 = g.Vertex0; leaf.P1 = g.Vertex1; leaf.NumInline = 2; leaf.Radius = g.Radius;
                    leaves.Add(leaf);
                    break;
                }
                case ColliderType.Box:
                {
                    var g = ((BoxCollider*)c)->Geometry;
                    leaf.Kind = ConvexLeaf.KindBox; leaf.Center = g.Center; leaf.Orientation = g.Orientation; leaf.Half = g.Size * 0.5f;
                    leaves.Add(leaf);
                    break;
                }
                case ColliderType.Cylinder:
                {
                    var g = ((CylinderCollider*)c)->Geometry;
                    // The cylinder stays an exact round shape here, whereas Unity.Physics builds a
                    // cylinder collider as a convex hull with a fixed number of sides.
                    leaf.Kind = ConvexLeaf.KindCylinder; leaf.Center = g.Center; leaf.Orientation = g.Orientation;
                    leaf.Half = new float3(g.Radius, g.Radius, g.Height * 0.5f);
                    leaves.Add(leaf);
                    break;
                }
                case ColliderType.Convex:
                {
                    var cc = (ConvexCollider*)c;
                    leaf.Kind = ConvexLeaf.KindPoints; leaf.Verts = cc->Vertices; leaf.NumVerts = cc->m_NumVertices;
                    if (leaf.NumVerts > 0) leaves.Add(leaf);
                    break;
                }
                case ColliderType.Mesh:
                {
                    var mc = (MeshCollider*)c;
                    float3* v = mc->Vertices;
                    int3* t = mc->Triangles;
                    for (int i = 0; i < mc->m_NumTriangles; i++)
                    {
                        var tri = leaf;
                        tri.Kind = ConvexLeaf.KindPoints; tri.NumInline = 3;
                        tri.P0 = v[t[i].x]; tri.P1 = v[t[i].y]; tri.P2 = v[t[i].z];
                        // The key is the bare triangle index, whereas Unity.Physics packs mesh
                        // keys into bits for the primitive and the polygon, so the key values
                        // differ from the library's.
                        tri.Key = (uint)i;
                        leaves.Add(tri);
                    }
                    break;
                }
                case ColliderType.Compound:
                {
                    var cc = (CompoundCollider*)c;
                    var children = cc->Children;
                    for (int i = 0; i < children.Length; i++)
                    {
                        ref var child = ref children[i];
                        // Each child's pieces take the child index as their key, and a nested
                        // compound overwrites it with its inner index. Unity.Physics instead
                        // pushes each level's index into the same key.
                        GatherLeaves(child.Collider, math.mul(worldFromCollider, child.CompoundFromChild), leaves, (uint)i);
                    }
                    break;
                }
            }
        }

        internal static Aabb BoundsOf(Collider* c, RigidTransform transform)
        {
            var leaves = new List<ConvexLeaf>();
            GatherLeaves(c, transform, leaves);
            if (leaves.Count == 0) return new Aabb { Min = transform.pos, Max = transform.pos };
            var aabb = Aabb.Empty;
            foreach (var leaf in leaves) aabb.Include(leaf.Bounds());
            return aabb;
        }

        /// <summary>
        /// Spheres and boxes get their exact mass distribution; every other shape is treated as its
        /// bounding box.
        /// </summary>
        internal static MassProperties MassPropertiesOf(Collider* c)
        {
            switch (c->Type)
            {
                case ColliderType.Sphere:
                {
                    var g = ((SphereCollider*)c)->Geometry;
                    return new MassProperties
                    {
                        MassDistribution = new MassDistribution { Transform = new RigidTransform(quaternion.identity, g.Center), InertiaTensor = new float3(0.4f * g.Radius * g.Radius) },
                        Volume = 4f / 3f * math.PI * g.Radius * g.Radius * g.Radius,
                        AngularExpansionFactor = 0
                    };
                }
                case ColliderType.Box:
                {
                    var g = ((BoxCollider*)c)->Geometry;
                    return BoxMass(g.Center, g.Orientation, g.Size);
                }
                // Capsules, cylinders, convex hulls and compounds land here as their bounding box,
                // where Unity.Physics derives their mass distribution from the shape itself.
                default:
                {
                    var aabb = BoundsOf(c, RigidTransform.identity);
                    return BoxMass(aabb.Center, quaternion.identity, aabb.Extents);
                }
            }
        }

        static MassProperties BoxMass(float3 center, quaternion orientation, float3 size)
        {
            float3 s2 = size * size;
            return new MassProperties
            {
                MassDistribution = new MassDistribution
                {
                    Transform = new RigidTransform(orientation, center),
                    InertiaTensor = new float3(s2.y + s2.z, s2.x + s2.z, s2.x + s2.y) / 12f
                },
                Volume = size.x * size.y * size.z,
                AngularExpansionFactor = math.length(size) * 0.5f - math.cmin(size) * 0.5f
            };
        }

        static void BodyLeaves(RigidBody body, List<ConvexLeaf> leaves)
        {
            leaves.Clear();
            if (body.Collider.IsCreated)
                GatherLeaves((Collider*)body.Collider.GetUnsafePtr(), body.WorldFromBody, leaves);
        }

        static Aabb Swept(Aabb a, float3 displacement)
        {
            var b = a;
            b.Min += displacement;
            b.Max += displacement;
            return Aabb.Union(a, b);
        }

        internal static bool CastRay<T>(NativeArray<RigidBody> bodies, RaycastInput input, ref T collector) where T : struct, ICollector<RaycastHit>
        {
            var ray = ConvexLeaf.Point(input.Start);
            float3 displacement = input.End - input.Start;
            var rayBounds = new Aabb { Min = math.min(input.Start, input.End), Max = math.max(input.Start, input.End) };
            var leaves = new List<ConvexLeaf>();
            for (int i = 0; i < bodies.Length; i++)
            {
                var body = bodies[i];
                BodyLeaves(body, leaves);
                foreach (var leaf in leaves)
                {
                    if (!CollisionFilter.IsCollisionEnabled(input.Filter, leaf.Filter)) continue;
                    if (!rayBounds.Overlaps(leaf.Bounds())) continue;
                    if (!Gjk.Cast(ray, displacement, leaf, collector.MaxFraction, out float fraction, out _, out float3 normal)) continue;
                    if (fraction > collector.MaxFraction) continue;
                    collector.AddHit(new RaycastHit
                    {
                        Fraction = fraction,
                        Position = input.Start + displacement * fraction,
                        SurfaceNormal = normal,
                        RigidBodyIndex = i,
                        ColliderKey = new ColliderKey(leaf.Key),
                        Material = leaf.Material,
                        ExtId = body.ExtId
                    });
                    if (collector.EarlyOutOnFirstHit && collector.NumHits > 0) return true;
                }
            }
            return collector.NumHits > 0;
        }

        internal static bool CastCollider<T>(NativeArray<RigidBody> bodies, ColliderCastInput input, ref T collector) where T : struct, ICollector<ColliderCastHit>
        {
            var casters = new List<ConvexLeaf>();
            GatherLeaves(input.Collider, new RigidTransform(input.Orientation, input.Start), casters);
            float3 displacement = input.End - input.Start;
            var casterBounds = Aabb.Empty;
            foreach (var caster in casters) casterBounds.Include(caster.Bounds());
            casterBounds = Swept(casterBounds, displacement);

            var leaves = new List<ConvexLeaf>();
            for (int i = 0; i < bodies.Length; i++)
            {
                var body = bodies[i];
                BodyLeaves(body, leaves);
                foreach (var leaf in leaves)
                {
                    if (!casterBounds.Overlaps(leaf.Bounds())) continue;
                    bool found = false;
                    float best = collector.MaxFraction;
                    float3 bestPos = default, bestNormal = default;
                    foreach (var caster in casters)
                    {
                        if (!CollisionFilter.IsCollisionEnabled(caster.Filter, leaf.Filter)) continue;
                        if (Gjk.Cast(caster, displacement, leaf, best, out float fraction, out float3 pos, out float3 normal) && fraction <= best)
                        {
                            found = true;
                            best = fraction;
                            bestPos = pos;
                            bestNormal = normal;
                        }
                    }
                    if (!found) continue;
                    collector.AddHit(new ColliderCastHit
                    {
                        Fraction = best,
                        Position = bestPos,
                        SurfaceNormal = bestNormal,
                        RigidBodyIndex = i,
                        ColliderKey = new ColliderKey(leaf.Key),
                        Material = leaf.Material,
                        ExtId = body.ExtId
                    });
                    if (collector.EarlyOutOnFirstHit && collector.NumHits > 0) return true;
                }
            }
            return collector.NumHits > 0;
        }

        internal static bool CalculateDistance<T>(NativeArray<RigidBody> bodies, PointDistanceInput input, ref T collector) where T : struct, ICollector<DistanceHit>
        {
            var point = ConvexLeaf.Point(input.Position);
            point.Filter = input.Filter;
            var casters = new List<ConvexLeaf> { point };
            return Distance(bodies, casters, input.MaxDistance, ref collector);
        }

        internal static bool CalculateDistance<T>(NativeArray<RigidBody> bodies, ColliderDistanceInput input, ref T collector) where T : struct, ICollector<DistanceHit>
        {
            var casters = new List<ConvexLeaf>();
            GatherLeaves(input.Collider, input.Transform, casters);
            return Distance(bodies, casters, input.MaxDistance, ref collector);
        }

        static bool Distance<T>(NativeArray<RigidBody> bodies, List<ConvexLeaf> casters, float maxDistance, ref T collector) where T : struct, ICollector<DistanceHit>
        {
            var queryBounds = Aabb.Empty;
            foreach (var caster in casters) queryBounds.Include(caster.Bounds());
            queryBounds.Min -= maxDistance;
            queryBounds.Max += maxDistance;

            var leaves = new List<ConvexLeaf>();
            for (int i = 0; i < bodies.Length; i++)
            {
                var body = bodies[i];
                BodyLeaves(body, leaves);
                foreach (var leaf in leaves)
                {
                    if (!queryBounds.Overlaps(leaf.Bounds())) continue;
                    if (!Closest(casters, leaf, math.min(maxDistance, collector.MaxFraction), out var r)) continue;
                    collector.AddHit(new DistanceHit
                    {
                        Fraction = r.Distance,
                        Position = r.PointB,
                        SurfaceNormal = r.Normal,
                        RigidBodyIndex = i,
                        ColliderKey = new ColliderKey(leaf.Key),
                        Material = leaf.Material,
                        ExtId = body.ExtId
                    });
                    if (collector.EarlyOutOnFirstHit && collector.NumHits > 0) return true;
                }
            }
            return collector.NumHits > 0;
        }

        /// <summary>Nearest approach of any caster piece to the target piece, within maxDistance.</summary>
        static bool Closest(List<ConvexLeaf> casters, in ConvexLeaf target, float maxDistance, out Gjk.Result best)
        {
            best = default;
            bool found = false;
            foreach (var caster in casters)
            {
                if (!CollisionFilter.IsCollisionEnabled(caster.Filter, target.Filter)) continue;
                var r = Gjk.Distance(caster, target);
                if (r.Distance <= maxDistance && (!found || r.Distance < best.Distance))
                {
                    found = true;
                    best = r;
                }
            }
            return found;
        }

        /// <summary>Distance query of one collider against another placed in the first one's space.</summary>
        internal static bool ColliderDistance(Collider* target, RigidTransform targetTransform, ColliderDistanceInput input, out DistanceHit closestHit)
        {
            var casters = new List<ConvexLeaf>();
            GatherLeaves(input.Collider, input.Transform, casters);
            return Distance(target, targetTransform, casters, input.MaxDistance, out closestHit);
        }

        /// <summary>Distance query of a point, in the collider's space, to the collider.</summary>
        internal static bool PointDistance(Collider* target, PointDistanceInput input, out DistanceHit closestHit)
        {
            var point = ConvexLeaf.Point(input.Position);
            point.Filter = input.Filter;
            return Distance(target, RigidTransform.identity, new List<ConvexLeaf> { point }, input.MaxDistance, out closestHit);
        }

        static bool Distance(Collider* target, RigidTransform targetTransform, List<ConvexLeaf> casters, float maxDistance, out DistanceHit closestHit)
        {
            var leaves = new List<ConvexLeaf>();
            GatherLeaves(target, targetTransform, leaves);
            closestHit = default;
            bool found = false;
            foreach (var leaf in leaves)
            {
                if (!Closest(casters, leaf, maxDistance, out var r)) continue;
                if (found && r.Distance >= closestHit.Fraction) continue;
                found = true;
                closestHit = new DistanceHit
                {
                    Fraction = r.Distance,
                    Position = r.PointB,
                    SurfaceNormal = r.Normal,
                    RigidBodyIndex = -1,
                    ColliderKey = new ColliderKey(leaf.Key),
                    Material = leaf.Material,
                    ExtId = default
                };
            }
            return found;
        }

        internal static bool OverlapAabb(NativeArray<RigidBody> bodies, OverlapAabbInput input, ref NativeList<int> allHits)
        {
            var leaves = new List<ConvexLeaf>();
            int before = allHits.Length;
            for (int i = 0; i < bodies.Length; i++)
            {
                BodyLeaves(bodies[i], leaves);
                foreach (var leaf in leaves)
                {
                    if (!CollisionFilter.IsCollisionEnabled(input.Filter, leaf.Filter)) continue;
                    if (!input.Aabb.Overlaps(leaf.Bounds())) continue;
                    allHits.Add(i);
                    break;
                }
            }
            return allHits.Length > before;
        }

        /// <summary>
        /// True when the two bodies' pieces touch where their filters let them meet and at least one
        /// of the touching pieces asks for collision events.
        /// </summary>
        internal static bool TouchRaisingEvents(List<ConvexLeaf> a, List<ConvexLeaf> b)
        {
            foreach (var la in a)
            {
                var boundsA = la.Bounds();
                foreach (var lb in b)
                {
                    if (la.Material.CollisionResponse != CollisionResponsePolicy.CollideRaiseCollisionEvents
                        && lb.Material.CollisionResponse != CollisionResponsePolicy.CollideRaiseCollisionEvents) continue;
                    if (!CollisionFilter.IsCollisionEnabled(la.Filter, lb.Filter)) continue;
                    if (!boundsA.Overlaps(lb.Bounds())) continue;
                    if (Gjk.Distance(la, lb).Distance <= 0) return true;
                }
            }
            return false;
        }

        internal static void BodyLeavesAt(RigidBody body, RigidTransform worldFromBody, List<ConvexLeaf> leaves)
        {
            body.WorldFromBody = worldFromBody;
            BodyLeaves(body, leaves);
        }
    }
}
