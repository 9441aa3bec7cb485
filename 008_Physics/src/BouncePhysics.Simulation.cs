/*
 * Runs the game's physics world on top of Unity Physics: static query wrappers, a per-frame
 * simulation pipeline and main-thread collision event dispatch. Only the object that currently
 * owns the world gets anything back: TryPrepForSimulate sizes the world, rebuilds queued colliders
 * and schedules jobs that write registered bodies into it, then returns a SimulateHandle. Simulate
 * takes that handle and runs as many fixed substeps as the accumulated time allows, gathering
 * collision events into a shared queue. It then schedules a readback of the dynamic bodies'
 * transforms. PostPhysicsEventDispatch must come after the returned jobs finish; it drains the
 * queue and calls the start and end callbacks on both bodies of each pair. The query wrappers all
 * run against the shared _physicsWorld, using main-thread scratch query shapes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Bounce.Singletons;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using UnityEngine.Jobs;
using Collider = Unity.Physics.Collider;
using Debug = UnityEngine.Debug;
using Mesh = UnityEngine.Mesh;
using Ray = UnityEngine.Ray;

/// <summary>
/// Provides the physical representation for a game world. Provides collision detection via raycasting, spherecasting, and other methods.
/// </summary>
public partial class BouncePhysics : SimpleSingletonBehaviour<BouncePhysics>
{
    [SerializeField]
    private bool PreferHavokPhysics = true;

    /// <summary>
    /// Each Create* factory adds its new collider blob to this list.
    /// </summary>
    private static readonly List<PhysicsBlobReference<Collider>> _pool = new();
    /// <summary>
    /// Registered static bodies, read by WriteStaticBodiesJob when the world is written.
    /// </summary>
    private static readonly List<BouncePhysicsBody> _registeredStatic = new(256);
    /// <summary>
    /// Registered dynamic bodies; jobs reach this managed list through a GCHandle, both when
    /// writing bodies in and when reading transforms back.
    /// </summary>
    private static readonly List<BouncePhysicsBody> _registeredDynamic = new(256);
    private static readonly HashSet<BouncePhysicsBody> _unregistered = new();

    private static readonly Dictionary<Mesh, List<CachedMeshColliderMetadata>>
        _cachedMeshColliderInfo = new(100);

    /// <summary>
    /// Simulation time left over after the last whole fixed step; Simulate adds the frame's delta
    /// to it and stores the remainder back.
    /// </summary>
    private static float _physicsAccumulatedTime { get; set; } = 0f;
    private static int _nextCachedColliderId = 0;
    private static int _nextColliderCacheResize = 0;

    /// <summary>
    /// Maps a managed fixed-update delegate to a Burst function pointer for it.
    /// </summary>
    private static readonly Dictionary<IBounceFixedUpdate.FixedUpdateDelegate, FunctionPointer<IBounceFixedUpdate.FixedUpdateDelegate>>
        _compiledUpdateFuncs = new();

    /// <summary>
    /// Bodies queued for a collider rebuild; PreWrite works through the list and then clears it.
    /// </summary>
    private static readonly List<BouncePhysicsBody>
        _bodiesWithCollidersToRebuild = new(32);

    #region Query Shapes

    /// <summary>
    /// A quarter turn about the X axis, kept as raw quaternion components.
    /// </summary>
    private static readonly float4 _defaultCylinderRotation = quaternion.Euler(math.radians(90f), 0f, 0f).value;

    /// <summary>
    /// Passes the main-thread box query shape and the shared world to the overload that takes them
    /// explicitly; the other wrappers below follow the same pattern for their shapes.
    /// </summary>
    [BurstDiscard]
    public static int BoxCastNonAlloc(
        float3 center,
        float3 halfSize,
        float3 direction,
        NativeList<HitInfo> results,
        quaternion orientation,
        float distance,
        CollisionFilter filter
    ) =>
        BoxCastNonAlloc(
            _mainThreadQueryBox,
            center,
            halfSize,
            direction,
            results,
            orientation,
            distance,
            filter,
            ref _physicsWorld
        );

    [BurstDiscard]
    public static int OverlapBoxNonAlloc(Bounds bounds, NativeList<BoxOverlapInfo> results, CollisionFilter filter) =>
        OverlapBoxNonAlloc(bounds.center, bounds.extents, results, filter);

    [BurstDiscard]
    public static int OverlapBoxNonAlloc(float3 center, float3 halfSize, NativeList<BoxOverlapInfo> results,
        CollisionFilter filter)
    {
        return OverlapBoxNonAlloc(center,halfSize,results,filter,ref _physicsWorld);
    }

    [BurstDiscard]
    public static int OverlapSphereNonAlloc(float3 position, float radius, NativeList<HitInfo> hits,
        NativeList<RigidBody> hitBodies, CollisionFilter filter)
    {
        return OverlapSphereNonAlloc(position, radius, hits, hitBodies, filter, ref _physicsWorld);
    }

    [BurstDiscard]
    public static int CapsuleCastNonAlloc(
        float3 vertex0,
        float3 vertex1,
        float radius,
        float3 direction,
        NativeList<HitInfo> results,
        float distance,
        CollisionFilter filter
    )
    {
        return CapsuleCastNonAlloc(_mainThreadQueryCapsule,
            vertex0,
            vertex1,
            radius,
            direction,
            results,
            distance,
            filter,
            ref _physicsWorld
        );
    }

    [BurstDiscard]
    public static int CylinderCastNonAlloc(
        float3 vertex0,
        float3 vertex1,
        float radius,
        float3 direction,
        NativeList<HitInfo> results,
        float distance,
        CollisionFilter filter
    )
    {
        return CylinderCastNonAlloc(_mainThreadQueryCylinder,
            vertex0,
            vertex1,
            radius,
            direction,
            results,
            distance,
            filter,
            ref _physicsWorld);
    }

    [BurstDiscard]
    public static int OverlapCapsuleNonAlloc(float3 vertex0, float3 vertex1, float radius, NativeList<HitInfo> hits,
        NativeList<RigidBody> hitBodies, CollisionFilter filter)
    {
        return OverlapCapsuleNonAlloc(_mainThreadQueryCapsule,
            vertex0,
            vertex1,
            radius,
            hits,
            hitBodies,
            filter,
            ref _physicsWorld
        );
    }

    /// <summary>
    /// Casts a spherecast and fills a NativeArray with all results. Returns number of hits.
    /// </summary>
    public static int SphereCastNonAlloc(
        Ray ray,
        float radius,
        NativeArray<HitInfo> results,
        float distance,
        CollisionFilter filter,
        bool ignoreHitsWithinRadiusOfOrigin = false
    ) =>
        SphereCastNonAlloc(
            _mainThreadQuerySphere,
            ray.origin,
            radius,
            ray.direction,
            results,
            distance,
            ignoreHitsWithinRadiusOfOrigin,
            filter,
            ref _physicsWorld
        );

    public static int CapsuleCastNonAlloc(
        float3 vertex0,
        float3 vertex1,
        float radius,
        float3 direction,
        NativeArray<HitInfo> results,
        float distance,
        CollisionFilter filter
    ) =>
        CapsuleCastNonAlloc(
            _mainThreadQueryCapsule,
            vertex0,
            vertex1,
            radius,
            direction,
            results,
            distance,
            filter,
            ref _physicsWorld
        );

    public static int CylinderCastNonAlloc(
        float3 vertex0,
        float3 vertex1,
        float radius,
        float3 direction,
        NativeArray<HitInfo> results,
        float distance,
        CollisionFilter filter
    ) =>
        CylinderCastNonAlloc(
            _mainThreadQueryCylinder,
            vertex0,
            vertex1,
            radius,
            direction,
            results,
            distance,
            filter,
            ref _physicsWorld
        );

    [BurstDiscard]
    public static int BoxCastNonAlloc(
        float3 center,
        float3 halfSize,
        float3 direction,
        NativeArray<HitInfo> results,
        quaternion orientation,
        float distance,
        CollisionFilter filter
    )
    {
        // The collector writes hits into the caller's array and keeps only those within the cast
        // distance.
        var collector =
            new CollectLimitedActiveColliderHits
            {
                AllHits = results,
                Distance = distance,
            };
            return BoxCastNonAllocImpl(
                _mainThreadQueryBox,
                center,
                halfSize,
                direction,
                orientation,
                distance,
                filter,
                collector,
                ref _physicsWorld
            );
    }

    [BurstDiscard]
    public static int OverlapBoxNonAlloc(Bounds bounds, NativeArray<BoxOverlapInfo> results, CollisionFilter filter) =>
        OverlapBoxNonAlloc(bounds.center, bounds.extents, results, filter,ref _physicsWorld);

    [BurstDiscard]
    public static int OverlapSphereNonAlloc(float3 position, float radius, NativeArray<HitInfo> hits,
        NativeArray<RigidBody> hitBodies, CollisionFilter filter)
    {
        return OverlapSphereNonAlloc(position, radius, hits, hitBodies, filter, ref _physicsWorld);
    }

    [BurstDiscard]
    public static int OverlapCapsuleNonAlloc(
        float3 vertex0,
        float3 vertex1,
        float radius,
        NativeArray<HitInfo> hits,
        NativeArray<RigidBody> hitBodies,
        CollisionFilter filter
    )
    {
        return OverlapCapsuleNonAlloc(_mainThreadQueryCapsule, vertex0, vertex1, radius, hits, hitBodies, filter, ref _physicsWorld);
    }

    [BurstDiscard]
    public static int RaycastNonAlloc(
        Ray ray,
        NativeArray<HitInfo> results,
        float distance,
        CollisionFilter filter
    ) =>
        RaycastNonAlloc(
            ray.origin,
            ray.direction,
            results,
            distance,
            filter
        );

    [BurstDiscard]
    public static int RaycastNonAlloc(
        float3 origin,
        float3 direction,
        NativeArray<HitInfo> results,
        float distance,
        CollisionFilter filter
    )
    {
        return RaycastNonAlloc(origin, direction, results, distance, filter, ref _physicsWorld);
    }

    [BurstDiscard]
    public static unsafe int RaycastNonAlloc(
        float3 origin,
        float3 direction,
        NativeArray<HitInfo> results,
        float distance,
        CollisionFilter filter,
        void* filterPointer
    )
    {
        return RaycastNonAlloc(origin, direction, results, distance, filter, filterPointer, ref _physicsWorld);
    }

    [BurstDiscard]
    public static unsafe int RaycastNonAlloc(
        Ray ray,
        NativeArray<HitInfo> results,
        float distance,
        CollisionFilter filter,
        void* filterPointer
    )
    {
        return RaycastNonAlloc(ray.origin, ray.direction, results, distance, filter, filterPointer, ref _physicsWorld);
    }

    [BurstDiscard]
    public static int RaycastNonAlloc(
        Ray ray,
        NativeArray<HitInfo> hits,
        NativeArray<RigidBody> hitBodies,
        float distance,
        CollisionFilter filter
    ) =>
        RaycastNonAlloc(
            ray.origin,
            ray.direction,
            hits,
            hitBodies,
            distance,
            filter
        );

    [BurstDiscard]
    public static int RaycastNonAlloc(
        float3 origin,
        float3 direction,
        NativeArray<HitInfo> hits,
        NativeArray<RigidBody> hitBodies,
        float distance,
        CollisionFilter filter
    )
    {
        return RaycastNonAlloc(origin, direction, hits, hitBodies, distance, filter, ref _physicsWorld);
    }

    [BurstDiscard]
    public static int OverlapBoxNonAlloc(
        float3 center,
        float3 halfSize,
        NativeArray<BoxOverlapInfo> results,
        CollisionFilter filter
    )
    {
        return OverlapBoxNonAlloc(center, halfSize, results, filter, ref _physicsWorld);
    }

    #endregion

    /// <summary>
    /// Prepares the PhysicsWorld instance for simulation, if the given object currently owns it.
    /// </summary>
    /// <param name="owner">The object expected to own the PhysicsWorld instance.</param>
    /// <returns>Whether or not the owner matched and the PhysicsWorld instance was prepared.</returns>
    public static bool TryPrepForSimulate(
        object owner,
        int ownersStaticRigidBodyTotal,
        int ownersDynamicRigidBodyTotal,
        out NativeSlice<RigidBody> staticBodies,
        out NativeSlice<RigidBody> dynamicBodies,
        out NativeSlice<MotionData> motionDatas,
        out NativeSlice<MotionVelocity> motionVelocities,
        out bool dynamicRigidBodyCountChanged,
        out SimulateHandle simHandle
    )
    {
        // Another object owns the world, so every out value is cleared and nothing is scheduled.
        if (owner != _currentOwner)
        {
            staticBodies = default;
            dynamicBodies = default;
            motionDatas = default;
            motionVelocities = default;
            simHandle = default;
            dynamicRigidBodyCountChanged = false;
            return false;
        }

        // The world holds the owner's bodies plus the bodies registered here; for example, 10
        // owner statics and 5 registered statics give 15 static slots.
        var totalStaticBodies = ownersStaticRigidBodyTotal + StaticBodyCount;
        var totalDynamicBodies = ownersDynamicRigidBodyTotal + DynamicBodyCount;
        // Must be measured before Reset, which resizes the body arrays to the new totals.
        dynamicRigidBodyCountChanged = PhysicsWorld.DynamicBodies.Length != totalDynamicBodies;

        if (totalStaticBodies == 0)
        {
            Debug.LogWarning("I think DotsPhysics doesnt like there being no statics. Probably a bug");
        }

        ref var result = ref PhysicsWorld;
        // The zero passed here is the joint count.
        result.Reset(totalStaticBodies, totalDynamicBodies, 0);

        // These slices come from the world after the reset; the write jobs scheduled below fill
        // them.
        staticBodies = result.StaticBodies;
        dynamicBodies = result.DynamicBodies;
        motionDatas = result.MotionDatas;
        motionVelocities = result.MotionVelocities;

        // Collider rebuilds and root-collider caching must finish before any body that uses those
        // colliders is written.
        var preWriteHandle = PreWrite(_bodyConstructionJobHandle);

        // Argument order matters: the static writer reads _bodyConstructionJobHandle before the
        // dynamic writer resets it to default. The owner's counts are passed as the offset into
        // each slice.
        var writeJob = JobHandle.CombineDependencies(
            WriteStaticRigidBodies(staticBodies, ownersStaticRigidBodyTotal, preWriteHandle),
            WriteDynamicRigidBodies(dynamicBodies, motionVelocities, motionDatas, ownersDynamicRigidBodyTotal, preWriteHandle)
        );

        // The handle carries the write job and the owner's dynamic count into Simulate.
        simHandle = new SimulateHandle(
            ownersDynamicRigidBodyTotal,
            writeJob
        );

        return true;
    }

    public static JobHandle Simulate(
        bool haveStaticBodiesChanged,
        JobHandle writeJobs,
        ref SimulateHandle simHandle
    )
    {
        // A default handle means TryPrepForSimulate was refused, so nothing is scheduled and an
        // empty job handle is returned.
        if (!simHandle.IsCreated) return default;

        ref var result = ref PhysicsWorld;
        var simulation = _physicsSimulation;
        var simCallbacks = _simCallbacks;
        var dynamicBodies = result.DynamicBodies;
        var dynamicMotionDatas = result.MotionDatas;
        var dynamicMotionVelocities = result.MotionVelocities;

        // Waits for the previous frame's simulation jobs, this frame's body writes and the
        // caller's own write jobs.
        var inputDeps = JobHandle.CombineDependencies(
            _previousFrameDisposeJobHandle,
            simHandle.BounceWriteBodiesJob,
            writeJobs
        );

        var ownersDynamicRigidBodyTotal = simHandle.OwnersDynamicRigidBodyTotal;

        // A one-element flag that the broadphase jobs read to decide whether the static tree needs
        // rebuilding; it is disposed once the returned job chain completes.
        var hasStaticTransformChangedToIntArr = new NativeArray<int>(1, Allocator.TempJob);

        // The dirty flag stays set until a step has been scheduled with it, so a change reported
        // by the caller is not lost.
        if (haveStaticBodiesChanged)
        {
            _staticIsDirty = true;
        }
        hasStaticTransformChangedToIntArr[0] = Convert.ToInt32(_staticIsDirty);

        var world = result.CollisionWorld;
        var gravity = (float3)Physics.gravity;

        // Collects each substep's final job handle; together they become the dependency for the
        // next frame.
        using var disposeHandles = new NativeList<JobHandle>(6, Allocator.Temp);
        {
            var step = PhysicsStep.Default;

            // Clamps the frame delta to Unity's maximum delta time, so a long hitch adds only a
            // bounded amount of time.
            var timestep = math.min(UnityEngine.Time.deltaTime, UnityEngine.Time.maximumDeltaTime);

            var thisFrame = UnityEngine.Time.frameCount;

            // Budget for this frame, capped at LONGEST_CATCHUP_TIME. With a fixed step of 0.02, a
            // leftover of 0.005 and a delta of 0.033, the budget is 0.038, so one step runs and
            // 0.018 carries over.
            var simulationCount = math.min(LONGEST_CATCHUP_TIME, _physicsAccumulatedTime + timestep);

            var fixedUpdateDelta = Time.fixedDeltaTime;

            var fixedUpdateDeltaInv = 1f / fixedUpdateDelta;

            // Finishes all input work on the main thread, so the loop starts from fully written
            // body data.
            inputDeps.Complete();

            var dynamicCount = _dynamicState.Length;

            var substepIndex = 0;
            // Stops when less than one fixed step is left or MAX_STEPS_PER_FRAME is reached; any
            // budget left when the cap is hit is carried into the accumulator.
            while (simulationCount >= fixedUpdateDelta && substepIndex < MAX_STEPS_PER_FRAME)
            {
                /*  Copy user physics properties to BodyState */
                if (substepIndex != 0 && _registeredDynamic.Count != 0)
                {
                    // From the second substep on, the previous step's results are copied back into
                    // the body data before user code runs again; this happens only when there are
                    // registered dynamic bodies.
                    inputDeps = PrepForNextStep.Create(
                            hasStaticTransformChangedToIntArr,
                            dynamicBodies,
                            _dynamicTransforms.length,
                            dynamicMotionDatas,
                            ownersDynamicRigidBodyTotal
                        )
                        .Schedule(inputDeps);
                }

                /*  We only want to update user's physics properties */
                inputDeps = FixedUpdateJob.Create(
                        substepIndex,
                        fixedUpdateDeltaInv,
                        _dynamicState,
                        dynamicBodies,
                        dynamicMotionVelocities,
                        dynamicMotionDatas,
                        ownersDynamicRigidBodyTotal
                    )
                    .Schedule(dynamicCount, 32, inputDeps);

                /* Build collision world jobs*/
                inputDeps =
                    world.ScheduleBuildBroadphaseJobs(
                        ref result,
                        fixedUpdateDelta,
                        gravity,
                        hasStaticTransformChangedToIntArr,
                        inputDeps
                    );

                /* This has some odd side effects. It is running while we are building PhysicsWorld above*/

                #region Odd side effects

                _staticIsDirty = false;

                /* Physics scheduling. This structures bodies/colliders for the PhysicsWorld that will be simulated below. */
                simulation.ScheduleStepJobs(
                    new SimulationStepInput
                    {
                        World = result,
                        TimeStep = fixedUpdateDelta,
                        Gravity = gravity,
                        SynchronizeCollisionWorld = false,
                        NumSolverIterations = step.SolverIterationCount
                    },
                    simCallbacks,
                    inputDeps,
                    true
                );

                /* This job will be the last thing awaited for AFTER all of our fixed steps. Physics sim jobs will complete before then. */
                var physicsJob = simulation.FinalJobHandle;

                // Kept so that next frame's Simulate waits for this step's last simulation jobs.
                disposeHandles.Add(physicsJob);

                // Clear the simulation callbacks.
                simCallbacks.Clear();

                // The next stage chains on the end of the simulation itself rather than on the
                // final job.
                inputDeps = simulation.FinalSimulationJobHandle;

                #endregion

                // Each substep spends one fixed delta of the budget.
                simulationCount -= fixedUpdateDelta;

                /*  Collects the collision events of this step into the collision event queue. */
                inputDeps = CollectCollisionEvents.Create(_ongoingCollisions, _collisionEventQueue, thisFrame)
                    .Schedule(
                        simulation, ref result, inputDeps);

                // Each substep's event collection is completed on the main thread before the
                // ongoing-collision bookkeeping is scheduled.
                inputDeps.Complete();
                /*  Processes the ongoing collisions of this step and queues the collisions
                 *  that have ended.
                 */
                inputDeps = ProcessOngoingCollisions.Create(_ongoingCollisions, _collisionEventQueue, thisFrame)
                    .Schedule(inputDeps);

                // Both PrepForNextStep and FixedUpdateJob receive this index.
                substepIndex++;
            }

            // What remains is less than one fixed step, unless the step cap cut the loop short.
            _physicsAccumulatedTime = simulationCount;

            // Read back transforms of the dynamic bodies
            if (_registeredDynamic.Count != 0)
            {
                // The handle lets the readback job reach the managed body list; DisposeGcHandleJob
                // frees it after the readback.
                var gch = GCHandle.Alloc(_registeredDynamic);
                // Runs per transform in _dynamicTransforms, writing the simulated motion back to
                // the scene objects.
                inputDeps = ReadBackDynamicsJob.Create(
                        gch,
                        dynamicMotionVelocities,
                        dynamicMotionDatas,
                        _dynamicState,
                        ownersDynamicRigidBodyTotal
                    )
                    .Schedule(_dynamicTransforms, inputDeps);

                inputDeps = DisposeGcHandleJob.Create(gch).Schedule(inputDeps);
            }

            // Next frame's Simulate waits on this before touching the world again.
            _previousFrameDisposeJobHandle = JobHandle.CombineDependencies(disposeHandles.AsArray());

            // The flag array is disposed only after every job that reads it; the caller must
            // complete the returned handle before dispatching events.
            inputDeps = hasStaticTransformChangedToIntArr.Dispose(inputDeps);
            return inputDeps;
        }
    }

    /// <summary>
    /// Runs on the main thread after the simulation jobs; a call from any object other than the
    /// current owner does nothing.
    /// </summary>
    public static void PostPhysicsEventDispatch(object owner)
    {
        if (owner != _currentOwner) return;

        while (_collisionEventQueue.TryDequeue(out var bounceCollisionEvent))
        {
            var (kind, idA, idB) = bounceCollisionEvent;

            // Either side can be null if its body was removed or replaced since the event was
            // queued.
            var bodyA = ColliderUnpack(idA);
            var bodyB = ColliderUnpack(idB);

            // Each event is dispatched twice, once from each body's point of view, so both sides
            // receive the callback with the other as the argument.
            DispatchCollisionEvent(kind, bodyA, bodyB);
            DispatchCollisionEvent(kind, bodyB, bodyA);
        }
    }

    /// <summary>
    /// Maps a packed id back to its registered body. It returns null when the id is not of the Ids
    /// kind, when the index is past the end of the list, or when the stored version differs because
    /// the slot was reused.
    /// </summary>
    private static unsafe BouncePhysicsBody ColliderUnpack(ExtId entity)
    {
        var unpackKind = Unpack(entity, out void* collectionId, out var version, out var privateKind, out var idx);

        if (unpackKind == EntityPacking.Kind.Ids)
        {
            var index = (int)idx;
            // check body index is in bounds
            GetBodiesForId(privateKind, out var bodies, out var versions, out _);

            if (index >= bodies.Count ||
                // check body version is up to date
                versions[index] != version
               )
            {
                return null;
            }

            return bodies[index];
        }

        return null;
    }

    private static void DispatchCollisionEvent(
        BounceCollisionEvent.EventKind eventKind,
        BouncePhysicsBody bodyA,
        BouncePhysicsBody bodyB
    )
    {
        // Null bodies and bodies that do not want collision callbacks are skipped silently.
        if (bodyA != null && bodyA.ReceivesOnCollisionEvents)
        {
            switch (eventKind)
            {
                case BounceCollisionEvent.EventKind.Start:
                    bodyA.OnBounceCollisionStart(bodyB);
                    break;

                case BounceCollisionEvent.EventKind.End:
                    bodyA.OnBounceCollisionEnd(bodyB);
                    break;

                // Start and End are the only defined kinds; any other value throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(eventKind), eventKind, null);
            }
        }
    }

    #region Events

    /// <summary>
    /// A pair of collider ids, stored in a fixed order so that both orders of the same pair are equal.
    /// </summary>
    private readonly struct BounceCollisionPair : IEquatable<BounceCollisionPair>
    {
        public readonly ExtId IdA;
        public readonly ExtId IdB;

        public BounceCollisionPair(ExtId a, ExtId b)
        {
            if (a.CompareTo(b) < 0)
            {
                IdA = a;
                IdB = b;
            }
            else
            {
                IdA = b;
                IdB = a;
            }
        }

        /// <summary>
        /// Equality and hashing both use the ordered ids, so the pair can serve as a set or
        /// dictionary key for ongoing collisions.
        /// </summary>
        public bool Equals(BounceCollisionPair other) => IdA.Equals(other.IdA) && IdB.Equals(other.IdB);

        public override int GetHashCode() => Bounce.Unmanaged.HashCode.Combine(IdA, IdB);
    }

    /// <summary>
    /// One collision start or end for a pair; CollectCollisionEvents and ProcessOngoingCollisions
    /// queue these, and PostPhysicsEventDispatch drains them.
    /// </summary>
    private readonly struct BounceCollisionEvent
    {
        public enum EventKind
        {
            Start,
            End
        }

        public readonly BounceCollisionPair BounceCollisionPair;
        public readonly EventKind Kind;

        public BounceCollisionEvent(BounceCollisionPair pair, EventKind kind)
        {
            BounceCollisionPair = pair;
            Kind = kind;
        }

        /// <summary>
        /// Lets the dispatcher unpack an event as (kind, idA, idB).
        /// </summary>
        public void Deconstruct(out EventKind kind, out ExtId idA, out ExtId idB)
        {
            kind = Kind;
            idA = BounceCollisionPair.IdA;
            idB = BounceCollisionPair.IdB;
        }
    }

    #endregion

    #region FixedUpdate

    /// <summary>
    /// The per-body state that fixed-update code reads and changes during each substep.
    /// </summary>
    public struct FixedUpdateState
    {
        /// <summary>
        /// Bit set in ModifyFlags when MovePosition has been requested this step.
        /// </summary>
        internal const byte MOVE_POSITION_MASK = 1;

        internal byte ModifyFlags;

        public float3 Position;
        public quaternion Rotation;
        public float3 LinearVelocity;
        public float3 AngularVelocity;

        public float GravityFactor;

        internal unsafe void* PrivateDataPtr;
        internal float3 MovePositionTarget;

        /// <summary>
        /// Records a target position and raises the move-position bit rather than writing Position
        /// directly.
        /// </summary>
        public void MovePosition( float3 pos )
        {
            MovePositionTarget = pos;
            ModifyFlags |= MOVE_POSITION_MASK;
        }
    }

    #endregion

    /* Rebuilds the colliders of the bodies queued for a rebuild and caches their root colliders */
    private static unsafe JobHandle PreWrite(JobHandle dependsOn)
    {
        // Counts every PreWrite call, whether or not any collider is rebuilt.
        _colliderRebuildFrame++;
        var rebuildCount = _bodiesWithCollidersToRebuild.Count;
        if (rebuildCount != 0)
        {
            using var handles = new NativeList<JobHandle>(rebuildCount, Allocator.Temp);

            // The incoming dependency is always part of the combined result, even when every body
            // is skipped.
            handles.Add(dependsOn);

            for (var i = 0; i < rebuildCount; i++)
            {
                var body = _bodiesWithCollidersToRebuild[i];

                // Unity's equality treats destroyed objects as null, so bodies destroyed after
                // they were queued are skipped.
                if (body != null)
                {
                    if (!body.RebuildSelectedColliders(
                            dependsOn,
                            out var scheduleHandle,
                            out var colliderInfo
                        ) )
                    {
                        // When no rebuild job was scheduled, caching chains directly on the
                        // incoming dependency; colliderInfo from the call is still used below.
                        scheduleHandle = dependsOn;
                    }

                    var unpackKind = Unpack(
                        body.Id,
                        out var collectionId,
                        out var version,
                        out var kind,
                        out var idx
                    );

                    if (unpackKind == EntityPacking.Kind.Ids)
                    {
                        var index = (int)idx;
                        GetBodiesForId(kind, out _, out var versions, out var roots);

                        // A stale or out-of-range id is logged and skipped without caching its
                        // root collider.
                        if (idx >= versions.Length || versions[index] != version)
                        {
                            Debug.Log("~old cache request");
                            continue;
                        }

                        // Stores the rebuilt root collider at the body's slot in the roots array
                        // for the body writers to use.
                        scheduleHandle = CacheRootCollider.Create(colliderInfo, roots, index)
                            .Schedule(scheduleHandle);
                    }

                    handles.Add(scheduleHandle);
                }
            }

            // The queue is emptied after scheduling, so each body is rebuilt once per request.
            _bodiesWithCollidersToRebuild.Clear();

            var handle = JobHandle.CombineDependencies(handles.AsArray());
            // Both branches end with the job that clears the ongoing mesh construction handles,
            // scheduled after all other prewrite work.
            return ClearOngoingMeshConstructionJobHandlesJob.Create(_ongoingMeshConstructionJobHandles)
                .Schedule(handle);
        }

        return ClearOngoingMeshConstructionJobHandlesJob.Create(_ongoingMeshConstructionJobHandles)
            .Schedule(dependsOn);
    }

    /// <summary>
    /// Writes registered statics into the world's static slice, using the cached root colliders in
    /// _staticsRootColliders.
    /// </summary>
    private static JobHandle WriteStaticRigidBodies(NativeSlice<RigidBody> rigidBodies, int offset,
        JobHandle dependsOn)
    {
        dependsOn = JobHandle.CombineDependencies(_bodyConstructionJobHandle, dependsOn);

        return WriteStaticBodiesJob.Create(
            _registeredStatic,
            rigidBodies,
            offset,
            _staticsRootColliders.AsArray()
        ).Schedule(dependsOn);
    }

    /// <summary>
    /// Writes the registered dynamic bodies into the rigid body, motion velocity and motion data buffers of the PhysicsWorld.
    /// </summary>
    private static JobHandle WriteDynamicRigidBodies(NativeSlice<RigidBody> rigidBodies,
        NativeSlice<MotionVelocity> motionVelocities, NativeSlice<MotionData> motionDatas, int offset,
        JobHandle dependsOn)
    {
        // Folds any pending body construction work into this chain; the shared handle is then
        // reset so it is not waited on twice.
        var handle = JobHandle.CombineDependencies(_bodyConstructionJobHandle, dependsOn);

        _bodyConstructionJobHandle = default;
        var thisFrame = UnityEngine.Time.frameCount;
        // Stamps the frame in which dynamic bodies were last written into the world.
        _lastFrameDynamicsWereWritten = thisFrame;

        if (_registeredDynamic.Count != 0)
        {
            // Lets the transform job reach the managed list of dynamic bodies; DisposeGcHandleJob
            // below releases it after the write.
            var handleToReplaceLTW = GCHandle.Alloc(_registeredDynamic);

            // Runs per entry in _dynamicTransforms, filling rigid bodies, motion velocities and
            // motion datas starting at the owner's offset.
            handle = WriteDynamicBodiesJob.Create(
                    handleToReplaceLTW,
                    _dynamicsRootColliders.AsArray(),
                    rigidBodies,
                    motionVelocities,
                    motionDatas,
                    offset,
                    thisFrame
                )
                .Schedule(_dynamicTransforms, handle);

            handle = DisposeGcHandleJob.Create(handleToReplaceLTW).Schedule(handle);
        }

        return handle;
    }

    /// <summary>
    /// Each factory builds its shape with fixed starting dimensions and adds its collider blob to
    /// _pool.
    /// </summary>
    public static Sphere CreateSphere()
    {
        Sphere sphere = new Sphere(0.1f);
        _pool.Add(sphere.Collider);
        return sphere;
    }

    public static Box CreateBox()
    {
        Box box = new Box(new float3( 0.1f ));
        _pool.Add(box.Collider);
        return box;
    }

    public static Capsule CreateCapsule()
    {
        Capsule box = new Capsule(1.0f,0.25f);
        _pool.Add(box.Collider);
        return box;
    }

    public static Cylinder CreateCylinder()
    {
        Cylinder box = new Cylinder(1.0f,0.25f);
        _pool.Add(box.Collider);
        return box;
    }

    /// <summary>
    /// Disposes the body's data first, then destroys its GameObject if one is still alive.
    /// </summary>
    internal static void DestroyBodyImmediate(BouncePhysicsBody body)
    {
        body.EDITOR_Dispose();

        if (body != null && body.gameObject != null)
        {
            DestroyImmediate(body.gameObject);
        }
    }
}
