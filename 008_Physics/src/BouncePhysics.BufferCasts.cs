using Bounce.Singletons;
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using BoxCollider = Unity.Physics.BoxCollider;
using CapsuleCollider = Unity.Physics.CapsuleCollider;
using SphereCollider = Unity.Physics.SphereCollider;
using Collider = Unity.Physics.Collider;
using Ray = UnityEngine.Ray;

/// <summary>
/// This class makes your life for primitive stuff easy and fast. Exposing the single point of entry to Unity Physics.
/// It avoids you to deal with Unity Physics internal absraction, serialization issues, and provide with easy tooling to implement Unity Physics.
/// </summary>
public partial class BouncePhysics : SimpleSingletonBehaviour<BouncePhysics>
{

    #region Casts with Allocation exposure (Reasonable usage with NativeCollection pools)

    /// <summary>
    /// BoxCast that fills the hits buffer with the indices of all hit Box Colliders.
    /// </summary>
    /// <param name="collider">Collider Wrapper representing The box geometry to cast</param>
    /// <param name="center">Position of the center to cast</param>
    /// <param name="halfSize">Half the width, height and length of the box to cast</param>
    /// <param name="direction">Direction to cast the box</param>
    /// <param name="results">allocated and resizable buffer array <see cref="NativeList{T}"/></param>
    /// <param name="orientation">Orientation of the Box Cast</param>
    /// <param name="distance">Distance to cast the collider in the direction parameter</param>
    /// <param name="filter">Bitfield that allows including or excluding geometry from the ray cast</param>
    /// <param name="physicsWorld">The Physics World to cast the collider on</param>
    /// <returns>Returns the number of results found and stored in the hits buffer.</returns>
    public static int BoxCastNonAlloc(Box collider, float3 center, float3 halfSize, float3 direction, NativeList<HitInfo> results,
        quaternion orientation, float distance, CollisionFilter filter, ref PhysicsWorld physicsWorld)
    {
        var collector = new CollectAllActiveColliderHits { AllHits = results, Distance = distance };
        results.Clear();

        return BoxCastNonAllocImpl(collider, center, halfSize, direction, orientation, distance, filter,
            collector, ref physicsWorld);
    }

    /// <summary>
    /// BoxCast that fills the hits buffer with the indices of all hit Box Colliders with a collection size limitation
    /// </summary>
    /// <param name="collider">Collider Wrapper representing The box geometry to cast</param>
    /// <param name="center">Position of the center to cast</param>
    /// <param name="halfSize">Half the width, height and length of the box to cast</param>
    /// <param name="direction">Direction to cast the box</param>
    /// <param name="results">allocated managed buffer array, filled up to its length</param>
    /// <param name="orientation">Orientation of the Box Cast</param>
    /// <param name="distance">Distance to cast the collider in the direction parameter</param>
    /// <param name="filter">Bitfield that allows including or excluding geometry from the ray cast</param>
    /// <param name="physicsWorld">The Physics World to cast the collider on</param>
    /// <returns>Returns the number of results found and stored in the hits buffer.</returns>
    public static int BoxCastNonAlloc(Box collider, float3 center, float3 halfSize, float3 direction, HitInfo[] results,
       quaternion orientation, float distance, CollisionFilter filter, ref PhysicsWorld physicsWorld)
    {
        var collector = new CollectLimitedActiveManagedColliderHits { AllHits = results, Distance = distance };
        return BoxCastNonAllocImpl(collider, center, halfSize, direction, orientation, distance, filter,
            collector, ref physicsWorld);
    }

    private static unsafe int BoxCastNonAllocImpl<T>(Box collider, float3 center, float3 halfSize, float3 direction,
        quaternion orientation, float distance, CollisionFilter filter, T collector, ref PhysicsWorld physicsWorld) where T : struct, ICollector<ColliderCastHit>
    {
        ref var boxCollider = ref collider.GetInternal();
        boxCollider.Filter = filter;

        var size = halfSize * 2f;
        boxCollider.Geometry = new BoxGeometry()
        {
            Center = float3.zero,
            Size = size,
            Orientation = orientation,
            BevelRadius = math.cmin(size) * 0.01f
        };

        var end = direction.Equals(float3.zero) ? center : center + math.normalize(direction) * distance;

        var input = new ColliderCastInput()
        {
            Orientation = quaternion.identity,
            Start = center,
            End = end,
            Collider = (Collider*)collider.GetUnsafePtr()
        };

        physicsWorld.CastCollider(input, ref collector);

        return collector.NumHits;
    }

    /// <summary>
    /// Finds all rigidbody overlaps within a specified <see cref="Aabb"/>.
    /// </summary>
    /// <param name="center">position of the box</param>
    /// <param name="halfSize">size</param>
    /// <param name="results">user allocated list to be filled with results, as <see cref="Aabb"/></param>
    /// <param name="filter">The <see cref="CollisionFilter"/> to use in this query.</param>
    /// <param name="physicsWorld">The <see cref="PhysicsWorld"/> to cast the <see cref="Aabb"/> on.</param>
    /// <returns>Returns the number of results found and stored in the results buffer.</returns>
    public static int OverlapBoxNonAlloc(float3 center, float3 halfSize, NativeArray<BoxOverlapInfo> results,
        CollisionFilter filter, ref PhysicsWorld physicsWorld)
    {
        var input = new OverlapAabbInput
        {
            Aabb = new Aabb { Min = center - halfSize, Max = center + halfSize },
            Filter = filter,
        };

        var collisionWorld = physicsWorld.CollisionWorld;
        var list = new NativeList<int>(32, Allocator.Temp);

        collisionWorld.OverlapAabb(input, ref list);

        var listLength = list.Length;

        var bodies = collisionWorld.Bodies;

        int hitIndex = 0;
        for (int i = 0; i < listLength; i++)
        {
            if (hitIndex == results.Length)
                break;

            var body = bodies[list[i]].ExtId;

            if (body != default(ExtId))
            {
                results[hitIndex] = new BoxOverlapInfo(body);
                hitIndex++;
            }
        }

        list.Dispose();
        return hitIndex;
    }

    /// <summary>
    /// Finds all rigidbody overlaps within a specified sphere radius.
    /// </summary>
    /// <param name="position">Position of the center of the sphere in world space.></param>
    /// <param name="radius">The sphere radius.</param>
    /// <param name="hits">allocated buffer array to be filled with raycast results </param>
    /// <param name="hitBodies">allocated buffer array to be filled with <see cref="RigidBody"/>s list</param>
    /// <param name="filter">Bitfield that allows including or excluding geometry from the ray cast</param>
    /// <param name="physicsWorld">The Physics world to cast the sphere on</param>
    public static int OverlapSphereNonAlloc(float3 position, float radius, NativeList<HitInfo> hits, NativeList<RigidBody> hitBodies, CollisionFilter filter, ref PhysicsWorld physicsWorld)
    {
        var input = new PointDistanceInput()
        {
            Position = position,
            MaxDistance = radius,
            Filter = filter
        };

        hits.Clear();
        hitBodies.Clear();

        var collector = new CollectActiveOverlapAndBodies
        {
            AllHits = hits,
            HitBodies = hitBodies,
            Bodies = physicsWorld.Bodies,
            Distance = radius
        };

        physicsWorld.CalculateDistance(input, ref collector);

        return hits.Length;
    }

    /// <summary>
    /// Finds all rigidbody overlaps within a specified Capsule collider and allocated result arrays.
    /// </summary>
    /// <param name="capsule">The Capsule collider to cast</param>
    /// <param name="vertex0">One Position of each of the end of the caspole</param>
    /// <param name="vertex1">The other Position of each of the end of the caspole</param>
    /// <param name="radius">Radius of the capsule</param>
    /// <param name="hits">Results to be filled with the cast <see cref="NativeList{T}"/></param>
    /// <param name="hitBodies">Allocated bodies list to be filled with each hit</param>
    /// <param name="filter">Bitfield that allows including or excluding geometry from the ray cast</param>
    /// <param name="physicsWorld">The Physics Workd to cast the collider on</param>
    public unsafe static int OverlapCapsuleNonAlloc(Capsule capsule, float3 vertex0, float3 vertex1, float radius,
        NativeList<HitInfo> hits, NativeList<RigidBody> hitBodies, CollisionFilter filter, ref PhysicsWorld physicsWorld)
    {
        ref var capsuleCollider = ref capsule.GetInternal();
        capsuleCollider.Filter = filter;
        capsuleCollider.Geometry = new CapsuleGeometry()
        {
            Vertex0 = float3.zero,
            Vertex1 = vertex1 - vertex0,
            Radius = radius
        };

        var input = new ColliderDistanceInput()
        {
            Collider = (Collider*)capsule.Collider.GetUnsafePtr(),
            Transform = new RigidTransform(quaternion.identity, vertex0),
            MaxDistance = 0f,
        };

        hits.Clear();
        hitBodies.Clear();

        var collector = new CollectActiveOverlapAndBodies
        {
            AllHits = hits,
            HitBodies = hitBodies,
            Bodies = physicsWorld.Bodies,
            Distance = 0f
        };

        physicsWorld.CalculateDistance(input, ref collector);

        return hits.Length;
    }

    /// <summary>
    /// Calculates the closest point on the collider to the input point.
    /// </summary>
    /// <returns>True if there is a hit result from the query.</returns>
    public unsafe static bool ClosestPoint<T>(float3 point, T collider, float3 position, quaternion rotation,
            float maxDistanceToCheck, out HitInfo closestHit, out RigidBody rigidBodyHit, ref PhysicsWorld physicsWorld) where T : IBounceCollider
    {
        ref var physicsCollider = ref UnsafeUtility.AsRef<Collider>(collider.GetUnsafePtr());
        var colliderTransform = new RigidTransform(rotation, position);
        var input = new PointDistanceInput
        {
            Position = math.transform(math.inverse(colliderTransform), point),
            MaxDistance = maxDistanceToCheck,
            // A layer need not collide with itself, so the point meets every layer.
            Filter = CollisionFilter.Default
        };

        if (physicsCollider.CalculateDistance(input, out DistanceHit physicsHit))
        {
            closestHit = new HitInfo(math.transform(colliderTransform, physicsHit.Position), physicsHit.Fraction,
                math.rotate(rotation, physicsHit.SurfaceNormal),
                physicsHit.ExtId, physicsHit.RigidBodyIndex, physicsHit.ColliderKey);
            rigidBodyHit = physicsHit.RigidBodyIndex >= 0 && physicsHit.RigidBodyIndex < physicsWorld.Bodies.Length
                ? physicsWorld.Bodies[physicsHit.RigidBodyIndex] : default;
            return true;
        }

        closestHit = default;
        rigidBodyHit = default;
        return false;
    }

    /// <summary>
    /// SphereCast given a supporting spere geometry, fills the provided list with the intersected hits.
    /// </summary>
    public static int SphereCastNonAlloc(Sphere collider, Ray ray, float radius, NativeArray<HitInfo> results,
        float distance, bool ignoreHitsWithinRadiusOfOrigin, CollisionFilter filter, ref PhysicsWorld physicsWorld)
        => SphereCastNonAlloc(collider, ray.origin, radius, ray.direction, results, distance,
            ignoreHitsWithinRadiusOfOrigin, filter, ref physicsWorld);

    /// <summary>
    /// SphereCast given a supporting spere geometry, fills the provided list with the intersected hits.
    /// </summary>
    public unsafe static int SphereCastNonAlloc(Sphere collider, float3 origin, float radius, float3 direction,
        NativeArray<HitInfo> results, float distance, bool ignoreHitsWithinRadiusOfOrigin, CollisionFilter filter, ref PhysicsWorld physicsWorld)
    {
        ref SphereCollider sphereCollider = ref collider.GetInternal();
        sphereCollider.Filter = filter;

        sphereCollider.Geometry = new SphereGeometry()
        {
            Center = float3.zero,
            Radius = radius
        };

        var end = direction.Equals(float3.zero) ? origin : origin + math.normalize(direction) * distance;

        var input = new ColliderCastInput()
        {
            Orientation = quaternion.identity,
            Start = origin,
            End = end,
            Collider = (Collider*)collider.GetUnsafePtr()
        };

        if (ignoreHitsWithinRadiusOfOrigin)
        {
            //Ignores hits within the distance of the origin
            var closestCollector = new CollectLimitedActiveColliderHitsIgnoringOrigin(results, distance, origin, radius);

            physicsWorld.CastCollider(input, ref closestCollector);

            return closestCollector.NumHits;
        }
        else
        {
            var allHitsCollector = new CollectLimitedActiveColliderHits { AllHits = results, Distance = distance };

            physicsWorld.CastCollider(input, ref allHitsCollector);

            return allHitsCollector.NumHits;
        }
    }

    /// <summary>
    /// Casts geometry in a straight line and returns hits
    /// </summary>
    /// <param name="capsule">Capsule geometry to cast</param>
    /// <param name="vertex0">Position of the center of the capsule edge</param>
    /// <param name="vertex1">Position of the center of the other capsule edge</param>
    /// <param name="radius">Radius of the capsule</param>
    /// <param name="direction">Direction to cast</param>
    /// <param name="results">Buffer list to hold ray hits up to the current max hits</param>
    /// <param name="distance">Maximum distance to cast</param>
    /// <param name="filter">Specifies which layers to include and exclude geometry from. Use the naming convention LayerX or as specified in the Unity editor. For multiple layer, combine using |.</param>
    /// <param name="physicsWorld">Unity Physics physics world reference</param>
    /// <returns>The number of hits stored in the results buffer.</returns>
    public unsafe static int CapsuleCastNonAlloc(Capsule capsule, float3 vertex0, float3 vertex1, float radius,
        float3 direction, NativeArray<HitInfo> results, float distance, CollisionFilter filter, ref PhysicsWorld physicsWorld)
    {
        ref var capsuleCollider = ref capsule.GetInternal();
        var vertexMiddle = (vertex0 + vertex1) / 2f;
        var v0 = vertex0 - vertexMiddle;
        var v1 = vertex1 - vertexMiddle;

        capsuleCollider.Filter = filter;
        capsuleCollider.Geometry = new CapsuleGeometry()
        {
            Vertex0 = v0,
            Vertex1 = v1,
            Radius = radius
        };

        var end = direction.Equals(float3.zero) ? vertexMiddle : vertexMiddle + math.normalize(direction) * distance;

        var input = new ColliderCastInput()
        {
            Orientation = quaternion.identity,
            Start = vertexMiddle,
            End = end,
            Collider = (Collider*)capsule.GetUnsafePtr()
        };

        var allHitsCollector = new CollectLimitedActiveColliderHits { AllHits = results, Distance = distance };
        physicsWorld.CastCollider(input, ref allHitsCollector);

        return allHitsCollector.NumHits;
    }

    /// <summary>
    /// Casts geometry in a straight line and returns hits
    /// </summary>
    /// <param name="cylinder">Cylinder geometry to cast</param>
    /// <param name="vertex0">Position of one bottom side of the cylinder</param>
    /// <param name="vertex1">Position of other bottom side of the cylinder</param>
    /// <param name="radius">Radius of the cylinder</param>
    /// <param name="direction">Direction to cast</param>
    /// <param name="results">Buffer list to hold ray hits up to the current max hits</param>
    /// <param name="distance">Maximum distance to cast</param>
    /// <param name="filter">Specifies which layers to include and exclude geometry from. Use the naming convention LayerX or as specified in the Unity editor. For multiple layer, combine using |.</param>
    /// <param name="physicsWorld">Unity Physics physics world reference</param>
    /// <returns>The number of hits stored in the results buffer.</returns>
    public unsafe static int CylinderCastNonAlloc(Cylinder cylinder, float3 vertex0, float3 vertex1, float radius,
        float3 direction, NativeArray<HitInfo> results, float distance, CollisionFilter filter, ref PhysicsWorld physicsWorld)
    {
        ref var cylinderCollider = ref cylinder.GetInternal();
        var vexMiddle = (vertex0 + vertex1) / 2f;

        cylinderCollider.Filter = filter;
        cylinderCollider.Geometry = new CylinderGeometry()
        {
            Center = float3.zero,
            BevelRadius = 0f,
            Height = math.distance(vertex0, vertex1),
            Orientation = CalcCylinderGeomOrientation(vertex1 - vertex0),
            Radius = radius,
            SideCount = 32
        };

        var end = direction.Equals(float3.zero) ? vexMiddle : vexMiddle + math.normalize(direction) * distance;

        var input = new ColliderCastInput()
        {
            Orientation = quaternion.identity,
            Start = vexMiddle,
            End = end,
            Collider = (Collider*)cylinder.GetUnsafePtr()
        };

        var allHitsCollector = new CollectLimitedActiveColliderHits { AllHits = results, Distance = distance };
        physicsWorld.CastCollider(input, ref allHitsCollector);

        return allHitsCollector.NumHits;
    }

    /// <summary>
    /// Casts geometry in a straight line and returns hits in the preallocated results array.
    /// </summary>
    public static int RaycastNonAlloc(Ray ray, NativeArray<HitInfo> results, float distance,
        CollisionFilter filter, ref PhysicsWorld physicsWorld) => RaycastNonAlloc(ray.origin, ray.direction, results,
            distance, filter, ref physicsWorld);

    /// <summary>
    /// Casts geometry in a straight line and returns hits in the preallocated results array.
    /// </summary>
    public static int RaycastNonAlloc(float3 origin, float3 direction, NativeArray<HitInfo> results,
        float distance, CollisionFilter filter, ref PhysicsWorld physicsWorld)
    {
        var end = direction.Equals(float3.zero) ? origin : origin + math.normalize(direction) * distance;
        var raycastInput = new RaycastInput { Filter = filter, Start = origin, End = end };
        var closestHitCollector = new CollectLimitedActiveRayHits { AllHits = results, Distance = distance };

        physicsWorld.CastRay(raycastInput, ref closestHitCollector);

        return closestHitCollector.NumHits;
    }

    /// <summary>
    /// Casts geometry in a straight line and returns hits in the preallocated results array.
    /// </summary>
    public unsafe static int RaycastNonAlloc(float3 origin, float3 direction, NativeArray<HitInfo> results,
        float distance, CollisionFilter filter, void* filterPointer, ref PhysicsWorld physicsWorld)
    {
        var end = direction.Equals(float3.zero) ? origin : origin + math.normalize(direction) * distance;
        var raycastInput = new RaycastInput { Filter = filter, Start = origin, End = end };
        var closestHitCollector = new CollectPointerFilteredRayHits { AllHits = results, Distance = distance, FilterPtr = filterPointer };

        physicsWorld.CastRay(raycastInput, ref closestHitCollector);

        return closestHitCollector.NumHits;
    }

    /// <summary>
    /// Casts geometry in a straight line and returns hits in the preallocated results array.
    /// </summary>
    public static int RaycastNonAlloc(Ray ray, NativeArray<HitInfo> hits, NativeArray<RigidBody> hitBodies,
        float distance, CollisionFilter filter, ref PhysicsWorld physicsWorld) => RaycastNonAlloc(ray.origin,
            ray.direction, hits, hitBodies, distance, filter, ref physicsWorld);

    /// <summary>
    /// Casts geometry in a straight line and returns hits in the preallocated results array.
    /// </summary>
    public static int RaycastNonAlloc(float3 origin, float3 direction, NativeArray<HitInfo> hits,
        NativeArray<RigidBody> hitBodies, float distance, CollisionFilter filter, ref PhysicsWorld physicsWorld)
    {
        var end = direction.Equals(float3.zero) ? origin : origin + math.normalize(direction) * distance;
        var raycastInput = new RaycastInput { Filter = filter, Start = origin, End = end };

        var closestHitCollector = new CollectLimitedActiveRayHitsAndRigidBodies
        {
            AllHits = hits,
            HitBodies = hitBodies,
            Bodies = physicsWorld.Bodies,
            Distance = distance
        };

        physicsWorld.CastRay(raycastInput, ref closestHitCollector);

        return closestHitCollector.NumHits;
    }

    /// <summary>
    /// BoxCast that fills the hits buffer with the indices of all hit Box Colliders.
    /// </summary>
    /// <param name="collider">Collider Wrapper.</param>
    /// <param name="center">Position of the center to cast</param>
    /// <param name="halfSize">Half the width, height and length of the box to cast</param>
    /// <param name="orientation">Orientation of the Box Cast</param>
    /// <param name="direction">Direction to cast the box</param>
    /// <param name="results">Allocated result buffer with <see cref="HitInfo"/>, filled up to its length.</param>
    /// <param name="distance">Distance to cast the collider in the direction parameter</param>
    /// <param name="filter">Specifies which layers to include and exclude geometry from. Use the naming convention LayerX or as specified in the Unity editor. For multiple layer, combine using |.</param>
    /// <param name="physicsWorld">Physics World reference to do the query on</param>
    /// <returns>Returns the number of results found and stored in the hits buffer.</returns>
    public static int BoxCastNonAlloc(Box collider, float3 center, float3 halfSize, float3 direction, NativeArray<HitInfo> results,
        quaternion orientation, float distance, CollisionFilter filter, ref PhysicsWorld physicsWorld)
    {
        var collector = new CollectLimitedActiveColliderHits { AllHits = results, Distance = distance };
        return BoxCastNonAllocImpl(collider, center, halfSize, direction, orientation, distance, filter,
            collector, ref physicsWorld);
    }

    /// <summary>
    /// Finds all rigidbody overlaps within specified <see cref="Bounds"/>.
    /// </summary>
    /// <param name="bounds">A world-space axis-aligned bounding box.</param>
    /// <param name="results">allocated buffer array to be filled with the results of the cast</param>
    /// <param name="filter">Bitfield that allows including or excluding geometry from the ray cast</param>
    /// <param name="physicsWorld">The <see cref="PhysicsWorld"/> to cast the <see cref="Bounds"/> againts.</param>
    /// <returns>Returns the number of results found and stored in the results buffer.</returns>
    public static int OverlapBoxNonAlloc(Bounds bounds, NativeArray<BoxOverlapInfo> results, CollisionFilter filter, ref PhysicsWorld physicsWorld) => OverlapBoxNonAlloc(bounds.center, bounds.extents,
        results, filter, ref physicsWorld);

    /// <summary>
    /// Finds all rigidbody overlaps within a specified sphere radius.
    /// </summary>
    /// <param name="position">Position of the center of the sphere in world space.</param>
    /// <param name="radius">The sphere radius.</param>
    /// <param name="hits">allocated buffer array to be filled with raycast results </param>
    /// <param name="hitBodies">allocated buffer array to be filled with <see cref="RigidBody"/>s</param>
    /// <param name="filter">Bitfield that allows including or excluding geometry from the ray cast</param>
    /// <param name="physicsWorld">The Physics world to cast the sphere on</param>
    /// <returns>The number of rigidbodies found, stored in the overlaps buffer.</returns>
    public static int OverlapSphereNonAlloc(float3 position, float radius, NativeArray<HitInfo> hits, NativeArray<RigidBody> hitBodies, CollisionFilter filter,
        ref PhysicsWorld physicsWorld)
    {
        var input = new PointDistanceInput()
        {
            Position = position,
            MaxDistance = radius,
            Filter = filter
        };

        var collector = new CollectLimitedActiveOverlapAndBodies
        {
            AllHits = hits,
            HitBodies = hitBodies,
            Bodies = physicsWorld.Bodies,
            Distance = radius
        };

        physicsWorld.CalculateDistance(input, ref collector);
        return collector.NumHits;
    }

    /// <summary>
    /// Finds all rigidbody overlaps within a specified Capsule collider and result arrays.
    /// </summary>
    /// <param name="capsule">The Capsule collider to cast</param>
    /// <param name="vertex0">One Position of each of the end of the caspole</param>
    /// <param name="vertex1">The other Position of each of the end of the caspole</param>
    /// <param name="radius">Radius of the capsule</param>
    /// <param name="hits">Results to be filled with the cast <see cref="NativeArray{T}"/></param>
    /// <param name="hitBodies">Allocated bodies list to be filled with each hit</param>
    /// <param name="filter">Bitfield that allows including or excluding geometry from the ray cast</param>
    /// <param name="physicsWorld">The Physics Workd to cast the collider on</param>
    public unsafe static int OverlapCapsuleNonAlloc(Capsule capsule, float3 vertex0, float3 vertex1, float radius,
        NativeArray<HitInfo> hits, NativeArray<RigidBody> hitBodies, CollisionFilter filter, ref PhysicsWorld physicsWorld)
    {
        ref var capsuleCollider = ref capsule.GetInternal();
        capsuleCollider.Filter = filter;
        capsuleCollider.Geometry = new CapsuleGeometry()
        {
            Vertex0 = float3.zero,
            Vertex1 = vertex1 - vertex0,
            Radius = radius
        };

        var input = new ColliderDistanceInput()
        {
            Collider = (Collider*)capsule.Collider.GetUnsafePtr(),
            Transform = new RigidTransform(quaternion.identity, vertex0),
            MaxDistance = 0f,
        };

        var collector = new CollectLimitedActiveOverlapAndBodies
        {
            AllHits = hits,
            HitBodies = hitBodies,
            Bodies = physicsWorld.Bodies,
            Distance = 0f
        };

        physicsWorld.CalculateDistance(input, ref collector);
        return collector.NumHits;
    }
    #endregion

    #region Burst safe APIs

#if !BURST_COMPILER || UNITY_EDITOR
    /// <summary>
    /// Calculates the penetration depth between two bodies [Not Bursted]
    /// </summary>
    /// <param name="direction">The direction the hit particle would preferably fly off to</param>
    /// <param name="distance">How far must the relative transform be moved along the fly-off direction to get from the penetrating state to a state very close to touching or not penetrating</param>
    [BurstDiscard]
    public static bool ComputePenetration(BouncePhysicsBody bodyA, BouncePhysicsBody bodyB, out float3 direction, out float distance)
    {
        if (!Application.isPlaying)
        {
            throw new Exception($"{nameof(ComputePenetration)} only at runtime with enabled bodies"); ;
        }

        if (bodyA.TryGetInternalRootCollider(out var colA) && bodyB.TryGetInternalRootCollider(out var colB))
        {
            var transA = bodyA.Transform;
            var transB = bodyB.Transform;

            var rigA = new RigidTransform(transA.rotation, transA.position);
            var rigB = new RigidTransform(transB.rotation, transB.position);

            return ComputePenetration(colA, rigA, colB, rigB, out direction, out distance);
        }

        direction = default;
        distance = 0f;
        return false;
    }

    /// <summary>
    /// Calculates the penetration depth between two bodies [Not Bursted]
    /// </summary>
    /// <param name="direction">The direction the hit particle would preferably fly off to</param>
    /// <param name="distance">How far must the relative transform be moved along the fly-off direction to get from the penetrating state to a state very close to touching or not penetrating</param>
    [BurstDiscard]
    public static bool ComputePenetration(BounceCollider bcolA, BounceCollider bcolB, out float3 direction, out float distance)
    {
        if (!Application.isPlaying)
        {
            throw new Exception($"{nameof(ComputePenetration)} only at runtime with enabled colliders"); ;
        }

        if (bcolA.TryGetInternalCollider(out var colA) && bcolB.TryGetInternalCollider(out var colB))
        {
            var transA = bcolA.Transform;
            var transB = bcolB.Transform;

            var rigA = new RigidTransform(transA.rotation, transA.position);
            var rigB = new RigidTransform(transB.rotation, transB.position);

            return ComputePenetration(colA, rigA, colB, rigB, out direction, out distance);
        }

        direction = default;
        distance = 0f;
        return false;
    }

    /// <summary>
    /// SphereCast from a viewpoint
    /// </summary>
    [BurstDiscard]
    public static bool SphereCast(Ray ray, float radius, out HitInfo hitInfo, float distance, CollisionFilter filter, bool ignoreHitsWithinRadiusOfOrigin = false)
        => SphereCast(ray.origin, radius, ray.direction,
        out hitInfo, distance, filter, ignoreHitsWithinRadiusOfOrigin);

    /// <summary>
    /// Casts a cylinder shape and gets the hit spot if any.
    /// </summary>
    [BurstDiscard]
    public static bool CylinderCast(float3 origin, float3 vertex0, float3 vertex1, float radius, float3 direction,
        out HitInfo hitInfo, float distance, CollisionFilter filter) => CylinderCast(_mainThreadQueryCylinder, origin, vertex0, vertex1, radius, direction, out hitInfo, distance, filter, ref _physicsWorld);

    /// <summary>
    /// Casts a cylinder shape given by its height and radius and gets the hit spot if any.
    /// </summary>
    [BurstDiscard]
    public static bool CylinderCast(float3 origin, float height, float radius, float3 direction,
        out HitInfo hitInfo, float distance, CollisionFilter filter)
    {
        var vertex0 = new float3(0f, -height * 0.5f, 0f);
        var vertex1 = -vertex0;
        return CylinderCast(_mainThreadQueryCylinder, origin, vertex0, vertex1, radius, direction, out hitInfo,
            distance, filter, ref _physicsWorld);
    }

    /// <summary>
    /// Casts a ray in a sphere and gets the hit spot if any.
    /// </summary>
    [BurstDiscard]
    public static bool SphereCast(float3 origin, float radius, float3 direction, out HitInfo hitInfo, float distance, CollisionFilter filter, bool ignoreHitsWithinRadiusOfOrigin = false)
    {
        return SphereCast(_mainThreadQuerySphere, origin, radius, direction, out hitInfo,
            distance, ignoreHitsWithinRadiusOfOrigin, filter, ref _physicsWorld);
    }

    /// <summary>
    /// SphereCast given a supporting spere geometry, fills the provided list with the intersected hits.
    /// </summary>
    [BurstDiscard]
    public static int SphereCastNonAlloc(Ray ray, float radius, NativeList<HitInfo> results, float distance, CollisionFilter filter)
        => SphereCastNonAlloc(ray.origin, radius, ray.direction, results, distance, filter);

    /// <summary>
    /// SphereCast given a supporting spere geometry, fills the provided list with the intersected hits.
    /// </summary>
    [BurstDiscard]
    public static int SphereCastNonAlloc(float3 origin, float radius, float3 direction, NativeList<HitInfo> results, float distance, CollisionFilter filter)
    {
        return SphereCastNonAlloc(_mainThreadQuerySphere, origin, radius, direction, results, distance,
            filter, ref _physicsWorld);
    }

    /// <summary>
    /// Returns true if there are any colliders overlapping the sphere defined by position and radius in world coordinates.
    /// </summary>
    [BurstDiscard]
    public static bool CheckSphere(float3 position, float radius, CollisionFilter filter)
    {
        return SphereCast(position, radius, float3.zero, out var _, 0f, filter);
    }

    /// <summary>
    /// Casts geometry in a straight line and returns the first hit.
    /// </summary>
    [BurstDiscard]
    public static bool Raycast(Ray ray, out HitInfo hitInfo, float distance, CollisionFilter filter) => Raycast(ray.origin, ray.direction, out hitInfo, distance, filter);

    /// <summary>
    /// Casts geometry in a straight line and returns the first hit.
    /// </summary>
    [BurstDiscard]
    public static bool Raycast(float3 origin, float3 direction, out HitInfo hitInfo, float distance, CollisionFilter filter)
    {
        return Raycast(origin, direction, out hitInfo, distance, filter, ref _physicsWorld);
    }

    /// <summary>
    /// Casts geometry in a straight line and returns hits in the preallocated results array.
    /// </summary>
    [BurstDiscard]
    public static int RaycastNonAlloc(Ray ray, NativeList<HitInfo> results, float distance, CollisionFilter filter) => RaycastNonAlloc(ray.origin, ray.direction, results, distance, filter);

    /// <summary>
    /// Casts geometry in a straight line and returns hits in the preallocated results array.
    /// </summary>
    [BurstDiscard]
    public static int RaycastNonAlloc(float3 origin, float3 direction, NativeList<HitInfo> results, float distance, CollisionFilter filter)
    {
        return RaycastNonAlloc(origin, direction, results, distance, filter, ref _physicsWorld);
    }

    /// <summary>
    /// Casts geometry in a straight line and returns hits in the preallocated results array.
    /// </summary>
    [BurstDiscard]
    public static int RaycastNonAlloc(Ray ray, NativeList<HitInfo> hits, NativeList<RigidBody> hitBodies, float distance, CollisionFilter filter) => RaycastNonAlloc(ray.origin, ray.direction, hits, hitBodies, distance, filter);

    /// <summary>
    /// Casts geometry in a straight line and returns hits in the preallocated results array.
    /// </summary>
    [BurstDiscard]
    public static int RaycastNonAlloc(float3 origin, float3 direction, NativeList<HitInfo> hits, NativeList<RigidBody> hitBodies, float distance, CollisionFilter filter)
    {
        return RaycastNonAlloc(origin, direction, hits, hitBodies, distance, filter, ref _physicsWorld);
    }

    /// <summary>
    /// Returns true if there is any intersection between the two points. Uses a zero-sized SphereCast for exact results
    /// throughout the whole line.
    /// </summary>
    [BurstDiscard]
    public static bool Linecast(float3 start, float3 end, CollisionFilter filter)
    {
        return Linecast(start, end, out var _, filter);
    }

    /// <summary>
    /// Returns true if there is some intersection between the two points. Uses a zero-sized SphereCast for exact results
    /// throughout the whole line.
    /// </summary>
    public static bool Linecast(float3 start, float3 end, out HitInfo hitInfo, CollisionFilter filter) => Linecast(start, end, out hitInfo, filter, ref _physicsWorld);

    /// <summary>
    /// Checks if a box intersects or touches other colliders.
    /// </summary>
    [BurstDiscard]
    public static bool CheckBox(float3 center, float3 halfSize, quaternion orientation, CollisionFilter filter) => CheckBox(_mainThreadQueryBox, center, halfSize, orientation, filter, ref _physicsWorld);

    /// <summary>
    /// Cast a box starting from a ray
    /// </summary>
    [BurstDiscard]
    public static bool BoxCast(Ray ray, float3 halfSize, out HitInfo hitInfo, quaternion orientation, float distance, CollisionFilter filter) => BoxCast(ray.origin, halfSize, ray.direction, out hitInfo, orientation, distance, filter);

    /// <summary>
    /// Cast a box in a Physics world with a position, rotation and scale offsets.
    /// </summary>
    [BurstDiscard]
    public static bool BoxCast(float3 center, float3 halfSize, float3 direction, out HitInfo hitInfo, quaternion orientation, float distance, CollisionFilter filter)
    {
        return BoxCast(_mainThreadQueryBox, center, halfSize, direction, out hitInfo, orientation, distance, filter, ref _physicsWorld);
    }
#endif
    #endregion
}
