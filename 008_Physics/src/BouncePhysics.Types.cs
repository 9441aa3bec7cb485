/*
 * Nested types for the BouncePhysics singleton. Mesh colliders are built by Burst jobs:
 * MakeMeshColliderJob pins a managed mesh's arrays, scales the vertices if needed and writes a
 * convex or mesh collider into a slot of a destination array. It can also store that collider in a
 * cache slot, which UseCachedMeshColliderJob later copies into other slots, and
 * GrowColliderCacheJob moves the cache into a new array. FixedUpdateCreator, MainThreadDataHandle
 * and FixedUpdateDataAccessor pass a fixed-size block of unmanaged data, found by ExtId, from the
 * main thread to fixed update callbacks. The remaining types are transform helpers, a debug
 * collider drawer and raycast collectors that turn hits into HitInfo.
 */
using System;
using System.Diagnostics;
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
using UnityEngine.Profiling;
using Material = Unity.Physics.Material;
using MeshCollider = Unity.Physics.MeshCollider;
using Collider = Unity.Physics.Collider;
using RaycastHit = Unity.Physics.RaycastHit;

public partial class BouncePhysics : SimpleSingletonBehaviour<BouncePhysics> {
	/// <summary>
	/// Being a ref struct, it can only live on the stack and cannot be stored in fields or
	/// captured; a default instance has IsCreated false, so callers can tell it apart from one made
	/// by the constructor.
	/// </summary>
	public readonly ref struct SimulateHandle
	{
		public readonly bool IsCreated;

		internal readonly int OwnersDynamicRigidBodyTotal;
		internal readonly JobHandle BounceWriteBodiesJob;

		
		internal SimulateHandle(int ownersDynamicRigidBodyTotal, JobHandle writeJh)
		{
			IsCreated                = true;
			OwnersDynamicRigidBodyTotal = ownersDynamicRigidBodyTotal;
			BounceWriteBodiesJob     = writeJh;
		}
	}
	
	/// <summary>
	/// CreationJobHandle is the only mutable field, so the handle of the job building the collider
	/// can be replaced after the entry is made, while the build parameters stay fixed.
	/// </summary>
	private class CachedMeshColliderMetadata
	{
		public readonly int             Id;
		public readonly bool            IsConvex;
		public readonly float3          Scale;
		public readonly CollisionFilter CollisionFilter;
		public readonly int             FrameCreated;
		public          JobHandle       CreationJobHandle;
		
		public CachedMeshColliderMetadata(int id, bool isConvex, float3 scale, CollisionFilter collisionFilter, int frameCreated, JobHandle creationJobHandle)
		{
			Id             = id;
			IsConvex       = isConvex;
			Scale          = scale;
			CollisionFilter = collisionFilter;
			FrameCreated   = frameCreated;
			CreationJobHandle = creationJobHandle;
		}
	}

	[BurstCompile]
	private struct ClearOngoingMeshConstructionJobHandlesJob : IJob
	{
		/// <summary>
		/// Clearing the list inside a job means the clear runs only once the job's dependencies
		/// finish, rather than at once on the main thread.
		/// </summary>
		private NativeList<JobHandle> _jobSet;

		public static ClearOngoingMeshConstructionJobHandlesJob Create(NativeList<JobHandle> jobSet)
		{
			return new ClearOngoingMeshConstructionJobHandlesJob
			{
				_jobSet = jobSet
			};
		}

		public void Execute()
		{
			_jobSet.Clear();
		}
	}
	
	[BurstCompile]
	private struct UseCachedMeshColliderJob : IJob
	{
		/// <summary>
		/// Safety checks are off on both arrays, so the job system will not stop several of these
		/// jobs from touching the same arrays together; their dst indices must be kept apart by the
		/// scheduling code.
		/// </summary>
		[NativeDisableContainerSafetyRestriction] private NativeArray<BounceColliderInfo>   _dst;
		[NativeDisableContainerSafetyRestriction] private NativeArray<PhysicsBlobReference<Collider>>   _colliderCache;
		private                                                    int                     _dstIndex;
		private                                                    int                     _cacheId;

		public static UseCachedMeshColliderJob Create(NativeArray<PhysicsBlobReference<Collider>> cachedMeshColliders,
		                                              NativeArray<BounceColliderInfo>   dst,
		                                              int                     dstIndex,
		                                              int                   cacheId)
		{
			var job = new UseCachedMeshColliderJob
			{
				_dst            = dst,
				_dstIndex       = dstIndex,
				_colliderCache  = cachedMeshColliders,
				_cacheId        = cacheId,
			};
			return job;
		}

		public void Execute()
		{
			// The cache entry and the destination slot then refer to the same collider blob;
			// nothing is copied or created here.
			_dst[_dstIndex] = new BounceColliderInfo(_colliderCache[_cacheId]);
		}
	}
	
	[BurstCompile]
	private struct GrowColliderCacheJob : IJob
	{
		/// <summary>
		/// The old array is freed by the job system when this job finishes, so it must not be used
		/// after scheduling.
		/// </summary>
		[NativeDisableContainerSafetyRestriction, DeallocateOnJobCompletion] private NativeArray<PhysicsBlobReference<Collider>> _oldMeshColliderCache;
		[NativeDisableContainerSafetyRestriction] private NativeArray<PhysicsBlobReference<Collider>> _newMeshColliderCache;

		public static GrowColliderCacheJob Create(NativeArray<PhysicsBlobReference<Collider>> oldMeshColliderCache, NativeArray<PhysicsBlobReference<Collider>> newMeshColliderCache)
		{
			var job = new GrowColliderCacheJob
			{
				_oldMeshColliderCache = oldMeshColliderCache,
				_newMeshColliderCache = newMeshColliderCache
			};
			return job;
		}
		
		public void Execute()
		{
			// Copies only the old length, so the new array must be at least as long as the old
			// one; any extra tail slots keep whatever the new array already held.
			NativeArray<PhysicsBlobReference<Collider>>.Copy(_oldMeshColliderCache, 0, _newMeshColliderCache, 0, _oldMeshColliderCache.Length);
		}
	}

	[BurstCompile]
	private struct MakeMeshColliderJob : IJob
	{
		private BounceMeshCollider.MeshGenParams       _meshGenParams;
		/// <summary>
		/// Raw pointers into pinned managed arrays; they stay valid only until Execute releases the
		/// GC handles.
		/// </summary>
		[NativeDisableUnsafePtrRestriction] private unsafe float3* _vertices;
		private                                            int     _vertCount;
		private                                            ulong   _vertGcHandle;
		[NativeDisableUnsafePtrRestriction] private unsafe int3* _triangles;
		private                                            int        _triangleCount;
		private                                            ulong      _trianglesGcHandle;
		[NativeDisableContainerSafetyRestriction] private              NativeArray<BounceColliderInfo>        _dst;
		/// <summary>
		/// Scratch buffer for scaled vertices, freed automatically when the job completes.
		/// </summary>
		[DeallocateOnJobCompletion] private              NativeArray<float3>        _verticesTmp;
		private                                                        int                        _dstIndex;
		private                                                        CollisionFilter            _filter;
		private                                                        Material                   _material;
		[NativeDisableContainerSafetyRestriction] private              NativeArray<PhysicsBlobReference<Collider>>   _colliderCache;
		private                                                        int                        _cacheId;

		/// <summary>
		/// A cacheId of -1 means the built collider is not stored in the cache.
		/// </summary>
		public static unsafe MakeMeshColliderJob Create(BounceMeshCollider collider, CollisionFilter filter, Material material, NativeArray<BounceColliderInfo> dst, int dstIndex, NativeArray<PhysicsBlobReference<Collider>> cachedMeshColliders, int cacheId = -1)
		{
			var convex   = collider.Convex;
			var vertices = collider.Mesh.vertices;
			var tris     = collider.Mesh.triangles;

			// If we have scale, then we first we need to apply it to the vertex array. 
			var verticesTmp = new NativeArray<float3>(vertices.Length, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);

			// Pinning keeps the garbage collector from moving the Vector3 array while the job
			// reads it through a pointer; the array is read as float3 since both are three floats.
			var v     = (float3*)UnsafeUtility.PinGCArrayAndGetDataAddress(vertices, out var vgh);
			var tPtr  = (int3*)null;
			var tgHnd = 0UL;
			// Convex hulls need no triangles, so the index array is not pinned; the null pointer
			// and zero handle are what Execute later reads as the convex case.
			if (!convex)
			{
				tPtr = (int3*)UnsafeUtility.PinGCArrayAndGetDataAddress(tris, out tgHnd);
			}

			var meshGenParams = collider.ToMeshGenParams();
			var job = new MakeMeshColliderJob
			{
				_meshGenParams     = meshGenParams,
				_vertices         = v,
				_vertCount        = vertices.Length,
				_vertGcHandle     = vgh,
				_verticesTmp      = verticesTmp,
				_triangles        = tPtr,
				_triangleCount    = tris.Length / 3,
				_trianglesGcHandle = tgHnd,
				_filter           = filter,
				_material         = material,
				_dst              = dst,
				_dstIndex         = dstIndex,
				_colliderCache    = cachedMeshColliders,
				_cacheId          = cacheId,
			};
			return job;
		}

		public unsafe void Execute()
		{
			// Arrays made over existing memory with Allocator.None have no safety handle of their
			// own, so the temp memory handle is attached to let them be read inside the job.
			var safetyHandle = AtomicSafetyHandle.GetTempMemoryHandle();
				
			var isConvex = _triangles == null;
			var vertices = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<float3>(_vertices, _vertCount, Allocator.None);
			NativeArrayUnsafeUtility.SetAtomicSafetyHandle(ref vertices, safetyHandle);
			// Scale is compared per component with (1,1,1); for example a scale of (2,1,1) turns
			// vertex (1,1,1) into (2,1,1) in the scratch buffer, which then replaces the pinned
			// view.
			if (!_meshGenParams.Scale.Equals(new float3(1.0f)))
			{
				float3 scale = _meshGenParams.Scale;
				for (int i = 0; i < _vertCount; i++)
				{
					_verticesTmp[i] = vertices[i] * scale;
				}
				vertices = _verticesTmp;
			}

			// Without a cache id, the slot owns its collider, so any previous one is disposed
			// before being overwritten. With a cache id the old blob is left alone, since slots
			// filled by UseCachedMeshColliderJob share their blob with the cache array.
			if (_cacheId == -1 && _dst[_dstIndex].Collider.IsCreated)
			{
				_dst[_dstIndex].Collider.Dispose();
			}

			if (isConvex)
			{
				// Convex hulls are built with the library's default hull parameters, including its
				// default bevel radius.
				var parameters = ConvexHullGenerationParameters.Default;
				_dst[_dstIndex] = new BounceColliderInfo(Unity.Physics.ConvexCollider.Create(vertices, parameters, _filter, _material));
			}
			else
			{
				var triangles = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<int3>(_triangles, _triangleCount, Allocator.None);
				NativeArrayUnsafeUtility.SetAtomicSafetyHandle(ref triangles, safetyHandle);
				_dst[_dstIndex] = new BounceColliderInfo(Unity.Physics.MeshCollider.Create(vertices, triangles, _filter, _material));
			}

			if (_cacheId != -1)
			{
				// The cache stores the same blob reference as the slot, so later
				// UseCachedMeshColliderJob runs can reuse it without building it again.
				_colliderCache[_cacheId] = _dst[_dstIndex].Collider;
			}

			// Releasing the pins here ends the pointers' validity; no code after these calls may
			// read _vertices or _triangles. In the convex case the triangle handle is zero.
			UnsafeUtility.ReleaseGCObject(_vertGcHandle);
			UnsafeUtility.ReleaseGCObject(_trianglesGcHandle);
		}
	}
	
	/// <summary>
	/// Any data you write to this struct from the main thread will be accessible in your fixed update methods.
	/// </summary>
	public readonly struct MainThreadDataHandle<D> where D : unmanaged
	{
		private readonly ExtId _id;

		internal MainThreadDataHandle(ExtId id)
		{
			_id = id;
		}

		/// <summary>
		/// The private data pointer is looked up again on each call, so a handle whose id no longer
		/// resolves just returns false and writes nothing.
		/// </summary>
		public unsafe bool TrySetData(in D data)
		{
			bool isValid = TryGetPrivateDataPtr(_id, out void* ptr);
			if (isValid)
			{
				*(D*)ptr = data;
			}

			return isValid;
		}
	}

	/// <summary>
	/// The Taken flag is per copy of this struct, so only the instance actually passed around
	/// enforces the single registration.
	/// </summary>
	public struct FixedUpdateCreator
	{
		internal FixedUpdateInfo FixedUpdateInfo;
		internal bool Taken;
		private readonly ExtId _id;

		internal FixedUpdateCreator(ExtId id)
		{
			FixedUpdateInfo = default;
			_id = id;
			Taken = false;
		}

		/// <summary>
		/// The data block is sized as sizeof(D), and TrySetData and TryGetPrivateData read and
		/// write it as D, so the same D must be used on both sides.
		/// </summary>
		public unsafe void Register<T, D>(FixedUpdateDataAccessor<T, D> fixedUpdateDataAccessor, IBounceFixedUpdate.FixedUpdateDelegate mtd, out MainThreadDataHandle<D> mainThreadDataHandle) where T : IBounceFixedUpdate<T, D> where D : unmanaged
		{
			if (Taken)
			{
				throw new Exception("Cannot create update info more than once per call to GetFixedUpdateMethod");
			}
			Taken = true;
			mainThreadDataHandle = new MainThreadDataHandle<D>(_id);
			FixedUpdateInfo = new FixedUpdateInfo(mtd, sizeof(D));
		}
		
		/// <summary>
		/// Registers a callback with no private data: DataSize is 0 and no main-thread handle is
		/// given out.
		/// </summary>
		public void Register(IBounceFixedUpdate.FixedUpdateDelegate mtd)
		{
			if (Taken)
			{
				throw new Exception("Cannot create update info more than once per call to GetFixedUpdateMethod");
			}
			Taken = true;
			FixedUpdateInfo = new FixedUpdateInfo(mtd, 0);
		}
	}
	
	/// <summary>
	/// This accessor can only be aquired when fixed update is running. It is generated during the IBounceFixedUpdate.GetFixedUpdateMethod implementation. 
	/// </summary>
	public struct FixedUpdateDataAccessor<T, D> where T : IBounceFixedUpdate<T, D> where D : unmanaged
	{
		/// <summary>
		/// A null private data pointer in the state means there is no data; data is then default
		/// and false is returned.
		/// </summary>
		public readonly unsafe bool TryGetPrivateData(FixedUpdateState state, out D data)
		{
			var isValid = state.PrivateDataPtr != default;
			if (isValid)
			{
				data = *(D*)state.PrivateDataPtr;
				return true;
			}

			data = default;
			return false;
		}
	}

	internal readonly struct FixedUpdateInfo
	{
		internal readonly IBounceFixedUpdate.FixedUpdateDelegate UpdateFunction;
		/// <summary>
		/// Number of bytes of private data for the callback, 0 when none was registered.
		/// </summary>
		internal readonly int DataSize;

		public FixedUpdateInfo(IBounceFixedUpdate.FixedUpdateDelegate updateFunction, int dataSize)
		{
			UpdateFunction = updateFunction;
			DataSize = dataSize;
		}
	}

	public static class Helpers
	{
		/// <summary>
		/// Caps the default bevel radius at half the smallest extent; for size (1, 0.02, 1) the
		/// result is at most 0.01, so the bevel cannot exceed the shape's thinnest half-width.
		/// </summary>
		public static float CalcDefaultBevelRadius(float3 size)
		{
			var parameters = ConvexHullGenerationParameters.Default;
			return math.min(parameters.BevelRadius, math.cmin(size) * .5f);
		}

		/// <summary>
		/// Each scale axis is the length of a basis column, so a rotation does not change it, but
		/// the lengths are never negative and a mirrored axis comes back positive.
		/// </summary>
		public static float3 DecomposeScale(float4x4 matrix) => new float3(math.length(matrix.c0.xyz), math.length(matrix.c1.xyz), math.length(matrix.c2.xyz));
		
		/// <summary>
		/// Walks up from start to root, multiplying parent transforms on the left, so the result
		/// maps start's local space into root's space. The root's own local transform is applied
		/// only when includeRootTransform is true. Root must be start or one of its ancestors;
		/// otherwise the walk passes the top of the hierarchy and reads a null parent.
		/// </summary>
		public static float4x4 FlattenTransform(Transform root, Transform start, bool includeRootTransform)
		{
			var trs = float4x4.TRS(start.localPosition, start.localRotation, start.localScale);
			if (start == root)
			{
				return includeRootTransform ? trs : float4x4.identity;
			}

			return math.mul(FlattenTransform(root, start.parent, includeRootTransform), trs);
		}
	}
	
	/// <summary>
	/// This is the result of a successful overlap query.
	/// </summary>
	public readonly struct BoxOverlapInfo
	{
		/// <summary>
		/// False on a default instance, which marks a query that found nothing.
		/// </summary>
		public readonly bool IsCreated;

		public readonly ExtId Entity;

		public BoxOverlapInfo(ExtId entity)
		{
			IsCreated = true;
			Entity     = entity;
		}

		/// <summary>
		/// All three accessors resolve Entity through the static lookups each time they are called;
		/// nothing is cached in the struct.
		/// </summary>
		public unsafe TargetKind UnsafeGetTarget(out void* dataPtr, out BouncePhysicsBody tsPhysBody) => BouncePhysics.UnsafeGetTarget(Entity, out dataPtr, out tsPhysBody);
		
		public TargetKind GetTarget() => BouncePhysics.GetTarget(Entity);

		public BouncePhysicsBody GetPhysicsBody() => BouncePhysics.GetPhysicsBody(Entity);
	}

	public class DebugView : MonoBehaviour
	{
		private static Transform _debugRoot;
		[SerializeField]
		private SerializableCollisionQueryFilter _layerFilter;
		[SerializeField]
		private bool _drawStaticBoxColliders = false;
		[SerializeField]
		private bool _drawStaticMeshColliders = false;
		[SerializeField]
		private bool _drawStaticCapsuleColliders = false;
		[SerializeField]
		private bool _drawStaticCylinderColliders = false;
		[SerializeField]
		private bool _drawStaticSphereColliders = false;
		[SerializeField]
		private bool _drawDynamicBoxColliders = false;
		[SerializeField]
		private bool _drawDynamicMeshColliders = false;
		[SerializeField]
		private bool _drawDynamicCapsuleColliders = false;
		[SerializeField]
		private bool _drawDynamicCylinderColliders = false;
		[SerializeField]
		private bool _drawDynamicSphereColliders = false;

		/// <summary>
		/// A non-default value makes Update draw every collider kind for both static and dynamic
		/// bodies, whatever the per-kind toggles say.
		/// </summary>
		public static ExtId EntityFilter;

		/// <summary>
		/// The root is static, so at most one debug GameObject is created; later calls return the
		/// existing component.
		/// </summary>
		public static DebugView Spawn()
		{
			if (_debugRoot == null)
			{
				var go = new GameObject("BouncePhysics Debug View");
				_debugRoot = go.transform;
				_debugRoot.gameObject.AddComponent<DebugView>();
			}

			return _debugRoot.gameObject.GetComponent<DebugView>();
		}

		private void Update()
		{
			// Pending body construction must finish before PhysicsWorld is read, or the drawing
			// jobs could see bodies still being written.
			_bodyConstructionJobHandle.Complete();
			ref var physicsWorld = ref PhysicsWorld;
			if(physicsWorld.Bodies.Length == 0) { return; }

			var drawGraphicsJobHandle = default(JobHandle);
			bool entityFilterActive = EntityFilter != default; 
			
			if (_drawStaticBoxColliders || _drawStaticMeshColliders || _drawStaticCapsuleColliders || _drawStaticSphereColliders || _drawStaticCylinderColliders || entityFilterActive)
			{
				// Static and dynamic bodies are drawn by separate jobs with no dependency between
				// them, in blue and cyan, then combined and completed within the same Update.
				drawGraphicsJobHandle = DrawCollidersJob.Create(physicsWorld.StaticBodies, _drawStaticBoxColliders, _drawStaticMeshColliders, _drawStaticCapsuleColliders, _drawStaticSphereColliders, _drawStaticCylinderColliders, EntityFilter, _layerFilter, Color.blue).Schedule();
			}
			if (_drawDynamicBoxColliders || _drawDynamicMeshColliders || _drawDynamicCapsuleColliders || _drawDynamicSphereColliders || _drawDynamicCylinderColliders || entityFilterActive)
			{
				var drawDynamicGraphicsJobHandle =
						DrawCollidersJob.Create(physicsWorld.DynamicBodies, _drawDynamicBoxColliders, _drawDynamicMeshColliders, _drawDynamicCapsuleColliders, _drawDynamicSphereColliders, _drawDynamicCylinderColliders, EntityFilter, _layerFilter, Color.cyan).Schedule();
				drawGraphicsJobHandle = JobHandle.CombineDependencies(drawGraphicsJobHandle, drawDynamicGraphicsJobHandle);
			}
			
			drawGraphicsJobHandle.Complete();
		}
	}

	[BurstCompile]
	private struct DrawCollidersJob : IJob
	{
		[ReadOnly] private NativeSlice<RigidBody> _bodies;
		[ReadOnly] private bool                   _drawBoxColliders, _drawMeshColliders, _drawCapsuleColliders, _drawCylinderColliders, _drawSphereColliders;
		[ReadOnly] private CollisionFilter        _filter;
		[ReadOnly] private ExtId        _entityFilter;
		[ReadOnly] private Color                  _color;

		public static DrawCollidersJob Create(NativeSlice<RigidBody> bodies, bool drawBox, bool drawMesh, bool drawCapsule, bool drawSphere, bool drawCylinder, ExtId entityFilter, CollisionFilter filter, Color color) {
			return new DrawCollidersJob
			{
				_bodies                         = bodies,
				_drawBoxColliders              = drawBox,
				_drawMeshColliders             = drawMesh,
				_drawCapsuleColliders          = drawCapsule,
				_drawCylinderColliders         = drawCylinder,
				_drawSphereColliders           = drawSphere,
				_filter                         = filter,
				_entityFilter                   = entityFilter,
				_color                          = color,
			};
		}

		public void Execute()
		{
			// An active entity filter turns on every shape kind here too, so a filtered entity is
			// drawn whatever its collider type.
			var entityFilterActive = _entityFilter != default;

			var gh = DebugDrawHelpers.Handle.Create(Matrix4x4.identity, Color.black, Color.white);
			DebugDrawHelpers.DrawColliders(ref gh, _bodies, _drawBoxColliders || entityFilterActive, _drawMeshColliders || entityFilterActive, _drawCapsuleColliders || entityFilterActive, _drawSphereColliders || entityFilterActive, _drawCylinderColliders || entityFilterActive, _entityFilter, _filter, _color);
		}
	}

	public struct HitInfo
	{
		public readonly bool IsCreated;
		public          float3 point;
		public          float  distance;
		public          float3 normal;
		public readonly ExtId Entity;
		public readonly int    RigidBodyIndex;
		public readonly ColliderKey ColliderKey;
		/// <summary>
		/// Returns a component only when the hit resolves to a GlobalObject target; any other kind
		/// gives null.
		/// </summary>
		public unsafe UnityEngine.Component POI
		{
			get
			{
				var hitTarget = UnsafeGetTarget(out _, out var hitPhysBody);
				return hitTarget == TargetKind.GlobalObject ? hitPhysBody.POI : null;
			}
		}

		/// <summary>
		/// distance is stored as given; the collectors pass it in world units, not as a fraction of
		/// the ray.
		/// </summary>
		public HitInfo( float3 hitPoint, float distance, float3 hitNormal, ExtId extId,int bodyIndex, ColliderKey childIndex)
		{
			IsCreated = true;
			point      = hitPoint;
			this.distance   = distance;
			normal     = hitNormal;
			Entity     = extId;
			RigidBodyIndex = bodyIndex;
			ColliderKey = childIndex;
		}

		public unsafe TargetKind UnsafeGetTarget(out void* dataPtr, out BouncePhysicsBody tsPhysBody) => BouncePhysics.UnsafeGetTarget(Entity, out dataPtr, out tsPhysBody);

		public TargetKind GetTarget() => BouncePhysics.GetTarget(Entity);

		public BouncePhysicsBody GetPhysicsBody() => BouncePhysics.GetPhysicsBody(Entity);
	}
	
	/// <summary>
	/// With EarlyOutOnFirstHit false and MaxFraction 1, the query keeps reporting hits along the
	/// whole ray. Each hit's distance is the ray length times its fraction: a 10-unit ray hit at
	/// fraction 0.25 records 2.5.
	/// </summary>
	private struct CollectAllRayHits : ICollector<RaycastHit>
	{
		public NativeList<HitInfo> AllHits;

		public float Distance;

		public bool EarlyOutOnFirstHit => false;
		public float MaxFraction => 1.0f;
		public int  NumHits => AllHits.Length;

		public bool AddHit(RaycastHit hit)
		{
			AllHits.Add(new HitInfo(hit.Position, Distance * hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey));
			return true;
		}
	}
	
	private struct CollectAllActiveRayHits : ICollector<RaycastHit>
	{
		public NativeList<HitInfo> AllHits;

		public float Distance;
		
		public bool EarlyOutOnFirstHit => false;
		public float MaxFraction => 1.0f;
		public int  NumHits => AllHits.Length;

		public bool AddHit(RaycastHit hit)
		{
			// Hits whose ExtId is default are rejected, so only bodies with an external id are
			// collected.
			if (hit.ExtId == default)
			{
				return false;
			}
			
			AllHits.Add(new HitInfo(hit.Position, Distance * hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey));
			return true;
		}
	}

	private struct CollectLimitedActiveRayHits : ICollector<RaycastHit>
	{
		public NativeArray<HitInfo> AllHits;
		public int               NumHits { readonly get; private set; }
		public float          Distance;

		public bool EarlyOutOnFirstHit => false;

		public float MaxFraction => 1.0f;
		
		public bool AddHit(RaycastHit hit)
		{
			// AllHits is a fixed array: once NumHits reaches its length, later hits are rejected,
			// and entries past NumHits are not written.
			if (hit.ExtId == default || NumHits == AllHits.Length)
			{
				return false;
			}
			
			AllHits[NumHits] = new HitInfo(hit.Position, Distance * hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey);
			NumHits++;
			return true;
		}
	}
	
	private unsafe struct CollectPointerFilteredRayHits : ICollector<RaycastHit>
	{
		public void*                    FilterPtr; 
		public NativeArray<HitInfo> AllHits;
		public       int               NumHits { readonly get; private set; }
		public       float          Distance;

		public bool EarlyOutOnFirstHit => false;

		public float MaxFraction => 1.0f;
		
		public bool AddHit(RaycastHit hit)
		{
			// Only hits whose ExtId unpacks to the Pointer kind with a pointer equal to FilterPtr
			// are kept, up to the array's capacity.
			if (Unpack(hit.ExtId, out var p, out _, out _, out _) != EntityPacking.Kind.Pointer || p != FilterPtr || NumHits == AllHits.Length)
			{
				return false;
			}
			
			AllHits[NumHits] = new HitInfo(hit.Position, Distance * hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey);
			NumHits++;
			return true;
		}
	}
	
	private struct CollectAllRayHitsAndRigidBodies : ICollector<RaycastHit>
	{
		/// <summary>
		/// RigidBodyIndex from each hit is used to index this slice, so it must be the body slice
		/// of the world the ray was cast against.
		/// </summary>
		public NativeSlice<RigidBody> Bodies;

		public NativeList<HitInfo>    AllHits;
		public NativeList<RigidBody>  HitBodies; //index corresponds to HitInfo

		public float Distance;

		public bool EarlyOutOnFirstHit => false;
		public float MaxFraction => 1.0f;
		public int  NumHits => AllHits.Length;

		public bool AddHit(RaycastHit hit)
		{
			AllHits.Add(new HitInfo(hit.Position, Distance * hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey));
			// Added in step with AllHits, so the two lists stay index-aligned.
			HitBodies.Add(Bodies[hit.RigidBodyIndex]);
			return true;
		}
	}
	
	private struct CollectLimitedActiveRayHitsAndRigidBodies : ICollector<RaycastHit>
	{
		public NativeSlice<RigidBody>   Bodies;
		
		public NativeArray<HitInfo>  AllHits;
		public NativeArray<RigidBody> HitBodies;
		public int                 NumHits { readonly get; private set; }
		public float            Distance;

		public bool EarlyOutOnFirstHit => false;
		public float MaxFraction => 1.0f;
		
		public bool AddHit(RaycastHit hit)
		{
			if (hit.ExtId == default || NumHits == AllHits.Length)
			{
				return false;
			}
			
			AllHits[NumHits] = new HitInfo(hit.Position, Distance * hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey);
			// Both arrays are filled at the same NumHits index, so HitBodies must be at least as
			// long as AllHits.
			HitBodies[NumHits] = Bodies[hit.RigidBodyIndex]; 
			NumHits++;
			return true;
		}
	}
	
	private struct CollectAllActiveRayHitsAndRigidBodies : ICollector<RaycastHit>
	{
		public NativeSlice<RigidBody> Bodies;
		
		public NativeList<HitInfo>    AllHits;
		public NativeList<RigidBody>  HitBodies; //index corresponds to HitInfo

		public float Distance;

		public bool EarlyOutOnFirstHit => false;
		public float MaxFraction => 1.0f;
		public int  NumHits => AllHits.Length;

		public bool AddHit(RaycastHit hit)
		{
			// Like CollectAllRayHitsAndRigidBodies, but hits with a default ExtId are skipped, and
			// no body is added for them either.
			if (hit.ExtId == default)
			{
				return false;
			}
			
			AllHits.Add(new HitInfo(hit.Position, Distance * hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey));
			HitBodies.Add(Bodies[hit.RigidBodyIndex]);
			return true;
		}
	}

	private partial struct CollectAllColliderHits : ICollector<ColliderCastHit>
	{
		/// <summary>
		/// A growable list, so there is no cap on the number of hits, and NumHits is simply its
		/// length.
		/// </summary>
		public NativeList<HitInfo> AllHits;

		public float Distance;
		
		public bool EarlyOutOnFirstHit => false;
		public float MaxFraction => 1.0f;
		public int  NumHits => AllHits.Length;
	}
}
