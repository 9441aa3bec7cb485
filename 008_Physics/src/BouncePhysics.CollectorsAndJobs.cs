/*
 * Unity Physics query collectors and the jobs that move body data into and out of the physics
 * world live together here. The collectors turn ColliderCastHit or DistanceHit results into
 * HitInfo records, skipping bodies whose ExtId is default, and some also cap the hit count, skip
 * hits near an origin or keep only the closest. The jobs copy static bodies and Transform-driven
 * dynamic bodies into the RigidBody, MotionVelocity and MotionData slices, then read the
 * integrated motion back into Transforms and bodies. CollectCollisionEvents and
 * ProcessOngoingCollisions share one pair-to-frame map and one event queue, and they turn per-step
 * contacts into Start and End events. FixedUpdateJob and ReadBackDynamicsJob share the
 * DynamicBodyState list, which is used to save and restore values that a move-position override
 * replaces.
 */
using Bounce;
using Bounce.Unmanaged;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Jobs;
using UnityEngine.LowLevel;
using Collider = Unity.Physics.Collider;

public partial class BouncePhysics : Bounce.Singletons.SimpleSingletonBehaviour<BouncePhysics>
{
    private partial struct CollectAllColliderHits : ICollector<ColliderCastHit>
    {
        /// <summary>
        /// Every hit is kept, and the method returns true for each one. The cast fraction becomes a
        /// world distance by scaling it with the cast length: with Distance 10 and Fraction 0.25
        /// the stored distance is 2.5.
        /// </summary>
        public bool AddHit(ColliderCastHit hit)
        {
            AllHits.Add(new HitInfo(hit.Position, Distance * hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey));
            return true;
        }
    }
    
    /// <summary>
    /// Accepts only hits on bodies whose ExtId is not default. Every other hit is rejected and
    /// never reaches AllHits.
    /// </summary>
    private struct CollectAllActiveColliderHits : ICollector<ColliderCastHit>
    {
        /// <summary>
        /// AddHit only appends to this list, so any entries already in it stay there and are
        /// counted by NumHits. Clear the list before reusing it for another query.
        /// </summary>
        public NativeList<HitInfo> AllHits;
        /// <summary>
        /// Cast length, which converts each hit's fraction in [0,1] into a world distance.
        /// </summary>
        public float Distance;

        // Required by the interface but not relevant
        public bool EarlyOutOnFirstHit => false;
        /// <summary>
        /// MaxFraction is fixed at 1, so the query never narrows its range and reports every hit
        /// along the whole cast, in the order the query visits them.
        /// </summary>
        public float MaxFraction => 1.0f;
        public int NumHits => AllHits.Length;

        public bool AddHit(ColliderCastHit hit) 
        {
            // A default ExtId marks a body that should not be reported by this collector.
            if (hit.ExtId != default(ExtId))
            {
                AllHits.Add(new HitInfo(hit.Position, Distance * hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey));
                return true;
            }
            return false;
        }
    }
    
    /// <summary>
    /// A fixed-capacity variant that writes into a caller-sized NativeArray. Once it is full,
    /// further qualifying hits are dropped, and which ones are kept depends on the order the query
    /// visits them, not on distance.
    /// </summary>
    private struct CollectLimitedActiveColliderHits : ICollector<ColliderCastHit>
    {
        public NativeArray<HitInfo> AllHits;
        public float Distance;

        // Required by the interface but not relevant
        public bool EarlyOutOnFirstHit => false;
        public float MaxFraction => 1.0f;
        /// <summary>
        /// Starts at 0 for a new struct and counts the written slots. Only AllHits[0..NumHits) is
        /// valid after the query.
        /// </summary>
        public int NumHits { readonly get; private set; }


        public bool AddHit(ColliderCastHit hit)
        {
            // With an array of length 4, the fifth qualifying hit fails the capacity check and the
            // method returns false, so the array is never overrun.
            if (hit.ExtId != default(ExtId) && NumHits < AllHits.Length)
            {
                AllHits[NumHits] = new HitInfo(hit.Position, Distance * hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey);
                ++NumHits;
                return true;
            }
            return false;
        }
    }
    
    /// <summary>
    /// Same filtering and capacity rule as CollectLimitedActiveColliderHits, but it fills a managed
    /// HitInfo array instead of a native container.
    /// </summary>
    private struct CollectLimitedActiveManagedColliderHits : ICollector<ColliderCastHit>
    {
        public HitInfo[]    AllHits;
        public float        Distance;

        // Required by the interface but not relevant
        public bool EarlyOutOnFirstHit => false;
        public float MaxFraction => 1.0f;
        public int NumHits { readonly get; private set; }


        public bool AddHit(ColliderCastHit hit)
        {
            // A full array or a default ExtId rejects the hit before anything is written. The
            // capacity test comes first, so a full array never reads past its end.
            if (NumHits == AllHits.Length || 
                hit.ExtId == default(ExtId))
            {
                return false;
            }
            
            AllHits[NumHits] = new HitInfo(hit.Position, Distance * hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey);
            ++NumHits;
            return true;
        }
    }
    
    /// <summary>
    /// Distance-query collector that records each hit together with a copy of the RigidBody it
    /// belongs to. AllHits and HitBodies grow in step, so index k in one matches index k in the
    /// other.
    /// </summary>
    private unsafe struct CollectOverlapAndBodies : ICollector<DistanceHit>
    {
        public NativeSlice<RigidBody>   Bodies;
        public NativeList<HitInfo>      AllHits;
        public NativeList<RigidBody>    HitBodies;
        public float Distance;

        // Required by the interface
        public float MaxFraction => Distance;
        public bool EarlyOutOnFirstHit => false;
        public int NumHits => AllHits.Length;
        public bool AddHit(DistanceHit hit)
        {
            AllHits.Add(new HitInfo(hit.Position, hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey));
            // Bodies must be the body array of the queried world, so that RigidBodyIndex points at
            // the right body.
            HitBodies.Add(Bodies[hit.RigidBodyIndex]);
            return true;
        }
    }
    
    /// <summary>
    /// Same as CollectOverlapAndBodies, but hits on default-ExtId bodies are skipped and do not get
    /// an entry in HitBodies.
    /// </summary>
    private unsafe struct CollectActiveOverlapAndBodies : ICollector<DistanceHit>
    {
        public NativeSlice<RigidBody>   Bodies;
        public NativeList<HitInfo>      AllHits;
        public NativeList<RigidBody>    HitBodies;
        public float Distance;

        // Required by the interface
        public float MaxFraction => Distance;
        public bool EarlyOutOnFirstHit => false;
        public int NumHits => AllHits.Length;
        public bool AddHit(DistanceHit hit)
        {
            // Checks that the query honoured the radius reported by MaxFraction.
            Assert.IsTrue(hit.Fraction <= MaxFraction);
            if (hit.ExtId != default(ExtId))
            {
                AllHits.Add(new HitInfo(hit.Position, hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey));
                HitBodies.Add(Bodies[hit.RigidBodyIndex]);
                return true;
            }
            return false;
        }
    }
    
    /// <summary>
    /// Fixed-capacity overlap collector. Capacity is checked only against AllHits, so HitBodies
    /// must be at least as long as AllHits.
    /// </summary>
    private unsafe struct CollectLimitedActiveOverlapAndBodies : ICollector<DistanceHit>
    {
        public NativeSlice<RigidBody>   Bodies;
        public NativeArray<HitInfo>     AllHits;
        public NativeArray<RigidBody>   HitBodies;
        public float Distance;

        // Required by the interface
        public float MaxFraction => Distance;
        public bool EarlyOutOnFirstHit => false;
        public int NumHits { readonly get; private set; }

        public bool AddHit(DistanceHit hit)
        {
            Assert.IsTrue(hit.Fraction <= MaxFraction);
            if (hit.ExtId != default(ExtId) && NumHits < AllHits.Length)
            {
                AllHits[NumHits] = new HitInfo(hit.Position, hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey);
                // The body is written at the same slot as its hit, which keeps the two arrays
                // parallel.
                HitBodies[NumHits] = Bodies[hit.RigidBodyIndex];
                ++NumHits;
                return true;
            }
            return false;
        }
    }
    
    /// <summary>
    /// Keeps only the nearest accepted hit. Each accepted hit lowers MaxFraction to its own
    /// fraction, so the query reports only closer hits after that. For example, accepted hits at
    /// 0.6 and then 0.3 leave MaxFraction at 0.3 and ClosestHit at the 0.3 hit, and NumHits stays
    /// 1.
    /// </summary>
    private struct ClosestActiveHitCollector<T> : ICollector<T> 
        where T : struct, IQueryResult
    {
        public bool EarlyOutOnFirstHit => false;
        public float MaxFraction { readonly get; private set; }
        public int NumHits { readonly get; private set; }

        public T ClosestHit => _closestHit;
        private T _closestHit;
        
        
        /// <summary>
        /// maxFraction is a cast fraction in [0,1] for casts and a distance for distance queries. A
        /// struct built without this constructor starts with MaxFraction 0.
        /// </summary>
        public ClosestActiveHitCollector(float maxFraction)
        {
            MaxFraction = maxFraction;
            // ClosestHit stays default until a hit is accepted, so check NumHits before reading
            // it.
            _closestHit = default;
            NumHits = 0;
        }
        
        
        public bool AddHit(T hit)
        {
            Assert.IsTrue(hit.Fraction <= MaxFraction);
            if (hit.ExtId != default(ExtId))
            {
                // Narrowing the range here is what makes the last accepted hit the closest one.
                MaxFraction = hit.Fraction;
                _closestHit = hit;
                NumHits = 1;
                return true;
            }
            return false;
        }
    }
    
    /// <summary>
    /// Closest-hit cast collector that also ignores hits lying within a radius of a given origin
    /// point. With radius 0.5, radiusSq is 0.25, so a hit 0.4 away (0.16 squared) is ignored, and
    /// so is one exactly 0.5 away.
    /// </summary>
    private struct ClosestActiveIgnoreOriginHitCollector : ICollector<ColliderCastHit>
    {
        public bool EarlyOutOnFirstHit => false;
        public float MaxFraction { readonly get; private set; }
        public int NumHits { readonly get; private set; }

        public ColliderCastHit ClosestHit => _closestHit;

        private readonly float3 _origin;
        private readonly float _radiusSq;
        private ColliderCastHit _closestHit;
        
        public ClosestActiveIgnoreOriginHitCollector(float maxFraction, float3 origin, float radius)
        {
            MaxFraction = maxFraction;
            _closestHit = default;
            NumHits = 0;
            _origin = origin;
            // Squared once here so that each hit is compared with distancesq and needs no square
            // root.
            _radiusSq = radius * radius;
        }
        
        public bool AddHit(ColliderCastHit hit)
        {
            Assert.IsTrue(hit.Fraction <= MaxFraction);
            // A rejected hit leaves MaxFraction unchanged, so hits farther along the cast can
            // still be accepted.
            if (hit.ExtId == default(ExtId) || math.distancesq(hit.Position, _origin) <= _radiusSq)
            {
                return false;
            }

            MaxFraction = hit.Fraction;
            _closestHit = hit;
            NumHits = 1;
            return true;
        }
    }
    
    /// <summary>
    /// Fixed-capacity cast collector that skips default-ExtId hits and hits within the radius of
    /// the origin. Distance is readonly, so it is set only through the constructor.
    /// </summary>
    private struct CollectLimitedActiveColliderHitsIgnoringOrigin : ICollector<ColliderCastHit>
    {
        public NativeArray<HitInfo> AllHits;
        public readonly float Distance;
        public bool EarlyOutOnFirstHit => false;
        public float MaxFraction => 1.0f;
        public int NumHits { readonly get; private set; }
        
        private float3 _origin;
        private float _radiusSq;
        
        public CollectLimitedActiveColliderHitsIgnoringOrigin(
            NativeArray<HitInfo> allHits, 
            float distance, 
            float3 origin,
            float radius)
        {
            NumHits = 0;
            AllHits = allHits;
            Distance = distance;
            _origin = origin;
            _radiusSq = radius * radius;
        }
        
        public bool AddHit(ColliderCastHit hit)
        {
            // The comparison is strict, so a hit exactly at the radius is excluded, matching the
            // closest-hit variant.
            if (hit.ExtId != default(ExtId) && NumHits < AllHits.Length && math.distancesq(hit.Position, _origin) > _radiusSq)
            {
                AllHits[NumHits] = new HitInfo(hit.Position, Distance * hit.Fraction, hit.SurfaceNormal, hit.ExtId, hit.RigidBodyIndex, hit.ColliderKey);
                ++NumHits;
                return true;
            }

            return false;
        }
    }
    
    /// <summary>
    /// Copies the collider from the first BounceColliderInfo into one slot of the dynamics collider
    /// list. The list must already be longer than _dynamicBodyIndex, and because safety checks are
    /// off for it, concurrent jobs on the same list must target different indices.
    /// </summary>
    [BurstCompile]
    private struct CacheRootCollider : IJob
    {
        [ReadOnly] private NativeArray<BounceColliderInfo>                              _bodyRootCollider;
        
        [NativeDisableContainerSafetyRestriction] 
        private NativeList<PhysicsBlobReference<Collider>>                              _dynamicsRootColliders;
        private int                                                                     _dynamicBodyIndex;
        
        public static CacheRootCollider Create(NativeArray<BounceColliderInfo> bodyRootCollider, NativeList<PhysicsBlobReference<Collider>> dynamicsRootColliders, int dynamicBodyIndex)
        {
            return new CacheRootCollider
            {
                _bodyRootCollider       = bodyRootCollider,
                _dynamicsRootColliders  = dynamicsRootColliders,
                _dynamicBodyIndex       = dynamicBodyIndex,
            };
        }

        public void Execute()
        {
            // Only element 0 of the source array is read, and any other elements are ignored.
            _dynamicsRootColliders[_dynamicBodyIndex] = _bodyRootCollider[0].Collider;
        }
    }
    
    /// <summary>
    /// Turns each step's contacts into Start events and keeps a map from collision pair to the last
    /// frame id it was seen. ProcessOngoingCollisions, run with the same frame id after this job,
    /// emits End for pairs that were not refreshed. For example, a pair touching in frames 5 and 6
    /// but not 7 gives Start in frame 5 and End when frame 7 is processed.
    /// </summary>
    [BurstCompile]
    private struct CollectCollisionEvents : ICollisionEventsJob
    {
        private NativeParallelHashMap<BounceCollisionPair, int>     _ongoingCollisions;
        private NativeQueue<BounceCollisionEvent>                   _collisionEventQueue;
        private int                                                 _frameId;
        
        
        public static CollectCollisionEvents Create(NativeParallelHashMap<BounceCollisionPair, int> ongoingCollisions, NativeQueue<BounceCollisionEvent> collisionEventQueue, int frameId)
        {
            return new CollectCollisionEvents
            {
                _ongoingCollisions      = ongoingCollisions,
                _collisionEventQueue   = collisionEventQueue,
                _frameId                = frameId
            };
        }
        
        public void Execute(CollisionEvent collisionEvent)
        {
            BounceCollisionPair key = new BounceCollisionPair(collisionEvent.ExtIdA, collisionEvent.ExtIdB);
            // TryAdd succeeds only for a pair that is not yet in the map, so each contact produces
            // only one Start until its End removes it.
            if (_ongoingCollisions.TryAdd(key, _frameId))
            {
                _collisionEventQueue.Enqueue(new BounceCollisionEvent(key, BounceCollisionEvent.EventKind.Start));
            }
            else
            {
                // An existing pair only gets its frame id refreshed, which keeps it out of the End
                // pass for this frame.
                _ongoingCollisions[key] = _frameId;
            }
        }
    }
    
    [BurstCompile]
    private struct ProcessOngoingCollisions : IJob
    {
        private NativeParallelHashMap<BounceCollisionPair, int>     _ongoingCollisions;
        private NativeQueue<BounceCollisionEvent>                   _collisionEventQueue;
        private int                                                 _frameId;
        
        public static ProcessOngoingCollisions Create(NativeParallelHashMap<BounceCollisionPair, int> ongoingCollisions, NativeQueue<BounceCollisionEvent> collisionEventQueue, int frameId)
        {
            return new ProcessOngoingCollisions
            {
                _ongoingCollisions      = ongoingCollisions,
                _collisionEventQueue    = collisionEventQueue,
                _frameId                = frameId
            };
        }
        
        
        /// <summary>
        /// The key and value arrays are a snapshot taken with the Temp allocator, so removing
        /// entries from the map inside the loop does not disturb the iteration. keys[i] and
        /// values[i] belong to the same entry.
        /// </summary>
        public void Execute()
        {
            (NativeArray<BounceCollisionPair> keys, NativeArray<int> values) = _ongoingCollisions.GetKeyValueArrays(Allocator.Temp);
            int numCollisions = values.Length;
            for (int i = 0; i < numCollisions; ++i)
            {
                // A pair whose stored frame is not the current one was not reported this step, so
                // it is ended and removed. Removing it also lets a later contact start again.
                if (values[i] != _frameId)
                {
                    BounceCollisionPair key = keys[i];
                    _collisionEventQueue.Enqueue(new BounceCollisionEvent(key, BounceCollisionEvent.EventKind.End));
                    _ongoingCollisions.Remove(key);
                }
            }
        }
    }
    
    [BurstCompile]
    private partial struct FixedUpdateJob : IJobParallelFor
    {
        private int                                                     _step;
        /// <summary>
        /// Reciprocal of the step time, which turns a position difference into the velocity that
        /// covers it in one step.
        /// </summary>
        private float                                                   _invDeltaTime;
        
        [NativeDisableContainerSafetyRestriction]  
        private NativeSlice<RigidBody>                                  _bodies;
        [NativeDisableContainerSafetyRestriction] 
        private NativeSlice<MotionVelocity>                             _motionVelocities;
        [NativeDisableContainerSafetyRestriction] 
        private NativeSlice<MotionData>                                 _motionDatas;
        private int                                                     _start;
        [NativeDisableContainerSafetyRestriction] 
        private NativeList<DynamicBodyState>                            _dynamicState;

        
        public static FixedUpdateJob Create(int step, float invDeltaTime, NativeList<DynamicBodyState> fixedUpdateState,
            NativeSlice<RigidBody> bodies, NativeSlice<MotionVelocity> motionVelocities, NativeSlice<MotionData> motionDatas, int start)
        {
            return new FixedUpdateJob()
            {
                _step               = step,
                _invDeltaTime       = invDeltaTime,
                _dynamicState       = fixedUpdateState,
                _bodies             = bodies,
                _motionVelocities   = motionVelocities,
                _motionDatas        = motionDatas,
                _start              = start,
            };
        }

        /// <summary>
        /// Saves the damping and velocities that ApplyMovePosition overwrites, so
        /// RestoreFromMovePosition can put them back after the step.
        /// </summary>
        private static void CacheForMovePosition(ref DynamicBodyState dynState, ref MotionVelocity mv, ref MotionData md)
        {
            dynState.CachedLinearDamping    = md.LinearDamping;
            dynState.CachedAngularDamping   = md.AngularDamping;
                
            dynState.CachedAngularVelocity  = mv.AngularVelocity;
            dynState.CachedLinearVelocity   = mv.LinearVelocity;
        }

        /// <summary>
        /// Public because ReadBackDynamicsJob calls it once the step is done.
        /// </summary>
        public static void RestoreFromMovePosition(ref DynamicBodyState dynState, ref MotionVelocity mv, ref MotionData md)
        {
            md.LinearDamping    = dynState.CachedLinearDamping;
            md.AngularDamping   = dynState.CachedAngularDamping;
            
            mv.AngularVelocity  = dynState.CachedAngularVelocity;
            mv.LinearVelocity   = dynState.CachedLinearVelocity;
        }

        /// <summary>
        /// Sets a linear velocity that reaches MovePositionTarget in one step. A target 2 m ahead
        /// with a 0.02 s step (invDeltaTime 50) gives 100 m/s. Damping is zeroed so the solver does
        /// not slow that velocity, and angular velocity is zeroed so the body does not rotate.
        /// </summary>
        private static void ApplyMovePosition(ref DynamicBodyState dynState, ref RigidBody body, ref MotionVelocity mv, ref MotionData md, float invDeltaTime)
        {
            float3 deltaPos                 = (dynState.MovePositionTarget - body.WorldFromBody.pos) * invDeltaTime;
            md.LinearDamping                = 0.0f;
            md.AngularDamping               = 0.0f;
            mv.AngularVelocity              = 0.0f;
            mv.LinearVelocity               = deltaPos;
        }
    }

    /// <summary>
    /// Copies the managed static body list into the RigidBody slice, starting at _dstStart.
    /// _staticsRootColliders must follow the same order as the list. The handle allocated in Create
    /// is freed only by Execute, so each created job has to run once.
    /// </summary>
    private struct WriteStaticBodiesJob : IJob
    {
        private GCHandle _srcGcHandle;
        
        [NativeDisableContainerSafetyRestriction] 
        private NativeSlice<RigidBody>                              _dst;
        private int                                                 _dstStart;
        
        [ReadOnly] 
        private NativeArray<PhysicsBlobReference<Collider>>         _staticsRootColliders;
        
        
        public static WriteStaticBodiesJob Create(List<BouncePhysicsBody> src, NativeSlice<RigidBody> dst, int dstStart, NativeArray<PhysicsBlobReference<Collider>> staticsRootColliders)
        {
            return new WriteStaticBodiesJob()
            {
                _srcGcHandle            = GCHandle.Alloc(src),
                _dst                    = dst,
                _dstStart               = dstStart,
                _staticsRootColliders   = staticsRootColliders
            };
        }
        
        public void Execute()
        {
            var src = (List<BouncePhysicsBody>)_srcGcHandle.Target;
            int srcCount    = src.Count;
            // This sub-slice makes index i land at _dstStart + i in the full body slice.
            NativeSlice<RigidBody> dstSlice = new NativeSlice<RigidBody>(_dst, _dstStart, srcCount);
            for (int i = 0; i < srcCount; ++i)
            {
                BouncePhysicsBody body = src[i];
                dstSlice[i] = new RigidBody
                {
                    Collider            = _staticsRootColliders[i],
                    WorldFromBody       = body._staticRigidTransform,
                    ExtId               = body.Id,
                    CustomTags          = 0
                };
            }
            // Releases the handle taken in Create, so the list can be collected once nothing else
            // references it.
            _srcGcHandle.Free();
        }
    }

    /// <summary>
    /// Runs once per Transform and writes dynamic body i into slot _dstStart + i of the body,
    /// velocity and motion-data slices. Index i must match the source list, the collider array and
    /// the Transform access array. The GCHandle is passed in and is not freed here.
    /// </summary>
    private struct WriteDynamicBodiesJob : IJobParallelForTransform
    {
        private GCHandle                                            _srcGcHandle;
        
        [ReadOnly]                                 
        private NativeArray<PhysicsBlobReference<Collider>>         _dynamicsRootColliders;
        
        [NativeDisableContainerSafetyRestriction]  
        private NativeSlice<RigidBody>                              _dstBodies;
        [NativeDisableContainerSafetyRestriction] 
        private NativeSlice<MotionVelocity>                         _dstMotionVelocities;
        [NativeDisableContainerSafetyRestriction] 
        private NativeSlice<MotionData>                             _dstMotionDatas;
        private int                                                 _dstStart;
        private int                                                 _frameId;
        
        
        public static WriteDynamicBodiesJob Create(GCHandle srcGcHandle, NativeArray<PhysicsBlobReference<Collider>> dynamicsRootColliders,
            NativeSlice<RigidBody> dstBodies, NativeSlice<MotionVelocity> dstMotionVelocities, NativeSlice<MotionData> dstMotionDatas, int dstStart, int frameId)
        {
            return new WriteDynamicBodiesJob
            {
                _srcGcHandle                = srcGcHandle,
                _dynamicsRootColliders      = dynamicsRootColliders,
                _dstBodies                  = dstBodies,
                _dstMotionVelocities        = dstMotionVelocities,
                _dstMotionDatas             = dstMotionDatas,
                _dstStart                   = dstStart,
                _frameId                    = frameId,
            };
        }
        
        #region IJobParallelForTransform Implementation

        public void Execute(int i, TransformAccess transform)
        {
            var src = (List<BouncePhysicsBody>)_srcGcHandle.Target;
            int dstIndex = _dstStart + i;
            BouncePhysicsBody body = src[i];
            // Gives the body its slot in the physics world for this frame, together with the frame
            // id.
            body.RecordRigidBodyId(dstIndex, _frameId);

            // The pose comes from the scene Transform, while velocities, mass and damping come
            // from the body object.
            RigidTransform transf = new RigidTransform(transform.rotation, transform.position);
            _dstBodies[dstIndex] = new RigidBody
            {
                Collider            = _dynamicsRootColliders[i],
                WorldFromBody       = transf,
                ExtId               = body.Id,
                CustomTags          = 0
            };
            
            _dstMotionVelocities[dstIndex] = new MotionVelocity
            {
                LinearVelocity      = body.LinearVelocity,
                AngularVelocity     = body.AngularVelocity,
                InverseInertia      = body.InverseInertia,
                InverseMass         = body.InverseMass,
                AngularExpansionFactor = body.AngularExpansionFactor,
                GravityFactor       = body.GravityFactor
            };
            
            // Motion space sits at the centre of mass, aligned with the inertia orientation. A
            // body at the origin rotated 90 degrees about Y with CenterOfMass (1,0,0) gets a
            // motion position of (0,0,-1).
            _dstMotionDatas[dstIndex] = new MotionData
            {
                WorldFromMotion = new RigidTransform(
                    math.mul(transf.rot, body.InertiaOrientation),
                    math.rotate(transf.rot, body.CenterOfMass) + transf.pos),
                BodyFromMotion = new RigidTransform(body.InertiaOrientation, body.CenterOfMass),
                LinearDamping = body.LinearDamping,
                AngularDamping = body.AngularDamping
            };
        }
        
        #endregion
    }

    /// <summary>
    /// After the step, turns each dynamic body's motion frame back into a body pose, writes it to
    /// the Transform and copies the velocities to the body. It also undoes any move-position
    /// override.
    /// </summary>
    private struct ReadBackDynamicsJob : IJobParallelForTransform
    {
        private GCHandle            _dstGcHandle;
        
        [NativeDisableContainerSafetyRestriction]  
        private NativeSlice<MotionVelocity>         _srcMotionVelocities;
        [NativeDisableContainerSafetyRestriction] 
        private NativeSlice<MotionData>             _srcMotionDatas;
        [NativeDisableContainerSafetyRestriction] 
        private NativeList<DynamicBodyState>        _dynamicState; 
        private int                                 _srcStart;
        
        
        public static ReadBackDynamicsJob Create(GCHandle dstGcHandle, NativeSlice<MotionVelocity> srcMotionVelocities, NativeSlice<MotionData> srcMotionDatas,
            NativeList<DynamicBodyState> dynamicState, int srcStart)
        {
            return new ReadBackDynamicsJob
            {
                _dstGcHandle            = dstGcHandle,
                _srcMotionVelocities    = srcMotionVelocities,
                _srcMotionDatas         = srcMotionDatas,
                _dynamicState           = dynamicState,
                _srcStart               = srcStart,
            };
        }
        
        #region IJobParallelForTransform Implementation

        public void Execute(int i, TransformAccess transform)
        {
            var dst = (List<BouncePhysicsBody>)_dstGcHandle.Target;
            int srcIndex = _srcStart + i;
            BouncePhysicsBody body = dst[i];
            
            // DynamicBodyState is indexed by the local dynamic index i, while the motion slices
            // are indexed by the offset srcIndex.
            ref DynamicBodyState          dynState  = ref _dynamicState.ElementRef(i);
            ref MotionData          motionData = ref _srcMotionDatas.ElementRef(srcIndex);
            ref MotionVelocity      motionVelocity = ref _srcMotionVelocities.ElementRef(srcIndex);

            // Reverses the composition in WriteDynamicBodiesJob: WorldFromBody = WorldFromMotion
            // times the inverse of BodyFromMotion.
            RigidTransform calculated = math.mul(motionData.WorldFromMotion, math.inverse(motionData.BodyFromMotion));

            // The pose is computed first, and the cached velocities are restored before they are
            // copied out. That way the body keeps its pre-move velocity instead of the artificial
            // one set by ApplyMovePosition.
            if (dynState.MovePositionSet)
            {
                dynState.MovePositionSet = false;
                FixedUpdateJob.RestoreFromMovePosition(ref dynState, ref motionVelocity, ref motionData);
            }
                
            transform.position = calculated.pos;
            transform.rotation = calculated.rot;
                    
            body.LinearVelocity = motionVelocity.LinearVelocity;
            body.AngularVelocity = motionVelocity.AngularVelocity;
        }
        #endregion        
    }

    /// <summary>
    /// Clears the static-change flag and rewrites each dynamic RigidBody pose from its integrated
    /// motion data, so the body array matches the step result before the next query or step.
    /// </summary>
    private struct PrepForNextStep : IJob
    {
        [WriteOnly]
        private NativeArray<int>                    _haveStaticBodiesChangedArr;
        
        [ReadOnly] 
        private NativeSlice<MotionData>             _motionDatas;
        private NativeArray<RigidBody>              _dynBodies;
        private int                                 _srcStart;
        private int                                 _dynBodyCount;
        
        
        public static PrepForNextStep Create(NativeArray<int> haveStaticBodiesChangedArr, NativeArray<RigidBody> dynBodies, int dynBodyCount, NativeSlice<MotionData> srcMotionDatas, int  srcStart)
        {
            return new PrepForNextStep()
            {
                _haveStaticBodiesChangedArr = haveStaticBodiesChangedArr,
                _dynBodies                  = dynBodies,
                _motionDatas                = srcMotionDatas,
                _srcStart                   = srcStart,
                _dynBodyCount               = dynBodyCount,
            };
        }
        
        public void Execute()
        {
            // Only element 0 of the array is used, as a single flag.
            _haveStaticBodiesChangedArr[0] = 0;
            
            for (int i = 0; i < _dynBodyCount; ++i)
            {
                // The same offset is used for both the body array and the motion slice, so both
                // must use world body indexing.
                int srcIndex            = _srcStart + i;
                ref RigidBody       rb  = ref _dynBodies.ElementRef(srcIndex);
                ref MotionData      md  = ref _motionDatas.ElementReadOnlyRef(srcIndex);
                
                // Uses the same pose formula as ReadBackDynamicsJob, so the body array and the
                // Transforms agree.
                rb.WorldFromBody    = math.mul(md.WorldFromMotion, math.inverse(md.BodyFromMotion));
            }
        }
    }
}
