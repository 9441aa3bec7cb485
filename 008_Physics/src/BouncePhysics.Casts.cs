/*
 * Runs Unity Physics queries for the BouncePhysics singleton: single-hit and all-hit ray, sphere,
 * capsule, cylinder and box casts, overlap checks, and penetration between two colliders. It also
 * schedules jobs that build mesh colliders or reuse cached ones. Shape casts write the filter and
 * geometry into the caller's reusable shape object and turn a direction and length into start and
 * end points. They then run PhysicsWorld.CastCollider or CastRay with a collector and turn the
 * closest hit into HitInfo, or fill the caller's NativeList. The mesh cache is shared static
 * state: a growable persistent array of collider blobs, a metadata list per mesh, and job handles
 * that make growth wait for every pending writer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Bounce.Singletons;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using HitInfo = BouncePhysics.HitInfo;
using Material = Unity.Physics.Material;
using RaycastHit = Unity.Physics.RaycastHit;
using Ray = UnityEngine.Ray;
using Collider = Unity.Physics.Collider;
using BoxCollider = Unity.Physics.BoxCollider;
using CapsuleCollider = Unity.Physics.CapsuleCollider;
using SphereCollider = Unity.Physics.SphereCollider;
using Sphere = BouncePhysics.Sphere;

// ReSharper disable InconsistentNaming

public partial class BouncePhysics : SimpleSingletonBehaviour<BouncePhysics> {
	#region caching promoted meshes to colliders for doing physics calculations

	/// <summary>
	/// Schedules a job that writes a mesh collider into dst[dstIndex] and returns its handle. With
	/// useCache, an entry for the same mesh whose convexity, rounded scale and filter all match is
	/// reused. Otherwise a new cache id is assigned and a build job is scheduled. Every returned
	/// handle is also added to _ongoingMeshConstructionJobHandles, so that a later cache resize
	/// waits for it.
	/// </summary>
	internal static JobHandle DispatchMakeOrAcquireMeshColliderJob(bool useCache, BounceMeshCollider meshCollider, CollisionFilter filter,
		Material material, NativeArray<BounceColliderInfo> dst, int dstIndex, JobHandle dependsOn) {
		// The cache array is created lazily on the first request.
		if (!_cachedMeshColliders.IsCreated) {
			CreateMeshColliderCache();
		}

		Mesh          mesh       = meshCollider.Mesh;
		float3        meshScale  = meshCollider.ToMeshGenParams().Scale;
		bool          isConvex   = meshCollider.Convex;
		// Cache keys are compared with exact Equals, so rounding lets scales that differ only
		// below the cache accuracy share one entry.
		float3        roundScale = math.round(meshScale * MESH_CACHE_SCALE_ACCURACY_ONE_OVER) * MESH_CACHE_SCALE_ACCURACY; // to 3 decimal places
		int           newColliderId     = -1;

		// Every job scheduled here runs after the latest resize, so none touches the cache array
		// while it is being copied.
		dependsOn = JobHandle.CombineDependencies(dependsOn, _meshCacheResizeJobHandle);

		List<CachedMeshColliderMetadata> meshColliders = null;
		JobHandle useCachedJobHandle;

		if (useCache) {
			if (_cachedMeshColliderInfo.TryGetValue(mesh, out meshColliders)) {
				for (int i = 0, len = meshColliders.Count; i < len; i++) {
					CachedMeshColliderMetadata info = meshColliders[i];
					// An entry matches only when convexity, rounded scale and collision filter are
					// all equal; Material is not part of the key.
					var equalAllNonIdScale = info.IsConvex == isConvex
						&& info.Scale.Equals(roundScale)
						&& info.CollisionFilter.Equals(filter);
					if (equalAllNonIdScale) {
						// More than five frames after creation, with the build finished, the
						// stored handle is reset so that later reuses stop chaining on it.
						if (Time.frameCount > info.FrameCreated + 5 && info.CreationJobHandle.IsCompleted)
							info.CreationJobHandle = default(JobHandle);

						dependsOn = JobHandle.CombineDependencies(dependsOn, info.CreationJobHandle);

						// The reuse job is given the cached id and runs after the entry's creation
						// job, so it never reads a slot that is still being built.
						useCachedJobHandle = UseCachedMeshColliderJob.Create(_cachedMeshColliders, dst, dstIndex, info.Id).Schedule(dependsOn);
						_ongoingMeshConstructionJobHandles.Add(useCachedJobHandle);
						return useCachedJobHandle;
						
					}
				}
			}
			else {
				// First request for this mesh: an empty metadata list is registered, and the new
				// collider is added to it below.
				meshColliders = new List<CachedMeshColliderMetadata>(4);
				_cachedMeshColliderInfo.Add(mesh, meshColliders);
			}

			// The id is taken before the resize check. For example, if the threshold is 16 and id
			// 15 is handed out, the counter reaches 16 and the array grows before the build job is
			// scheduled.
			newColliderId = _nextCachedColliderId++;
			
			if (_nextCachedColliderId == _nextColliderCacheResize) {

				_nextColliderCacheResize += MESH_CACHE_GROWTH_RATE;
				var cachedMeshColliders = _cachedMeshColliders;
				// ClearMemory leaves every slot not yet written as a default blob reference.
				var newMeshColliders = new NativeArray<PhysicsBlobReference<Collider>>(_nextColliderCacheResize, Allocator.Persistent, NativeArrayOptions.ClearMemory);
				_cachedMeshColliders = newMeshColliders;
				// The grow job waits on the caller's dependencies and on every ongoing
				// construction job, because those jobs were given the old array. Later jobs get
				// the new array and depend on this handle.
				dependsOn =
					GrowColliderCacheJob.Create(cachedMeshColliders, newMeshColliders).Schedule(
						JobHandle.CombineDependencies(dependsOn, JobHandle.CombineDependencies(_ongoingMeshConstructionJobHandles)));
				
				_meshCacheResizeJobHandle = dependsOn;
				// The grow job now covers the earlier construction jobs, so the list restarts with
				// the jobs scheduled after it.
				_ongoingMeshConstructionJobHandles.Clear();
			}
		}

		// When useCache is false, newColliderId stays -1 and nothing is recorded in the metadata.
		useCachedJobHandle =
			MakeMeshColliderJob.Create(meshCollider, filter, material, dst, dstIndex, _cachedMeshColliders, newColliderId).Schedule(dependsOn);
		_ongoingMeshConstructionJobHandles.Add(useCachedJobHandle);
		
		if (useCache) {
			// The creation frame and job handle are stored so that reuses can wait for this build
			// and later drop the handle.
			meshColliders.Add(new CachedMeshColliderMetadata(
				                 newColliderId,
				                 isConvex,
				                 roundScale,
				                 filter,
				                 Time.frameCount,
				                 useCachedJobHandle));
		}

		return useCachedJobHandle;
	}
	#endregion

	/// <summary>
	/// Returns a rotation whose local z axis points along forward, built from an orthonormal basis
	/// that uses world up as the reference. For forward (0,0,2) this gives identity. For forward
	/// parallel to up, zero-length or non-finite, it falls back to _defaultCylinderRotation.
	/// </summary>
	static quaternion CalcCylinderGeomOrientation(float3 forward) {
		float3 up = new float3(0, 1, 0);
		float  b  = math.dot(forward, forward);
		float  c  = math.dot(up, up);
		// Both vectors are normalised with rsqrt; b and c keep the squared lengths for the
		// validity check below.
		forward *= math.rsqrt(b);
		up      *= math.rsqrt(c);

		// c0 is perpendicular to both up and forward. Its squared length d0 drops to zero when
		// forward is parallel to up, for example forward (0,3,0).
		float3 c0 = math.cross(up, forward);
		float  d0 = math.dot(c0, c0);
		c0 *= math.rsqrt(d0);

		// The basis is used only when every squared length lies strictly between 1e-35 and 1e+35
		// and is finite; otherwise the normalised vectors hold infinities or NaNs.
		float lowerLimit = math.min(math.min(b, c), d0);
		float upperLimit = math.max(math.max(b, c), d0);
		bool aligned = lowerLimit > 1e-35f
		               && upperLimit < 1e+35f
		               && math.isfinite(b)
		               && math.isfinite(c)
		               && math.isfinite(d0);

		// select works on the raw float4 values and picks the basis rotation when aligned is true,
		// otherwise the default.
		return math.quaternion(math.select(_defaultCylinderRotation,
			math.quaternion(new float3x3(c0, math.cross(forward, c0), forward)).value,
			aligned));
	}


	#region calculate closest points (penetration)
	/// <summary>
	/// Packs position and rotation into RigidTransforms and defers to the blob-reference overload.
	/// </summary>
	public static bool ComputePenetration(
		PhysicsBlobReference<Collider> colliderA, float3 positionA, quaternion rotationA,
		PhysicsBlobReference<Collider> colliderB, float3 positionB, quaternion rotationB,
		out float3 direction, out float distance) 
		=> ComputePenetration(
			colliderA, new RigidTransform(rotationA, positionA),
			colliderB, new RigidTransform(rotationB, positionB),
			out direction, out distance);

	/// <summary>
	/// Throws if either blob is not created or yields a null pointer, then runs the pointer-based
	/// core.
	/// </summary>
	public static unsafe bool ComputePenetration(
		PhysicsBlobReference<Collider> colliderA, RigidTransform rtA,
		PhysicsBlobReference<Collider> colliderB, RigidTransform rtB,
		out float3 direction, out float distance) {
		if (!colliderA.IsCreated) throw new Exception("ComputePenetration: colliderA not created");
		if (!colliderB.IsCreated) throw new Exception("ComputePenetration: colliderB not created");

		var pA = (Collider*)colliderA.GetUnsafePtr();
		var pB = (Collider*)colliderB.GetUnsafePtr();
		if (pA == null) throw new Exception("ComputePenetration: colliderA pointer is null");
		if (pB == null) throw new Exception("ComputePenetration: colliderB pointer is null");

		return ComputePenetration((Collider*)colliderA.GetUnsafePtr(), rtA, (Collider*)colliderB.GetUnsafePtr(), rtB, out direction, out distance);
	}

	/// <summary>
	/// Collider B and its world pose come from the RigidBody (its Collider and WorldFromBody).
	/// </summary>
	public static unsafe bool ComputePenetration(PhysicsBlobReference<Collider> colliderA, float3 positionA, quaternion rotationA,
		RigidBody body, out float3 direction, out float distance) {
		if (!colliderA.IsCreated)  throw new Exception("ComputePenetration: colliderA not created");
		if (!body.Collider.IsCreated) throw new Exception("ComputePenetration: body's collider not created");

		var pA = (Collider*)colliderA.GetUnsafePtr();
		var rtA = new RigidTransform(rotationA, positionA);
		var pB = (Collider*)body.Collider.GetUnsafePtr();
		var rtB = body.WorldFromBody;
		if (pA == null) throw new Exception("ComputePenetration: colliderA pointer is null");
		if (pB == null) throw new Exception("ComputePenetration: colliderB pointer is null");

		return ComputePenetration(pA, rtA, pB, rtB, out direction, out distance);

	}

	/// <summary>
	/// Same as the overload above, but collider A's pose is passed directly as a RigidTransform.
	/// </summary>
	public static unsafe bool ComputePenetration(PhysicsBlobReference<Collider> colliderA,
		RigidTransform cRt,
		RigidBody body, out float3 direction, out float distance) {
		if (!colliderA.IsCreated)   throw new Exception("ComputePenetration: colliderA not created");
		if (!body.Collider.IsCreated) throw new Exception("ComputePenetration: body's collider not created");

		var pA = colliderA.GetUnsafePtr();
		var pB = body.Collider.GetUnsafePtr();
		var rtB = body.WorldFromBody;
		if (pA == null) throw new Exception("ComputePenetration: colliderA pointer is null");
		if (pB == null) throw new Exception("ComputePenetration: colliderB pointer is null");

		return ComputePenetration((Collider*)pA, cRt, (Collider*)pB, rtB, out direction, out distance);
	}

	/// <summary>
	/// Returns true when the colliders touch or overlap. direction is a world-space vector taken
	/// from the negated hit normal, and distance is the overlap depth.
	/// </summary>
	private static unsafe bool ComputePenetration(Collider* colliderA, RigidTransform rtA, Collider* colliderB, RigidTransform rtB,
		out float3 direction, out float distance) {
		// B's pose is expressed in A's local space, because CalculateDistance is run on A; hit
		// data therefore comes back in A's frame.
		var relativePose = math.mul(math.inverse(rtA), rtB);

		// The original filters are saved, because both are overwritten below for the duration of
		// the query.
		var markedA       = colliderA->Filter;
		var markedB       = colliderB->Filter;
		// MaxDistance of zero limits hits to shapes that touch or overlap, so a reported hit
		// distance is zero or negative.
		var dummyDistance = 0f;
		var distanceInput = new ColliderDistanceInput {
			Collider    = colliderB,
			Transform   = relativePose,
			MaxDistance = dummyDistance
		};

		DistanceHit hit;
		// this mark is to temporarily allow penetration for manual computation
		colliderA->Filter = colliderB->Filter = BouncePhysicsLayers.QueryAll;

		// On a hit, the normal is rotated from A's frame into world space and the negative
		// distance is flipped into a depth of zero or more. For example, a hit distance of -0.2
		// gives a depth of 0.2.
		if (colliderA->CalculateDistance(distanceInput, out hit)) {
			direction         = math.rotate(rtA.rot, -hit.SurfaceNormal);
			distance          = -hit.Distance;
			// The filters are restored on both branches, because they were written into the
			// collider data itself.
			colliderA->Filter = markedA;
			colliderB->Filter = markedB;
			return true;
		} else {
			direction         = default;
			distance          = default;
			colliderA->Filter = markedA;
			colliderB->Filter = markedB;
			return false;
		}
	}

	#endregion

	#region casting for singular hits

	/// <summary>
	/// Unpacks the Ray into origin and direction and forwards to the float3 overload.
	/// </summary>
	public static bool SphereCast(Sphere collider, Ray ray, float radius, out HitInfo hitInfo, float distance,
		bool ignoreHitsWithinRadiusOfOrigin,
		CollisionFilter filter, ref PhysicsWorld physicsWorld) => SphereCast(collider, ray.origin, radius, ray.direction, out hitInfo, distance, ignoreHitsWithinRadiusOfOrigin,
		filter, ref physicsWorld);

	/// <summary>
	/// Sweeps a sphere of the given radius from origin along direction for distance world units and
	/// reports the closest hit. The Sphere's collider is rewritten in place on each call.
	/// </summary>
	public static unsafe bool SphereCast(Sphere collider, float3 origin, float radius, float3 direction, out HitInfo hitInfo,
		float distance,
		bool ignoreHitsWithinRadiusOfOrigin,
		CollisionFilter filter, ref PhysicsWorld physicsWorld) {
		// The ref writes the filter and geometry into the collider owned by the Sphere object,
		// which is then cast through its pointer.
		ref SphereCollider c = ref collider.GetInternal();
		c.Filter             = filter;
		c.Geometry           = new SphereGeometry {
			Center = float3.zero,
			Radius = radius
		};

		// A zero direction leaves end at origin, which turns the sweep into an overlap test at
		// origin. Otherwise the direction is normalised, so only its heading matters.
		var end = direction.Equals(float3.zero) ? origin : origin + (math.normalize(direction) * distance);
		ColliderCastInput input = new ColliderCastInput {
			Orientation = quaternion.identity,
			Start       = origin,
			End         = end,
			Collider    = (Collider*)collider.GetUnsafePtr()
		};
		var didHit = false;
		ColliderCastHit closestHit;
		// The ignore-origin collector is given the origin and radius, so it can discard hits
		// inside the sphere's starting volume.
		if (ignoreHitsWithinRadiusOfOrigin) {
			var collector = new ClosestActiveIgnoreOriginHitCollector(1f, origin, radius);
			didHit     = physicsWorld.CastCollider(input, ref collector);
			closestHit = collector.ClosestHit;
		} else {
			// Max fraction 1 accepts hits along the whole segment from start to end.
			var collector = new ClosestActiveHitCollector<ColliderCastHit>(1f);
			didHit     = physicsWorld.CastCollider(input, ref collector);
			closestHit = collector.ClosestHit;
		}

		if (didHit) {
			// Fraction runs from 0 to 1 along the segment, so distance scales it back to world
			// units. For example, a cast of 10 with fraction 0.25 reports 2.5.
			hitInfo = new HitInfo(
				hitPoint: closestHit.Position,
				distance: distance * closestHit.Fraction,
				hitNormal: closestHit.SurfaceNormal,
				extId: closestHit.ExtId,
				bodyIndex: closestHit.RigidBodyIndex,
				childIndex: closestHit.ColliderKey);

			return true;
		} else {
			hitInfo = default;
			return false;
		}
	}

	/// <summary>
	/// Sweeps a 32-sided cylinder whose axis runs from vertex0 to vertex1. The geometry's Center is
	/// the midpoint of the vertices, while the cast starts at origin, so the swept shape sits at
	/// origin plus that midpoint.
	/// </summary>
	public static unsafe bool CylinderCast(Cylinder cylinder,
		float3 origin, float3 vertex0, float3 vertex1, float radius, float3 direction, out HitInfo hitInfo, float distance,
		CollisionFilter filter, ref PhysicsWorld physicsWorld) {

		ref CylinderCollider c = ref cylinder.GetInternal();
		float3 center = (vertex0 + vertex1) / 2;
		c.Filter   = filter;
		// The height is the distance between the vertices, and the orientation turns the
		// geometry's z axis onto vertex1 - vertex0. BevelRadius is zero.
		c.Geometry = new CylinderGeometry {
			Center = center,
			BevelRadius = 0,
			Height = math.distance(vertex0, vertex1),
			Orientation = CalcCylinderGeomOrientation(vertex1 - vertex0),
			Radius = radius,
			SideCount = 32
		};

		// A zero direction makes start and end equal, giving an overlap test at origin.
		float3 end = direction.Equals(float3.zero) ? origin : origin + (math.normalize(direction) * distance);
		var input = new ColliderCastInput {
			Orientation = quaternion.identity,
			Start       = origin,
			End         = end,
			Collider    = (Collider*)cylinder.GetUnsafePtr()
		};
		
		var collector = new ClosestActiveHitCollector<ColliderCastHit>(1f);
		var didHit    = physicsWorld.CastCollider(input, ref collector);
		var closestHit     = collector.ClosestHit;

		// Hit distance is the cast distance times the hit fraction, as in SphereCast.
		if (didHit) {
			hitInfo = new HitInfo(
				hitPoint: closestHit.Position,
				distance: distance * closestHit.Fraction,
				hitNormal: closestHit.SurfaceNormal,
				extId: closestHit.ExtId,
				bodyIndex: closestHit.RigidBodyIndex,
				childIndex: closestHit.ColliderKey);
			return true;
		} else {
			hitInfo = default;
			return false;
		}
	}

	#endregion

	#region casting with multiple hits (non-alloc)

	/// <returns>the number of valid entries in the pre-allocated results list</returns>
	public static int SphereCastNonAlloc(Sphere collider, Ray ray, float radius, NativeList<HitInfo> results,
		float distance,
		CollisionFilter filter, ref PhysicsWorld physicsWorld) => SphereCastNonAlloc(collider, ray.origin, radius, ray.direction, results, distance, filter, ref physicsWorld);

	/// <returns>the number of valid entries in the pre-allocated results list</returns>
	public static unsafe int SphereCastNonAlloc(Sphere collider, float3 origin, float radius, float3 direction, NativeList<HitInfo> results,
		float distance,
		CollisionFilter filter, ref PhysicsWorld physicsWorld) {
		// Rewrites the Sphere's collider in place, then collects every hit along the sweep instead
		// of only the closest.
		ref SphereCollider c = ref collider.GetInternal();
		c.Filter = filter;
		c.Geometry = new SphereGeometry {
			Center = float3.zero,
			Radius = radius
		};

		var end = direction.Equals(float3.zero) ? origin : origin + (math.normalize(direction) * distance);
		ColliderCastInput input = new ColliderCastInput {
			Orientation = quaternion.identity,
			Start       = origin,
			End         = end,
			Collider    = (Collider*)collider.GetUnsafePtr()
		};
		// The list is cleared first, so its length afterwards counts only this cast's hits.
		results.Clear();
		// The collector appends into the caller's list and is given the cast distance.
		var collector = new CollectAllActiveColliderHits {AllHits = results, Distance = distance};

		// The boolean result is ignored; the hit count is read from the list.
		physicsWorld.CastCollider(input, ref collector);

		return results.Length;
	}

	/// <returns>the number of valid entries in the pre-allocated results list</returns>
	public static unsafe int CapsuleCastNonAlloc(BouncePhysics.Capsule capsule,
		float3 vertex0, float3 vertex1, float radius, float3 direction, NativeList<HitInfo> results, float distance,
		CollisionFilter filter, ref PhysicsWorld physicsWorld) {

		// Sweeps a capsule between vertex0 and vertex1. The cast starts at their midpoint rather
		// than at a separate origin.
		ref CapsuleCollider c = ref capsule.GetInternal();
		float3 center = (vertex0 + vertex1) / 2;
		// The vertices are made relative to the midpoint so the capsule is centred on the collider
		// origin. For example, vertices (0,0,0) and (0,2,0) give center (0,1,0) and local vertices
		// (0,-1,0) and (0,1,0).
		float3 localV0 = vertex0 - center;
		float3 localV1 = vertex1 - center;
		c.Filter = filter;
		c.Geometry = new CapsuleGeometry {
			Vertex0 = localV0,
			Vertex1 = localV1,
			Radius = radius
		};
		
		// A zero direction keeps end at center, which makes the call an overlap test of the
		// capsule in place.
		var end = direction.Equals(float3.zero) ? center : center + (math.normalize(direction) * distance);
		ColliderCastInput input = new ColliderCastInput {
			Orientation = quaternion.identity,
			Start       = center,
			End         = end,
			Collider    = (Collider*)capsule.GetUnsafePtr()
		};
		// The list is cleared so the returned length counts only this cast's hits.
		results.Clear();
		var collector = new CollectAllActiveColliderHits {AllHits = results, Distance = distance};

		physicsWorld.CastCollider(input, ref collector);

		return results.Length;
	}
	
	/// <returns>the number of valid entries in the pre-allocated results list</returns>
	public static unsafe int CylinderCastNonAlloc(Cylinder cylinder,
	 float3 vertex0, float3 vertex1, float radius, float3 direction, NativeList<HitInfo> results, float distance,
		CollisionFilter filter, ref PhysicsWorld physicsWorld) {
		
		// Unlike CylinderCast, the geometry is centred at zero and the cast starts at the vertex
		// midpoint, so the cylinder sweeps from where the two vertices place it.
		ref CylinderCollider c = ref cylinder.GetInternal();
		float3 center = (vertex0 + vertex1) / 2;
		c.Filter   = filter;
		c.Geometry = new CylinderGeometry {
			Center = float3.zero,
			BevelRadius = 0,
			Height = math.distance(vertex0, vertex1),
			Orientation = CalcCylinderGeomOrientation(vertex1 - vertex0),
			Radius = radius,
			SideCount = 32
		};
		
		// A zero direction keeps end at center, turning the sweep into an overlap test.
		var end = direction.Equals(float3.zero) ? center : center + (math.normalize(direction) * distance);
		var input = new ColliderCastInput {
			Orientation = quaternion.identity,
			Start       = center,
			End         = end,
			Collider    = (Collider*)cylinder.GetUnsafePtr()
		};
		// The list is cleared so the returned count reflects this cast alone.
		results.Clear();
		var collector = new CollectAllActiveColliderHits {AllHits = results, Distance = distance};

		physicsWorld.CastCollider(input, ref collector);

		return results.Length;
	}

	/// <returns>true if hit anything in the world</returns>
	public static bool CheckSphere(Sphere collider, float3 position, float radius, CollisionFilter filter, ref PhysicsWorld physicsWorld)
		=> SphereCast(collider, position, radius, float3.zero, out _, 0, false, filter, ref physicsWorld);

	/// <summary>
	/// Unpacks the Ray and forwards to the float3 overload.
	/// </summary>
	public static bool Raycast(Ray ray, out HitInfo hitInfo,
		float distance,
		CollisionFilter filter, ref PhysicsWorld physicsWorld) => Raycast(ray.origin, ray.direction, out hitInfo, distance, filter, ref physicsWorld);

	/// <summary>
	/// Casts a ray of length distance from origin and reports the closest hit. A zero direction
	/// gives a zero-length ray at origin.
	/// </summary>
	public static bool Raycast(float3 origin, float3 direction, out HitInfo hitInfo,
		float distance, //in world space
		CollisionFilter filter, ref PhysicsWorld physicsWorld) {

		// The direction is normalised, so only its heading matters; distance alone sets the ray
		// length.
		var end = direction.Equals(float3.zero) ? origin : origin + (math.normalize(direction) * distance);
		RaycastInput input = new RaycastInput {
			Filter = filter,
			Start  = origin,
			End    = end
		};

		// Max fraction 1 accepts hits anywhere along the ray.
		var collector   = new ClosestActiveHitCollector<RaycastHit>(1f);
		var didHit      = physicsWorld.CastRay(input, ref collector);
		var closestHit = collector.ClosestHit;

		if (didHit) {
			// Distance is distance times fraction. For example, a 20-unit ray hitting at fraction
			// 0.1 reports 2.
			hitInfo = new HitInfo(
				hitPoint: closestHit.Position,
				distance: distance * closestHit.Fraction,
				hitNormal: closestHit.SurfaceNormal,
				extId: closestHit.ExtId,
				bodyIndex: closestHit.RigidBodyIndex,
				childIndex: closestHit.ColliderKey);

			return true;
		} else {
			hitInfo = default;

			return false;
		}
	}

	/// <returns>the number of valid entries in the pre-allocated results list</returns>
	public static int RaycastNonAlloc(Ray ray, NativeList<HitInfo> results,
		float distance,
		CollisionFilter filter, ref PhysicsWorld physicsWorld) => RaycastNonAlloc(ray.origin, ray.direction, results, distance, filter, ref physicsWorld);

	/// <returns>the number of valid entries in the pre-allocated results list</returns>
	public static int RaycastNonAlloc(float3 origin, float3 direction, NativeList<HitInfo> results,
		float distance,//in world space
		CollisionFilter filter,
		ref PhysicsWorld physicsWorld) {
		// Same end-point rule as Raycast: the direction is normalised and scaled by distance, and
		// a zero direction gives a zero-length ray.
		var end = direction.Equals(float3.zero) ? origin : origin + (math.normalize(direction) * distance);
		RaycastInput input = new RaycastInput {
			Filter = filter,
			Start  = origin,
			End    = end
		};

		// The list is cleared so the returned length counts this ray's hits only.
		results.Clear();
		// The collector appends every hit into the caller's list and is given the ray length.
		var collector = new CollectAllActiveRayHits {AllHits = results, Distance = distance};
		physicsWorld.CastRay(input, ref collector);

		return results.Length;
	}

	/// <returns>the number of valid entries in the pre-allocated results & hitBodies lists</returns>
	/// if the list capacity is reached no more hits will be included, even if they're closer than
	/// entries a further away, but none of the entries that are included are wrong, the hits list
	/// & body list will be complete.
	public static int RaycastNonAlloc(Ray ray, NativeList<HitInfo> hits, NativeList<RigidBody> hitBodies,
		float distance,
		CollisionFilter filter, ref PhysicsWorld physicsWorld) => RaycastNonAlloc(ray.origin, ray.direction, hits, hitBodies, distance, filter, ref physicsWorld);

	/// <returns>the number of valid entries in the pre-allocated results & hitBodies lists</returns>
	/// if the list capacity is reached no more hits will be included, even if they're closer than
	/// entries a further away, but none of the entries that are included are wrong, the hits list
	/// & body list will be complete.
	public static int RaycastNonAlloc(
		float3 origin, float3 direction,
		NativeList<HitInfo> hits, NativeList<RigidBody> hitBodies,
		float distance,
		CollisionFilter filter,
		ref PhysicsWorld physicsWorld) {

		// Same end-point rule as the other ray casts.
		var end = direction.Equals(float3.zero) ? origin : origin + (math.normalize(direction) * distance);
		RaycastInput input = new RaycastInput {
			Filter = filter,
			Start  = origin,
			End    = end
		};

		// Both lists are cleared together, so hits and hitBodies start empty for this cast.
		hits.Clear();
		hitBodies.Clear();
		// The world's body array is handed to the collector, so it can fill hitBodies alongside
		// each hit.
		var collector = new CollectAllActiveRayHitsAndRigidBodies {
			AllHits  = hits,
			HitBodies   = hitBodies,
			Bodies   = physicsWorld.Bodies,
			Distance = distance
		};
		physicsWorld.CastRay(input, ref collector);

		// The count returned is the length of hits.
		return hits.Length;
	}

	/// <summary>
	/// Same as the Linecast below but discards the hit details.
	/// </summary>
	public static bool Linecast(float3 start, float3 end, CollisionFilter filter, ref PhysicsWorld physicsWorld) =>
		Linecast(start, end, out _, filter, ref physicsWorld);

	/// <summary>
	/// Casts a ray between two explicit points and reports the closest hit.
	/// </summary>
	public static bool Linecast(float3 start, float3 end, out HitInfo hitInfo, CollisionFilter filter, ref PhysicsWorld physicsWorld) {
		RaycastInput input = new RaycastInput {
			Filter = filter,
			Start  = start,
			End    = end
		};

		// Max fraction 1 accepts hits anywhere between start and end.
		var collector   = new ClosestActiveHitCollector<RaycastHit>(1f);
		var didHit      = physicsWorld.CastRay(input, ref collector);
		RaycastHit closestHit = collector.ClosestHit;

		if (didHit) {
			// With no distance parameter to scale the fraction, distance is measured directly from
			// start to the hit point.
			hitInfo = new HitInfo(
				hitPoint: closestHit.Position,
				distance: math.length(closestHit.Position - start),
				hitNormal: closestHit.SurfaceNormal,
				extId: closestHit.ExtId,
				bodyIndex: closestHit.RigidBodyIndex,
				childIndex: closestHit.ColliderKey);
			return true;
		} else {
			hitInfo = default;
			return false;
		}
	}

	/// <summary>
	/// Tests whether a box at center with the given half extents and orientation overlaps anything
	/// that passes the filter. The Box's collider is rewritten in place.
	/// </summary>
	public static unsafe bool CheckBox(Box collider, float3 center, float3 halfSize, quaternion orientation,
		CollisionFilter filter,
		ref PhysicsWorld physicsWorld) {
		ref BoxCollider c = ref collider.GetInternal();
		c.Filter = filter;
		// Size is the full extent, and the bevel is 1% of its smallest side. For example, half
		// size (1,0.5,2) gives size (2,1,4) and a bevel of 0.01.
		float3 size = halfSize * 2;
		c.Geometry = new BoxGeometry {
			Center = float3.zero,
			Size = size,
			Orientation = orientation,
			BevelRadius = math.cmin(size) * 0.01f
		};

		// Start and end are equal, so the cast is an overlap test at center; the box orientation
		// is carried by the geometry, not by the input.
		ColliderCastInput input = new ColliderCastInput {
			Orientation = quaternion.identity,
			Start       = center,
			End         = center,
			Collider    = (Collider*)collider.GetUnsafePtr()
		};
		var                 collector = new ClosestActiveHitCollector<ColliderCastHit>(1f);
		return physicsWorld.CastCollider(input, ref collector);
	}

	/// <summary>
	/// Forwards to the float3 overload, passing orientation before distance to match that
	/// overload's parameter order.
	/// </summary>
	public static bool BoxCast //this doesn't throw farNear exceptions
		(Box collider, Ray ray, float3 halfSize, out HitInfo hitInfo, float distance, quaternion orientation,
			CollisionFilter filter, ref PhysicsWorld physicsWorld) {
		return BoxCast(collider, ray.origin, halfSize, ray.direction, out hitInfo, orientation, distance, filter, ref physicsWorld);
	}

	/// <summary>
	/// Sweeps an oriented box from origin along direction for distance and reports the closest hit.
	/// </summary>
	public static unsafe bool BoxCast //this doesn't throw farNear exceptions
		(Box collider, float3 origin, float3 halfSize, float3 direction, out HitInfo hitInfo, quaternion orientation,
			float distance,
			CollisionFilter filter, ref PhysicsWorld physicsWorld) {

		// Any half extent of zero or below returns no hit before the collider is touched. For
		// example, (1,0,1) returns false.
		if (math.any((halfSize <= 0))) {
			hitInfo = default;
			return false;
		}
		
		ref BoxCollider c = ref collider.GetInternal();
		c.Filter = filter;
		float3 size = halfSize * 2;
		// No BevelRadius is set here, unlike CheckBox, so the geometry gets the default value for
		// that field.
		c.Geometry = new BoxGeometry {
			Center = float3.zero,
			Orientation = orientation,
			Size = size
		};

		// A zero direction makes start and end equal, so the call becomes an overlap test at
		// origin.
		var end = direction.Equals(float3.zero) ? origin : origin + (math.normalize(direction) * distance);
		ColliderCastInput input = new ColliderCastInput {
			Orientation = quaternion.identity,
			Start = origin,
			End = end,
			Collider = (Collider*)collider.GetUnsafePtr()
		};
		var                 collector = new ClosestActiveHitCollector<ColliderCastHit>(1f);
		if (physicsWorld.CastCollider(input, ref collector)) {
			ColliderCastHit collectorClosestHit = collector.ClosestHit;
			// Hit distance is the cast distance times the hit fraction, as in the other shape
			// casts.
			hitInfo = new HitInfo(
				hitPoint: collectorClosestHit.Position,
				distance: distance * collectorClosestHit.Fraction,
				hitNormal: collectorClosestHit.SurfaceNormal,
				extId: collectorClosestHit.ExtId,
				bodyIndex: collectorClosestHit.RigidBodyIndex,
				childIndex: collectorClosestHit.ColliderKey);
			return true;
		} else {
			hitInfo = default;
			return false;
		}
	}
	#endregion
}
