/*
 * Keeps the process-wide registry of bodies for a Unity Physics world: static and dynamic bodies
 * live in parallel lists that all share one index. These lists hold the body objects, a version
 * byte per slot and root colliders, and for dynamic bodies also transforms and per-body state.
 * RegisterBody appends to every list and returns a packed handle holding kind, version and index.
 * Unregister removes with swap-back, bumps slot versions and re-issues the handle of the body that
 * moved. Unpack decodes handles for the lookup helpers, OnSetupInternals allocates the native
 * storage, OnInstanceDestroy frees it, and owner changes reset the world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;
using Unity.Mathematics;
using IEnumerator = System.Collections.IEnumerator;

using Unity.Physics;
// Disambuigate from UnityEngine
using RaycastHit = Unity.Physics.RaycastHit;
using Debug = UnityEngine.Debug;
using Random = Unity.Mathematics.Random;
using Material = Unity.Physics.Material;

public partial class BouncePhysics : SimpleSingletonBehaviour<BouncePhysics>
{

    /// <summary>
    /// Initial capacity of the dynamic transform array; RegisterBody grows it by
    /// DYNAMIC_GROWTH_RATE once it is full, so the first growth goes from 2048 to 3096 slots.
    /// </summary>
    const int DYNAMIC_START_SIZE = 2048;
    const int DYNAMIC_GROWTH_RATE = 1048;

    /// <summary>
    /// These two values are reciprocals (1000 and 1/1000), one as an integer factor and one as a
    /// float step, describing the same scale accuracy for the mesh collider cache.
    /// </summary>
    const int MESH_CACHE_SCALE_ACCURACY_ONE_OVER = 1000;
    const float MESH_CACHE_SCALE_ACCURACY = 0.001f;
    /// <summary>
    /// Initial length of the mesh collider cache array and the first value of
    /// _nextColliderCacheResize.
    /// </summary>
    const int MESH_CACHE_GROWTH_RATE = 50;

    /// <summary>
    /// Set by every register, unregister and owner change, so that static world data is marked as
    /// needing a rebuild.
    /// </summary>
    static bool _staticIsDirty;

    /// <summary>
    /// One version byte per registry slot. These lists are never shortened on removal, so a slot
    /// keeps its counter after its body leaves and RegisterBody increments it when the slot is
    /// reused.
    /// </summary>
    static NativeList<byte> _registeredStaticVersions;
    static NativeList<byte> _registeredDynamicVersions;
    /// <summary>
    /// Per-dynamic-body state, kept at the same index as _registeredDynamic and _dynamicTransforms.
    /// </summary>
    static NativeList<DynamicBodyState> _dynamicState;
    /// <summary>
    /// Root collider per registered body, at the same index as the matching body list; RegisterBody
    /// adds a default entry for each new body.
    /// </summary>
    static NativeList<PhysicsBlobReference<Unity.Physics.Collider>> _staticsRootColliders;
    static NativeList<PhysicsBlobReference<Unity.Physics.Collider>> _dynamicsRootColliders;
    static TransformAccessArray _dynamicTransforms;
    static NativeParallelHashMap<BounceCollisionPair, int> _ongoingCollisions;
    static NativeList<BounceCollisionPair> _collisionPairsToRemove;
    static NativeQueue<BounceCollisionEvent> _collisionEventQueue;
    /// <summary>
    /// A single int cleared to zero at allocation, held in native memory so it can be read and
    /// written from jobs.
    /// </summary>
    static NativeArray<int> _haveStaticBodiesChangedArr;
    static JobHandle _meshCacheResizeJobHandle;
    static NativeArray<PhysicsBlobReference<Unity.Physics.Collider>> _cachedMeshColliders;
    static NativeList<JobHandle> _ongoingMeshConstructionJobHandles;
    static JobHandle _bodyConstructionJobHandle;

    public static int StaticBodyCount => _registeredStatic.Count;
    public static int DynamicBodyCount => _registeredDynamic.Count;
    private DebugView _debugView;

    /// <summary>
    /// Starts at zero; it is not changed in this part of the class.
    /// </summary>
    internal static int _colliderRebuildFrame = 0;
    const int WORST_CASE_CATCH_UP_STEPS = 2;

    private static PhysicMaterial _dmat;
    /// <summary>
    /// Returns one shared material, created on first access and reused afterwards; ConvertMaterial
    /// falls back to it when given null.
    /// </summary>
    public static PhysicMaterial DefaultMaterial
    {
        get
        {
            if (_dmat == null)
            {
                // There isn't a default physics material, create one
                _dmat = new PhysicMaterial();
            }
            return _dmat;
        }
    }

    /// <summary>
    /// Frame for which the dynamic bodies in the physics world were last written. Unregister passes
    /// it to TryGetRigidBodyIdForFrame, and UnregisterOwner sets it to -1 after the world is reset.
    /// </summary>
    private static int _lastFrameDynamicsWereWritten;
    /// <summary>
    /// While true, Unregister returns at once, so the registry lists are not edited while
    /// OnInstanceDestroy walks and clears them.
    /// </summary>
    private static bool _isDestroying;
    /// <summary>
    /// Query shapes built once in OnSetupInternals for main-thread queries.
    /// </summary>
    private static Sphere _mainThreadQuerySphere;
    private static Box _mainThreadQueryBox;
    private static Capsule _mainThreadQueryCapsule;
    private static Cylinder _mainThreadQueryCylinder;
    /// <summary>
    /// The object that currently controls the physics world; changing it resets the world through
    /// UnregisterOwner.
    /// </summary>
    private static object _currentOwner;

    const int MAX_STEPS_PER_FRAME = 6;
    const float LONGEST_CATCHUP_TIME = 1; // At least be able to catch up from 1 seconds of lag per frame
    /// <summary>
    /// Returned by reference, so callers act on the stored world itself and not on a copy of the
    /// struct.
    /// </summary>
    public static ref PhysicsWorld PhysicsWorld => ref _physicsWorld;
    static PhysicsWorld _physicsWorld;
    static ISimulation _physicsSimulation;
    static SimulationCallbacks _simCallbacks;
    static JobHandle _previousFrameDisposeJobHandle;

    /// <summary>
    /// Allocates every persistent native container plus an empty world and a fresh simulation. Each
    /// container allocated here is disposed in OnInstanceDestroy.
    /// </summary>
    protected override void OnSetupInternals()
    {
        // The world starts with zero static bodies, zero dynamic bodies and zero joints.
        _physicsWorld = new PhysicsWorld(0, 0, 0);
        _physicsSimulation = CreateSimulation(PreferHavokPhysics);
        _simCallbacks = new SimulationCallbacks();
        TransformAccessArray.Allocate(DYNAMIC_START_SIZE, -1, out _dynamicTransforms);
        _dynamicState = new NativeList<DynamicBodyState>(64, Allocator.Persistent);
        _staticsRootColliders = new NativeList<PhysicsBlobReference<Unity.Physics.Collider>>(64, Allocator.Persistent);
        _dynamicsRootColliders = new NativeList<PhysicsBlobReference<Unity.Physics.Collider>>(64, Allocator.Persistent);
        _registeredStaticVersions = new NativeList<byte>(256, Allocator.Persistent);
        _registeredDynamicVersions = new NativeList<byte>(256, Allocator.Persistent);
        _ongoingCollisions = new NativeParallelHashMap<BounceCollisionPair, int>(32, Allocator.Persistent);
        _collisionPairsToRemove = new NativeList<BounceCollisionPair>(32, Allocator.Persistent);
        _collisionEventQueue = new NativeQueue<BounceCollisionEvent>(Allocator.Persistent);
        // ClearMemory makes the single flag start at zero.
        _haveStaticBodiesChangedArr = new NativeArray<int>(1, Allocator.Persistent, NativeArrayOptions.ClearMemory);
        
        // The mesh collider cache is only created when none exists; OnInstanceDestroy disposes it
        // and sets it to default, so the next setup rebuilds it.
        if (!_cachedMeshColliders.IsCreated)
        {
            CreateMeshColliderCache();
        }
        _isDestroying = false;

        _mainThreadQuerySphere = CreateSphere();
        _mainThreadQueryBox = CreateBox();
        _mainThreadQueryCapsule = CreateCapsule();
        _mainThreadQueryCylinder = CreateCylinder();
    }

    /// <summary>
    /// Allocates the mesh collider cache zero-filled, so unused entries are default references. It
    /// also creates the list of pending mesh construction jobs and sets the first resize point to
    /// the initial length.
    /// </summary>
    private static void CreateMeshColliderCache()
    {
        _cachedMeshColliders =
            new NativeArray<PhysicsBlobReference<Unity.Physics.Collider>>(MESH_CACHE_GROWTH_RATE, Allocator.Persistent, NativeArrayOptions.ClearMemory);

        _ongoingMeshConstructionJobHandles = new NativeList<JobHandle>(20, Allocator.Persistent);

        _nextColliderCacheResize = MESH_CACHE_GROWTH_RATE;
    }

    /// <summary>
    /// Both branches build the same Unity Physics Simulation; asking for Havok only adds a warning
    /// to the log.
    /// </summary>
    static ISimulation CreateSimulation(bool preferHavokPhysics)
    {
        if (preferHavokPhysics)
        {
            Debug.LogWarning("HAVOK PHYSICS NOT FOUND. FALLING BACK TO DOTS PHYSICS");
            return new Simulation();
        }
        else
        {
            return new Simulation();
        }
    }

    /// <summary>
    /// Frees all physics memory in a set order. Pooled colliders go first, then the transform
    /// array, then every registered and not-yet-registered body, then the native lists and maps,
    /// the mesh cache, and lastly the world and the simulation. _isDestroying is true the whole
    /// time and is cleared again at the end.
    /// </summary>
    protected override void OnInstanceDestroy()
    {
        _isDestroying = true;
        Debug.Log("### BouncePhysics.OnInstanceDestroy");

        var poolCount = _pool.Count;
        // Dispose Unity Physics Colliders 
        // Disposing all Unity Physics Colliders also handles freeing the 
        // memory used by registered Bodies.
        for (int i = 0; i < poolCount; i++)
        {
            _pool[i].Dispose();
        }

        _pool.Clear();

        if (_dynamicTransforms.isCreated)
        {
            _dynamicTransforms.Dispose();
            _dynamicTransforms = default;
        }

        // Any call to Unregister made while these bodies are destroyed returns at once because
        // _isDestroying is set, so the indices walked here stay valid.
        poolCount = _registeredDynamic.Count;
        for (int i = 0; i < poolCount; i++)
        {
           DestroyBodyImmediate(_registeredDynamic[i]);
        }
        _registeredDynamic.Clear();

        poolCount = _registeredStatic.Count;
        for (int i = 0; i < poolCount; i++)
        {
            DestroyBodyImmediate(_registeredStatic[i]);
        }
        _registeredStatic.Clear();
        
        // destroy any bodies that have yet to be registered
        var unregisteredBodies = _unregistered.ToArray();
        _unregistered.Clear();
        poolCount = unregisteredBodies.Length;
        for (int i = 0; i < poolCount; i++)
        {
            var body = unregisteredBodies[i];
            if (body == null) continue;
            // Skips bodies whose GameObject Unity already reports as destroyed.
            if (body.gameObject == null) continue;
            DestroyBodyImmediate(body);
        }

        NativeHelpers.MaybeDisposeAndSetDefault(ref _dynamicState);
        NativeHelpers.MaybeDisposeAndSetDefault(ref _staticsRootColliders);
        NativeHelpers.MaybeDisposeAndSetDefault(ref _dynamicsRootColliders);
        NativeHelpers.MaybeDisposeAndSetDefault(ref _registeredStaticVersions);
        NativeHelpers.MaybeDisposeAndSetDefault(ref _registeredDynamicVersions);

        _ongoingCollisions.Dispose();
        _ongoingCollisions = default;
        _collisionPairsToRemove.Dispose();
        _collisionPairsToRemove = default;
        _collisionEventQueue.Dispose();
        _collisionEventQueue = default;
        _haveStaticBodiesChangedArr.Dispose();
        _haveStaticBodiesChangedArr = default;

        if (_cachedMeshColliders.IsCreated)
        {
            // Only entries below _nextCachedColliderId are disposed; entries at or past it are
            // treated as never filled.
            var length = _nextCachedColliderId;
            for (int i = 0; i < length; i++)
            {
                ref var elementRef = ref _cachedMeshColliders.ElementRef(i);
                elementRef.Dispose();
                elementRef = default;
            }

            _cachedMeshColliders.Dispose();
            _cachedMeshColliders = default;
        }

        if (_ongoingMeshConstructionJobHandles.IsCreated)
        {
            _ongoingMeshConstructionJobHandles.Dispose();
            _ongoingMeshConstructionJobHandles = default;
        }

        _physicsWorld.Dispose();
        _physicsSimulation.Dispose();
        _currentOwner = null;
        _isDestroying = false;
    }

    /// <summary>
    /// Makes newOwner the controller of the physics world. Handing the same owner in twice fails a
    /// hard assertion. Any previous owner is released first through UnregisterOwner, which resets
    /// the world.
    /// </summary>
    public static void RegisterAsOwner(object newOwner)
    {
        Bounce.BDebug.AssertHard(_currentOwner != newOwner, "Double subscribe as owner of physics world");
        UnregisterOwner(_currentOwner);

        _currentOwner = newOwner;

        // A debug view is spawned only when the instance has none.
        if (Instance._debugView == null)
        {
            Destroy(Instance._debugView);
            Instance._debugView = DebugView.Spawn();
        }
    }

    /// <summary>
    /// Does nothing without an instance, or when owner is not the current owner. Otherwise it
    /// empties the world, swaps in a new simulation and callback set, marks statics dirty and sets
    /// the last written frame to -1. That makes TryGetRigidBodyIdForFrame lookups in Unregister use
    /// -1 until dynamics are written again.
    /// </summary>
    public static void UnregisterOwner(object owner)
    {
        if (!HasInstance)
        {
            return;
        }

        if (_currentOwner != null && owner == _currentOwner)
        {
            _physicsWorld.Reset(0, 0, 0);
            _physicsSimulation?.Dispose();
            _physicsSimulation = CreateSimulation(Instance.PreferHavokPhysics);
            _simCallbacks?.Clear();
            _simCallbacks = new SimulationCallbacks();

            _staticIsDirty = true;
            _currentOwner = null;
            _lastFrameDynamicsWereWritten = -1;
        }
    }

    /// <param name="legacyMaterial">Material to convert</param>
    /// <param name="collider">Collider on which to associate the custom tags with, if any</param>
    /// <param name="enableOnCollisionEvents">Enable sending of collision events</param>
    public static Material ConvertMaterial(PhysicMaterial legacyMaterial, UnityEngine.Object collider,
        bool enableOnCollisionEvents)
    {
        // Builds a Unity Physics material from a legacy one: dynamic friction becomes Friction and
        // bounciness becomes Restitution. Both combine modes are mapped through
        // ConvertMaterialPolicy.
        Material material = new Material();

        if (legacyMaterial == null)
        {
            legacyMaterial = DefaultMaterial;
        }

        material.Friction = legacyMaterial.dynamicFriction;
        material.Restitution = legacyMaterial.bounciness;
        material.FrictionCombinePolicy = ConvertMaterialPolicy(legacyMaterial.frictionCombine, legacyMaterial, collider);
        material.RestitutionCombinePolicy = ConvertMaterialPolicy(legacyMaterial.bounceCombine, legacyMaterial, collider);
        // When collision events are enabled, contacts both collide and raise events; otherwise
        // they only collide.
        material.CollisionResponse = enableOnCollisionEvents ? CollisionResponsePolicy.CollideRaiseCollisionEvents : CollisionResponsePolicy.Collide;

        return material;
    }

    /// <summary>
    /// Maps a legacy combine mode to a Unity Physics policy. Multiply has no direct counterpart, so
    /// it logs a warning against the collider and uses the geometric mean. Any value outside the
    /// four known modes throws.
    /// </summary>
    static Material.CombinePolicy ConvertMaterialPolicy(PhysicMaterialCombine combine,
        PhysicMaterial physMaterial, UnityEngine.Object collider)
    {
        switch (combine)
        {
            // Average maps to the arithmetic mean.
            case PhysicMaterialCombine.Average: return Material.CombinePolicy.ArithmeticMean;
            case PhysicMaterialCombine.Maximum: return Material.CombinePolicy.Maximum;
            case PhysicMaterialCombine.Minimum: return Material.CombinePolicy.Minimum;
            case PhysicMaterialCombine.Multiply:
                string entityName = collider == null ? "Collider" : collider.name;
                Debug.LogWarning(
                    $"{entityName} uses {physMaterial.name}, which specifies non-convertible mode {combine}.",
                    collider);
                return Material.CombinePolicy.GeometricMean;

            default: throw new System.ArgumentOutOfRangeException(nameof(combine), combine, null);
        }
    }

    /// <param name="entity">Packed Entity data to identify the body to work on</param>
    /// <param name="dataPtr">Unsafe pointer to the unmanaged private state</param>
    /// <param name="version">Unpacked version of the entity</param>
    /// <param name="bodyKind">Unpacked body kind</param>
    /// <param name="id1">Unpacked id1/RegistryIndex</param>
    private static unsafe EntityPacking.Kind Unpack(ExtId entity, out void* dataPtr, out byte version, out RegisteredBodyKind bodyKind, out uint id1)
    {
        // The 16-bit value holds the version in the high byte and the body kind in the low byte,
        // the inverse of VersionedBodyKind.
        var kind = EntityPacking.Unpack(entity, out dataPtr, out ushort versionedBodyKind, out id1);
        bodyKind = (RegisteredBodyKind)(byte)(versionedBodyKind & 0xFF);
        version = (byte)(versionedBodyKind >> 8);
        return kind;
    }
    /// <summary>
    /// Packs version into the high byte and kind into the low byte. For example, version 3 with a
    /// kind whose byte value is 1 gives 0x0300 | 0x01 = 0x0301 (769).
    /// </summary>
    private static ushort VersionedBodyKind(byte version, RegisteredBodyKind bodyKind)
        => (ushort) ((version << 8) | (byte)bodyKind);

    /// <summary>
    /// Looks up a body by kind and index alone, returning null when the index is past the end. The
    /// version byte is not compared here.
    /// </summary>
    static BouncePhysicsBody GetRegistered(RegisteredBodyKind bodyKind, uint id1)
    {
        switch (bodyKind)
        {
            case RegisteredBodyKind.Static:
                return id1 < _registeredStatic.Count ? _registeredStatic[(int)id1] : null;
            case RegisteredBodyKind.Dynamic:
                return id1 < _registeredDynamic.Count ? _registeredDynamic[(int)id1] : null;
            default:
                throw new System.Exception($"Invalid physics kind id: {bodyKind}");
        }
    }

    static RegisteredBodyKind GetBodyKind(BouncePhysicsBody body) => body.IsStatic ? RegisteredBodyKind.Static : RegisteredBodyKind.Dynamic;


    /// <summary>
    /// Returns the three parallel collections for a kind, so callers can edit the body list,
    /// versions and root colliders of statics or dynamics through one code path. Unknown kinds
    /// throw.
    /// </summary>
    static void GetBodiesForId(RegisteredBodyKind bodyKind,
        out List<BouncePhysicsBody> bodies, 
        out NativeList<byte> versions,
        out NativeList<PhysicsBlobReference<Unity.Physics.Collider>> rootColliders)
    {
        switch (bodyKind)
        {
            case RegisteredBodyKind.Static:
                bodies = _registeredStatic;
                versions = _registeredStaticVersions;
                rootColliders = _staticsRootColliders;
                break;
            case RegisteredBodyKind.Dynamic:
                bodies = _registeredDynamic;
                versions = _registeredDynamicVersions;
                rootColliders = _dynamicsRootColliders;
                break;
            default:
                throw new System.Exception($"Invalid physics body kind id: {bodyKind}");
        }
    }

    /// <summary>
    /// Allows BouncePhysics to announce the existence of a component,
    /// bypassing a bug where OnDestroy is not called
    /// if a manager is still boostrapping and the object is created and destroyed.
    /// </summary>
    public static void EDITOR_AnnounceBody(BouncePhysicsBody body)
    {
        // Only bodies whose Id is still default are recorded as unregistered.
        if (body.Id == default)
        {
            _unregistered.Add(body);
        }
    }
    /// <summary>
    /// Adds a body at the end of its kind's lists and returns its packed handle. The index is the
    /// count before the add, and the version comes from that slot's counter.
    /// </summary>
    public static unsafe ExtId RegisterBody(BouncePhysicsBody body)
    {
        Bounce.BDebug.Assert(Instance != null, "BouncePhysics not initialized.");

        _unregistered.Remove(body);

        var bodyKind = GetBodyKind(body);
        GetBodiesForId(bodyKind, out List<BouncePhysicsBody> bodies, out NativeList<byte> versions, out NativeList<PhysicsBlobReference<Unity.Physics.Collider>> rootColliders);

        var oldLen = _dynamicTransforms.length;
        // TransformAccessArray does not grow by itself here, so when it is full a larger one is
        // allocated and the transforms are copied over in order to keep indices unchanged. From
        // 2048 used, for example, the new array holds 3096.
        if (bodyKind == RegisteredBodyKind.Dynamic && _dynamicTransforms.length == _dynamicTransforms.capacity)
        {
            TransformAccessArray.Allocate(oldLen + DYNAMIC_GROWTH_RATE, -1, out var newArr);

            for (int i = 0; i < oldLen; i++)
            {
                newArr.Add(_dynamicTransforms[i]);
            }

            _dynamicTransforms.Dispose();
            _dynamicTransforms = newArr;
            Debug.Log("Expanded the dynamic-body transform array to " + _dynamicTransforms.capacity);
        }

        int len = bodies.Count;
        // The new body's index is the count before adding it, so the first body gets index 0.
        var regIndex = (uint) len;

        bodies.Add(body);

        byte newVersion;
        // A slot never used before gets version 0. A reused slot, left over from a swap-back
        // removal, gets its counter plus one, and the byte wraps from 255 back to 0.
        if (bodies.Count > versions.Length)
        {
            newVersion = 0;
            versions.Add(0);
            Bounce.BDebug.Assert(versions.Length == bodies.Count,
                "Assumed that registered could only be at most 1 element longer than version. This was incorrect r={0} v={1}",
                bodies.Count, versions.Length);
        }
        else
        {
            newVersion = ++versions[len];
        }

        var ret = EntityPacking.EntityFromIds(VersionedBodyKind(newVersion, bodyKind), regIndex);

        IntPtr fnPtr = IntPtr.Zero;
        IntPtr dataPtr = IntPtr.Zero;

        // Only dynamic bodies get transforms, per-body state and optional fixed-update hooks;
        // static bodies skip this block.
        if (bodyKind == RegisteredBodyKind.Dynamic)
        {
            // Check for fixed update method. This is a main thread only call.
            var fixedUpdateImpl = body.POI as IBounceFixedUpdate;
            if (fixedUpdateImpl != null)
            {
                var fixedUpdateCreator = new FixedUpdateCreator(ret);
                fixedUpdateImpl.OnRegisterFixedUpdate(ref fixedUpdateCreator);
                if (fixedUpdateCreator.Taken)
                {
                    var fixedUpdateInfo = fixedUpdateCreator.FixedUpdateInfo;

                    var updateDel = fixedUpdateInfo.UpdateFunction;
                    // Compiled function pointers are cached per delegate, so each distinct update
                    // function is compiled by Burst only once.
                    if (!_compiledUpdateFuncs.TryGetValue(updateDel, out var fn))
                    {
                        fn = BurstCompiler.CompileFunctionPointer(updateDel);
                        _compiledUpdateFuncs.Add(updateDel, fn);
                    }
                    fnPtr = fn.Value;

                    if (fixedUpdateInfo.DataSize > 0)
                    {
                        // Private data is allocated 16-byte aligned and zeroed, so the update
                        // function starts from all-zero state. With DataSize of zero no memory is
                        // allocated and the pointer stays null, which makes TryGetPrivateDataPtr
                        // return false.
                        dataPtr = (IntPtr) UnsafeUtility.Malloc(fixedUpdateInfo.DataSize, 16, Allocator.Persistent);
                        UnsafeUtility.MemSet(dataPtr.ToPointer(), 0, fixedUpdateInfo.DataSize);
                    }
                }
                else
                {
                    Debug.LogWarning($"BouncePhysics: {fixedUpdateImpl} was called to set up the fixed update method" +
                                     $" but they didn't call Register on the provided FixedUpdateCreator.");
                }
            }

            Bounce.BDebug.Assert(_dynamicTransforms.isCreated,
                "BouncePhysics has not initialized. Are you definitely in a scene with the manager set up?");
            // The transform and the state are appended at the same index as the body, which the
            // assertion below checks.
            _dynamicTransforms.Add(body.Transform);
            _dynamicState.Add(new DynamicBodyState
            {
                UpdateFunc = fnPtr.ToPointer(),
                DataPtr = dataPtr.ToPointer()
            });

            Bounce.BDebug.Assert(_dynamicTransforms.length == bodies.Count);
            // Uses the plain index overload, since the new handle is not needed to locate the
            // state.
            SetMaxAngularVelocity(len, body.MaxAngularVelocity);
        }

        // A default root collider holds the slot, so the collider list stays the same length as
        // the body list.
        rootColliders.Add(default);
        Bounce.BDebug.Assert(rootColliders.Length > len, "Unexpected root collider array length len={0} regIndex={1}",
            rootColliders.Length, regIndex);
        _staticIsDirty = true;

        return ret;
    }

    /// <summary>
    /// Removes a body from the registry. With andDispose false the body is kept in _unregistered so
    /// it can be registered again; with true it is dropped from that set.
    /// </summary>
    internal static unsafe void Unregister(BouncePhysicsBody body, bool andDispose)
    {
        if (_isDestroying) return;

        if (andDispose)
        {
            _unregistered.Remove(body);
        }
        else
        {
            // Add here in case it was not already added
            // Due to static bodycount being used for serializing world and otherwise being completely automatic.
            _unregistered.Add(body);
        }

       var databin = EntityPacking.Unpack(body.Id, out void* _, out ushort extendedKind, out uint id);
       Bounce.BDebug.Assert(databin == EntityPacking.Kind.Ids);


        // If the body still has a rigid body in the last written world, that entry's ExtId is
        // cleared, so the world no longer resolves to a removed handle. The check on ExtId leaves
        // the entry alone when another body now occupies it.
        if (body.TryGetRigidBodyIdForFrame(_lastFrameDynamicsWereWritten, out var rigidBodyId))
        {
            var bodies = _physicsWorld.DynamicBodies;
            if (rigidBodyId < bodies.Length)
            {
                var body2 = bodies[rigidBodyId];
                if (body2.ExtId == body.Id)
                {
                    body2.ExtId = default;
                    bodies[rigidBodyId] = body2;
                }
            }
        }


       // The kind is the low byte of the packed value, as in Unpack.
       GetBodiesForId((RegisteredBodyKind) (byte)extendedKind, 
           out var list, 
           out var versions, 
           out var colliders);

        var index = (int) id;
        // The parallel lists use swap-back removal at the same index, so the last body moves into
        // the freed slot in every list alike. Versions stay per slot; the freed slot's version is
        // bumped so older handles to it no longer match.
        list.RemoveAtSwapBack(index);
        versions[index]++;
        colliders.RemoveAtSwapBack(index);
        // Dynamic transforms and state get the same swap-back, keeping them aligned with the
        // dynamic body list.
        if ((RegisteredBodyKind) (byte)extendedKind == RegisteredBodyKind.Dynamic)
        {
            _dynamicTransforms.RemoveAtSwapBack(index);
            _dynamicState.RemoveAtSwapBack(index);
            Bounce.BDebug.Assert(_dynamicTransforms.length == list.Count);
        }

        // Skipped when the removed body was the last one, since nothing moved. Example: with five
        // bodies, removing index 1 moves the body at index 4 into slot 1, and both slot 1 and slot
        // 4 get their versions bumped.
        if (index < list.Count)
        {
            var pickable = list[index];
            // The slot it left is bumped too, so its old handle no longer matches.
            versions[list.Count]++;

            // The moved body takes the removed body's kind and index with the slot's current
            // version; its handle is rebuilt from these.
            var newEntity = EntityPacking.EntityFromIds(
                VersionedBodyKind(versions[index], (RegisteredBodyKind) (byte)extendedKind), id);
            // The moved body's entry in the physics world, if that entry still carries its old
            // handle, gets the new one, so contacts and queries in the current world resolve to it
            // at its new index.
            if (pickable.TryGetRigidBodyIdForFrame(_lastFrameDynamicsWereWritten, out var pickableRigidBodyIndex))
            {
                var bodies = _physicsWorld.DynamicBodies;
                if (pickableRigidBodyIndex < bodies.Length)
                {
                    var physicsBody = bodies[pickableRigidBodyIndex];
                    if (physicsBody.ExtId == pickable.Id)
                    {
                        physicsBody.ExtId = newEntity;
                        bodies[pickableRigidBodyIndex] = physicsBody;
                    }
                }
            }

            // The moved body is given its rebuilt handle so later calls pass the new index and
            // version.
            pickable.ApplyUpdatedEntity(newEntity);
        }

        _staticIsDirty = true;
    }

    /// <summary>
    /// Classifies a handle. An Ids handle resolves to a registered body through GetRegistered, a
    /// Pointer handle is a board object whose data pointer comes back through dataPtr, and None is
    /// unknown. Any other kind throws.
    /// </summary>
    private static unsafe TargetKind UnsafeGetTarget(ExtId entity, out void* dataPtr, out BouncePhysicsBody pickable)
    {
        var databin = EntityPacking.Unpack(entity, 
            out dataPtr, 
            out var versionedKind,
            out uint id1);
        switch (databin)
        {
            case EntityPacking.Kind.Ids:
                pickable = GetRegistered((RegisteredBodyKind) (byte)versionedKind, id1);
                return TargetKind.GlobalObject;
            case EntityPacking.Kind.Pointer:
                pickable = null;
                return TargetKind.BoardObject;
            case EntityPacking.Kind.None:
                pickable = null;
                return TargetKind.Unknown;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// True only for Pointer handles; dataPtr is whatever Unpack produced.
    /// </summary>
    public static unsafe bool UnsafeTryGetDataPtr(ExtId entity, out void* dataPtr) => 
        Unpack(entity, out dataPtr, out _, out _, out _) 
        == EntityPacking.Kind.Pointer;

    /// <summary>
    /// Only valid for dynamic Ids handles, which the assertions check; the index part selects the
    /// state entry. The version is not compared.
    /// </summary>
    internal static unsafe void SetMaxAngularVelocity(ExtId id, float maxAngularVelocity)
    {
        var kind = Unpack(id, out void* _, out byte _, out RegisteredBodyKind bodyKind, out uint id1);
        Bounce.BDebug.Assert(kind == EntityPacking.Kind.Ids);
        Bounce.BDebug.Assert(bodyKind == RegisteredBodyKind.Dynamic);
        SetMaxAngularVelocity((int)id1, maxAngularVelocity);
    }

    private static void SetMaxAngularVelocity(int index, float maxAngularVelocity)
    {
        _dynamicState.ElementRef(index).MaxAngularVelocity = maxAngularVelocity;
    }


    internal static unsafe void SetMovePosition(ExtId id, float3 pos)
    {
        var kind = Unpack(id, out void* _, out byte _, out RegisteredBodyKind bodyKind, out uint id1);
        Bounce.BDebug.Assert(kind == EntityPacking.Kind.Ids);
        Bounce.BDebug.Assert(bodyKind == RegisteredBodyKind.Dynamic);
        SetMovePosition((int)id1,
            pos);
    }

    /// <summary>
    /// Stores the target together with a flag, so the state records both the position and that a
    /// move was requested.
    /// </summary>
    private static void SetMovePosition(int index, float3 pos)
    {
        ref var s = ref _dynamicState.ElementRef(index);
        s.MovePositionTarget = pos;
        s.MovePositionSet = true;
    }

    /// <summary>
    /// Returns the unmanaged fixed-update data of a dynamic body. The handle must be an Ids handle
    /// of dynamic kind, its index must be in range, and its version must equal the slot's current
    /// version. It also returns false when the body was registered without data, so the pointer is
    /// null.
    /// </summary>
    private static unsafe bool TryGetPrivateDataPtr(ExtId id, out void* ptr)
    {
        var kind = Unpack(id, out void* _, out var bodyVersion, out var bodyKind, out var id1);
        var index = (int) id1;
        var version = _registeredDynamicVersions;

        if (kind == EntityPacking.Kind.Ids 
            && bodyKind == RegisteredBodyKind.Dynamic 
            && index < version.Length
            && bodyVersion == version[index])
        {
            var arr = _dynamicState;
            ref var dm = ref arr.ElementRef(index);
            ptr = dm.DataPtr;

            return ptr != null;
        }

        ptr = null;
        return false;
    }

    /// <returns>
    /// Null when the entity does not point to a physics body.
    /// Null when the entity type is Static/Dynamic and the pickable won't resolve.
    /// </returns>
    private static unsafe BouncePhysicsBody GetPhysicsBody(ExtId entity)
    {
        // Only Ids handles resolve to a body; Pointer and None handles give null.
        var kind = Unpack(entity, out void* dataPtr, out byte version, out RegisteredBodyKind bodyKind,
            out uint id1);
        return kind == EntityPacking.Kind.Ids ? GetRegistered(bodyKind, id1) : null;
    }
    /// <summary>
    /// Gives the same classification as UnsafeGetTarget without the registry lookup, but maps
    /// unknown kinds to Unknown instead of throwing.
    /// </summary>
    private static unsafe TargetKind GetTarget(ExtId entity)
    {
        var kind = Unpack(entity, out void* dataPtr, out byte version, out RegisteredBodyKind bodyKind, out uint id1);
        switch (kind)
        {
            case EntityPacking.Kind.Ids:
                // A registered body, static or dynamic, is a global object, as UnsafeGetTarget has it.
                return TargetKind.GlobalObject;
            case EntityPacking.Kind.Pointer:
                return TargetKind.BoardObject;
            case EntityPacking.Kind.None:
            default:
                return TargetKind.Unknown;
        }
    }

    /// <summary>
    /// Adds the body to _bodiesWithCollidersToRebuild.
    /// </summary>
    internal static void EnqueueBodyForColliderRebuild(BouncePhysicsBody body)
    {
        _bodiesWithCollidersToRebuild.Add(body);
    }
}
