/*
 * Turns a GameObject's colliders into Unity.Physics collider blobs, builds one root collider from
 * them and derives mass properties, so the object can be registered with BouncePhysics. Awake
 * gathers BounceCollider components and converts Unity colliders, either by walking the hierarchy
 * or from a list handed over at spawn time. It builds one blob per collider in _colliders and sets
 * _rootCollider, partly inside scheduled jobs. Registration waits until Start. Later changes flow
 * through MarkColliderDirty and NoteComponentStateChange into BouncePhysics, which calls
 * RebuildSelectedColliders. OnDestroy waits for the last construction job, then disposes every
 * native container allocated in Awake.
 */
using Bounce;
using Bounce.Unmanaged;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using UnityEngine.Assertions;
using Collider = Unity.Physics.Collider;
using Material = Unity.Physics.Material;
using Math = Unity.Physics.Math;
using SphereCollider = Unity.Physics.SphereCollider;

/// <summary>
/// Native containers are allocated in Awake and released in OnDestroy. OnDestroy can be reached
/// three ways (Unity's destroy, EDITOR_Dispose or the finalizer), and the _disposed flag makes all
/// but the first a no-op.
/// </summary>
[Serializable]
[DisallowMultipleComponent]
public class BouncePhysicsBody : MonoBehaviour {

    #region fields

    // permanent serialized fields
    [HideInInspector, SerializeField] bool _isStatic = false;
    /// <summary>
    /// Defaults to true, but ConvertRigidBody overwrites it with the Rigidbody's isKinematic when
    /// the object has a Rigidbody.
    /// </summary>
    [HideInInspector, SerializeField] bool _isKinematic = true;
    /// <summary>
    /// Awake falls back to this component when the field is null. If the target implements
    /// IBounceCollisionEventReceiver, it becomes the receiver of collision start and end events.
    /// </summary>
    [SerializeField] Component _target = null;
    [SerializeField] BouncePhysicsLayer _physicsLayer = default;
    /// <summary>
    /// Tested per GameObject as a bitmask on its layer: layer 3 gives bit 8. The default ~0 matches
    /// every layer. A body spawned with BouncePhysicsBodySpawnData has this set to 0 in Awake.
    /// </summary>
    [SerializeField] LayerMask _autoConversionFilter = ~0;
    /// <summary>
    /// When set, mesh and convex blobs go through the BouncePhysics mesh collider cache, and
    /// OnDestroy leaves those blobs undisposed.
    /// </summary>
    [SerializeField] bool _useMeshColliderCache = true;
    /// <summary>
    /// When true, SetPhysicsMass takes the component-wise reciprocal of ExplicitInertia instead of
    /// the inertia computed from the collider. For example, (2, 4, 1) gives an inverse inertia of
    /// (0.5, 0.25, 1).
    /// </summary>
    [HideInInspector, SerializeField] public bool UseExplicitInertia = false;
    [HideInInspector, SerializeField] public float3 ExplicitInertia = default;

    // cached component references & state
    Transform _transform;
    /// <summary>
    /// Set on the first OnDestroy pass so the later paths return early. It is also passed to
    /// BouncePhysics.Unregister.
    /// </summary>
    bool _disposed;
    /// <summary>
    /// Fixed in Awake, before colliders are built, because MakeCollider passes
    /// ReceivesOnCollisionEvents into each collider's material.
    /// </summary>
    IBounceCollisionEventReceiver _collisionReceiver;

    // authoring fields
    Component[] _collidersGivenOnSpawnToConvert; // this is set to null once it's used

    // conversion-time internal state
    (BounceCollider, float4x4)[] _colliderComponents; // populated at conversion time

    // runtime representation
    NativeList<BounceColliderInfo> _colliders; // describes the body's shapes. Transient; altered at runtime, discarded at OnDestroy/OnDisable.
    /// <summary>
    /// Runs parallel to _colliders with the same length. MarkColliderDirty sets an entry and
    /// RebuildSelectedColliders clears it while rebuilding that slot.
    /// </summary>
    NativeList<bool> _colliderRequiresRebuild;
    /// <summary>
    /// Element 0 is default when there is no root. With one collider it holds the same blob as
    /// _colliders[0]. With several it holds a compound blob that this body owns and replaces on
    /// each rebuild.
    /// </summary>
    NativeArray<BounceColliderInfo> _rootCollider; // cached root collider; this reference is locally stores this so that locks only have to be obtained in places they're actually modified
    /// <summary>
    /// Used as a set: keys are slot indices and the byte value is never read. The order of its key
    /// array is the order of children in the compound collider.
    /// </summary>
    NativeParallelHashMap<int, byte> _activeColliderIndices; // len either 0 or N; specifies which elements of _colliders are active at the moment

    // state derived from collider
    public float3 LinearVelocity;
    public float3 AngularVelocity;
    public float LinearDamping;

    // state derived from RigidBody
    public float AngularDamping = 0.05f;
    /// <summary>
    /// 1 applies full gravity and 0 none. ConvertRigidBody sets 0 for kinematic bodies and for
    /// Rigidbodies with useGravity off.
    /// </summary>
    public float GravityFactor = 1.0f;

    // state derived from physics mass
    public RigidTransform MassTransform;
    /// <summary>
    /// When there is no Rigidbody and the body is dynamic, ConvertRigidBody reads mass as 1 /
    /// InverseMass: the default 1 gives mass 1, and 0.5 would give mass 2. SetPhysicsMass then
    /// overwrites it with the converted value.
    /// </summary>
    public float InverseMass = 1.0f;
    public float3 InverseInertia;
    public float AngularExpansionFactor;
    /// <summary>
    /// Kept locally so the value survives while the body is unregistered. It is pushed to
    /// BouncePhysics only while an entity exists.
    /// </summary>
    float _maxAngularVelocity;

    // misc internal reference
    Unity.Physics.ExtId _entity;
    /// <summary>
    /// Captured once in ConvertRigidBody from the world rotation and position at Awake time. Later
    /// movement of the Transform does not update it.
    /// </summary>
    internal RigidTransform _staticRigidTransform;
    /// <summary>
    /// Start sets this flag; OnEnable refuses to register until it is true.
    /// </summary>
    bool _hasStarted;
    /// <summary>
    /// Records that OnEnable ran before Start, so Start must replay it.
    /// </summary>
    bool _shouldLateRegister;

    // job dependencies
    JobHandle _lastConstructionJob;

    #endregion fields

    #region properties

    /// <summary>
    /// Reads the Transform's world position on every access; it is not cached.
    /// </summary>
    public float3 Position => _transform.position;
    public Transform Transform => _transform;
    public Unity.Physics.ExtId Id => _entity;
    public Component POI => _target;

    /// <summary>
    /// The setter only stores the flag. Mass properties and the registered body are not recomputed
    /// here.
    /// </summary>
    public bool IsKinematic {
        get => _isKinematic;
        set {
            _isKinematic = value;
        }
    }

    public bool IsStatic {
        get => _isStatic;
        set {
            _isStatic = value;
        }
    }
    public BouncePhysicsLayer PhysicsLayer => _physicsLayer;

    /// <summary>
    /// The OnBounceCollision* forwarders need this to be true, since they call the receiver
    /// directly.
    /// </summary>
    internal bool ReceivesOnCollisionEvents => _collisionReceiver != null;

    public float3 CenterOfMass => MassTransform.pos;
    public quaternion InertiaOrientation => MassTransform.rot;

    /// <summary>
    /// Setting this while registered forwards the value to BouncePhysics at once. While
    /// unregistered the value is only stored.
    /// </summary>
    public float MaxAngularVelocity {
        get => _maxAngularVelocity;
        set {
            _maxAngularVelocity = value;
            if (_entity != Unity.Physics.ExtId.Null)
                BouncePhysics.SetMaxAngularVelocity(_entity, _maxAngularVelocity);
        }
    }

    /// <summary>
    /// Single-slot cache of the rigid body index, valid only for the frame id stored next to it.
    /// </summary>
    int _singleFrameRigidBodyIndex;
    int _frameWhichRigidBodyWasValidOn;

    #endregion properties

    #region setup

    /// <summary>
    /// Adds the body to the parent's GameObject and stores the layer and filter on it. The filter
    /// default -1 sets every bit, matching all layers.
    /// </summary>
    public static BouncePhysicsBody Spawn(Transform parent, BouncePhysicsLayer physicsLayer, int autoConversionFilter = -1/*all*/) {
        var child = parent.gameObject.AddComponent<BouncePhysicsBody>();
        child._autoConversionFilter = autoConversionFilter;
        child._physicsLayer = physicsLayer;
        child._isStatic = false;
        return child;
    }

    /// <summary>
    /// The spawn data component is added before the body because the body's Awake looks for it and
    /// copies the layer, collider list and point of interest from it.
    /// </summary>
    public static BouncePhysicsBody Spawn(Transform parent, Component pointOfInterest, BouncePhysicsLayer physicsLayer, params Component[] collidersToConvert) {
        var spawnData = parent.gameObject.AddComponent<BouncePhysicsBodySpawnData>();
        spawnData.PhysicsLayer = physicsLayer;
        spawnData.CollidersGivenOnSpawnToConvert = collidersToConvert;
        spawnData.POI = pointOfInterest;
        return parent.gameObject.AddComponent<BouncePhysicsBody>();
    }

    /// <summary>
    /// Runs in a fixed order: allocate containers, take over spawn data, pick the collision
    /// receiver, convert colliders, then schedule the mass computation after collider construction.
    /// </summary>
    void Awake() {
        _transform = transform;
        _target = _target == null ? this : _target;
        _colliders = new NativeList<BounceColliderInfo>(1, Allocator.Persistent);
        _colliderRequiresRebuild = new NativeList<bool>(1, Allocator.Persistent);
        _rootCollider = new NativeArray<BounceColliderInfo>(1, Allocator.Persistent);
        // Starts with no root blob, so the disposal and mass code see IsCreated false until a
        // collider is built.
        _rootCollider[0] = default;
        _activeColliderIndices = new NativeParallelHashMap<int, byte>(1, Allocator.Persistent);

        // see if this was a runtime spawn
        var spawned = _transform.GetComponent<BouncePhysicsBodySpawnData>();
        if (spawned != null) {
            // Zeroing the filter means a spawned body never converts Unity colliders by layer.
            // Only the listed components are used when a list was given.
            _autoConversionFilter = default;
            _physicsLayer = spawned.PhysicsLayer;
            _isStatic = false;
            _collidersGivenOnSpawnToConvert = spawned.CollidersGivenOnSpawnToConvert;
            _target = spawned.POI;

            // The values have already been copied, so the helper component can go.
            Destroy(spawned);
        }

        _collisionReceiver = _target as IBounceCollisionEventReceiver;

        // convert the colliders & schedule the construction of the root collider & rigidbody state
        var needsJob = ConvertColliders(out var conversionJh);
        _lastConstructionJob = ConvertRigidBody(needsJob, conversionJh);

        // announce this object for physics editor purposes
        BouncePhysics.EDITOR_AnnounceBody(this);
    }

    /// <summary>
    /// Unity runs OnEnable before Start, so an enable that was deferred is replayed here.
    /// </summary>
    void Start() {
        _hasStarted = true;
        if (_shouldLateRegister)
            OnEnable();
    }

    /// <summary>
    /// Before Start this only sets _shouldLateRegister. After Start it registers with BouncePhysics
    /// and queues a collider rebuild, which NoteComponentStateChange only does once _entity is set.
    /// </summary>
    void OnEnable() {
        if (_hasStarted) {
            _shouldLateRegister = false;
            Bounce.BDebug.Assert(_entity == default);
            _entity = BouncePhysics.RegisterBody(this);
            NoteComponentStateChange();
        } else {
            _shouldLateRegister = true;
        }
    }

    /// <summary>
    /// Resets _entity so later calls such as MovePosition and MaxAngularVelocity become no-ops.
    /// </summary>
    void OnDisable() {
        if (_entity != default) {
            BouncePhysics.Unregister(this, _disposed);
            _entity = default; // make sure this isn't living elsewhere during gameobject deletion
        }
        // Cancels a deferred registration if the body is disabled before Start.
        _shouldLateRegister = false;
    }

    void OnDestroy() {
        if (_disposed)
            return;
        _disposed = true;

        // make sure our collider is done with its construction jobs
        _lastConstructionJob.Complete();

        // Unregisters from BouncePhysics with _disposed already true.
        OnDisable();

        // dispose the colliders on the colliders this unit owns
        if (_colliderComponents != null) {
            // Each collider component registered in MakeCollider is unregistered here.
            for (int i = _colliderComponents.Length, j = 0; j < i; j++) {
                _colliderComponents[j].Item1.Unregister();
            }
        }

        // Only a compound root is owned by the root slot. A single-collider root shares its blob
        // with _colliders[0], which the loop below disposes.
        if (_rootCollider[0].Type == ColliderType.Compound) {
            if (_rootCollider[0].Collider.IsCreated) {
                _rootCollider[0].Collider.Dispose();
                _rootCollider[0] = default;
            }
        } 
        _rootCollider.Dispose();
        _rootCollider = default;

        // Empty slots, such as a mesh whose job never produced a blob, are skipped.
        for (int i = 0; i < _colliders.Length; i++) {
            if (!_colliders[i].Collider.IsCreated)
                continue;
            var colliderType = _colliders[i].Type;
            // When the mesh cache is enabled, mesh and convex blobs come from
            // DispatchMakeOrAcquireMeshColliderJob and are not disposed here. Every other type is.
            if (!_useMeshColliderCache || (colliderType != ColliderType.Mesh && colliderType != ColliderType.Convex)) {
                _colliders[i].Collider.Dispose();
            }
        }
        _colliders.Dispose();
        _colliders = default;
        _colliderRequiresRebuild.Dispose();
        _colliderRequiresRebuild = default;
        _activeColliderIndices.Dispose();
        _activeColliderIndices = default;
    }

    /// <summary>
    /// Lets editor code release native memory without destroying the component.
    /// </summary>
    public void EDITOR_Dispose() => OnDestroy();
    /// <summary>
    /// Calls OnDestroy; the _disposed check makes this a no-op if Unity already destroyed the
    /// component.
    /// </summary>
    ~BouncePhysicsBody() {
        // annoying quirk: if the game object gets deleted, destructors are not called
        // until the reference to the monobehaviour is set to null program-wide
        OnDestroy();
    }

    /// <summary>
    /// Carries spawn arguments into Awake. Awake copies the fields and then destroys this
    /// component.
    /// </summary>
    public class BouncePhysicsBodySpawnData : MonoBehaviour {
        public BouncePhysicsLayer PhysicsLayer;
        public Component[] CollidersGivenOnSpawnToConvert;
        public Component POI;
    }

    #endregion setup

    #region apis
    /// <summary>
    /// Calls the receiver without a null check. If ReceivesOnCollisionEvents is false, this throws.
    /// </summary>
    public void OnBounceCollisionStart(BouncePhysicsBody other) => _collisionReceiver.OnBounceCollisionStart(this, other);

    public void OnBounceCollisionEnd(BouncePhysicsBody other) => _collisionReceiver.OnBounceCollisionEnd(this, other);

    /// <summary>
    /// Does nothing while the body is unregistered, that is before Start or after OnDisable.
    /// </summary>
    public void MovePosition(float3 targetPos) {
        // note that even after its disposed, it will still appear to the users has present
        // we perform this check to indicate to the user this was a useless concept
        // DONT REMOVE
        if (_entity != Unity.Physics.ExtId.Null)
            BouncePhysics.SetMovePosition(_entity, targetPos);
    }

    /// <summary>
    /// Stores an index together with the frame it belongs to, so TryGetRigidBodyIdForFrame can
    /// answer without a lookup elsewhere.
    /// </summary>
    internal void RecordRigidBodyId(int rigidBodyIndex, int frameId) {
        _singleFrameRigidBodyIndex = rigidBodyIndex;
        _frameWhichRigidBodyWasValidOn = frameId;
    }

    /// <summary>
    /// After RecordRigidBodyId(5, 10), a query for frame 10 returns true with 5. A query for frame
    /// 11 returns false with -1.
    /// </summary>
    internal bool TryGetRigidBodyIdForFrame(int frameId, out int rigidBodyIndex) {
        // if this is from the same frame, return the cached result without fetching the nativehashmap
        if (_frameWhichRigidBodyWasValidOn == frameId) {
            rigidBodyIndex = _singleFrameRigidBodyIndex;
            return true;
        } else {
            rigidBodyIndex = -1;
            return false;
        }
    }

    /// <summary>
    /// Stores the new filter and marks every collider for rebuild. ReplaceGeometry writes the
    /// filter into each blob, or passes it to the mesh job, on the next RebuildSelectedColliders.
    /// </summary>
    public void ReplacePhysicsLayer(BouncePhysicsLayer newLayer) {
        _physicsLayer = newLayer;
        for (int i = _colliderComponents.Length, j = 0; j < i; j++) {
            _colliderComponents[j].Item1.RequestColliderRebuild();
        }
    }

    /// <summary>
    /// Only _target changes. The collision receiver chosen in Awake stays as it was.
    /// </summary>
    public void ReplacePOI(Component component) => _target = component;

    /// <summary>
    /// Returns false after OnDestroy has disposed the array, and also while no root blob exists,
    /// for example when no collider is active.
    /// </summary>
    internal bool TryGetInternalRootCollider(out PhysicsBlobReference<Collider> col) {
        if (_rootCollider.IsCreated) {
            col = _rootCollider[0].Collider;
            return col.IsCreated;
        } else {
            col = default;
            return false;
        }
    }

    /// <summary>
    /// The index must be a valid slot; only the NativeList's own bounds checking guards it.
    /// </summary>
    internal bool TryGetInternalColliderByIndex(int index, out PhysicsBlobReference<Collider> collider) {
        collider = _colliders[index].Collider;
        return collider.IsCreated;
    }

    /// <summary>
    /// Lets BouncePhysics replace the handle this body reports as Id.
    /// </summary>
    internal void ApplyUpdatedEntity(Unity.Physics.ExtId entity) => _entity = entity;
    #endregion apis

    #region conversion

    /// <summary>
    /// Must run after ConvertColliders. With a Rigidbody it copies velocity, damping, gravity and
    /// mass, computes mass properties (directly or in a job after collider construction), then
    /// destroys the Rigidbody. Without one, a kinematic body gets zeroed damping and gravity and
    /// kinematic unit-sphere mass properties. A dynamic body gets mass 1 / InverseMass.
    /// </summary>
    JobHandle ConvertRigidBody(bool hasConstructionJob, JobHandle dependsOn) {
        // assumes conversion collider has been done

        // cache the static RigidTransform to avoid doing LocalToWorld calculation every frame in BouncePhysics.cs
        var t = transform;
        // Only rotation and position are kept; scale is not part of a RigidTransform.
        _staticRigidTransform = new RigidTransform(t.rotation, t.position);

        // convert the rigidbody
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (rigidbody != null) { // with a rigidbody
            {
                var dependency = dependsOn;
                LinearVelocity = 0;
                AngularVelocity = 0;
                if (rigidbody.isKinematic) {
                    LinearDamping = 0;
                    AngularDamping = 0;
                    GravityFactor = 0;
                } else {
                    LinearDamping = rigidbody.drag;
                    AngularDamping = rigidbody.angularDrag;
                    GravityFactor = rigidbody.useGravity ? 1 : 0;
                }

                _isKinematic = rigidbody.isKinematic; // if the unity side body is kinematic, override the isKinematic member

                if (hasConstructionJob) {
                    // The job must wait for collider construction because SetPhysicsMass reads the
                    // root collider's mass properties.
                    dependency = SetMassPropJob.Create(this, rigidbody.mass, rigidbody.isKinematic, false, _rootCollider).Schedule(dependsOn);
                } else {
                    SetPhysicsMass(this, _rootCollider, rigidbody.isKinematic, _isStatic, rigidbody.mass);
                }

                // Destroy is not allowed outside play mode, so edit-time conversion removes the
                // Rigidbody with DestroyImmediate.
                if (!Application.isPlaying)
                    DestroyImmediate(rigidbody);
                else
                    Destroy(rigidbody);

                return dependency;
            }
        } else { // without a rigidbody
            if (_isKinematic) {
                GravityFactor = AngularDamping = LinearDamping = 0;
                // A default NativeArray has length 0, so SetPhysicsMass falls back to
                // MassProperties.UnitSphere.
                SetPhysicsMass(this, default, true, _isStatic, 0);
                return dependsOn;
            } else if (hasConstructionJob) {
                return SetMassPropJob.Create(this, 1 / InverseMass, _isKinematic, _isStatic, _rootCollider).Schedule(dependsOn);
            } else {
                SetPhysicsMass(this, _rootCollider, _isKinematic, _isStatic, 1 / InverseMass);
                return dependsOn;
            }
        }
    }

    /// <summary>
    /// Recursively collects colliders with their transform relative to the body. BounceColliders
    /// are always taken. Unity colliders are converted only on layers in the filter, with the
    /// originals destroyed. The walk does not descend into children that have their own
    /// BouncePhysicsBody.
    /// </summary>
    static void WalkForConvertableColliders(Transform transform, List<(BounceCollider, float4x4)> colliders, LayerMask autoConversionFilter, float4x4 transformFromBody) {
        AddBounceColliders(transform, colliders, transformFromBody);

        // if this object is on a valid layer for the default conversion, then use the default deserialization schemes
        if ((1 << transform.gameObject.layer & autoConversionFilter) != 0) {
            ConvertAndAddColliderComponents(transform.GetComponents<UnityEngine.Collider>(), colliders, transformFromBody, destroyOriginals: true);
        }

        // search in children
        for (int i = 0, childCount = transform.childCount; i < childCount; i++) {
            var child = transform.GetChild(i);
            if (!child.GetComponent<BouncePhysicsBody>()) {
                // The child's transform is concatenated onto the parent's, so each level carries
                // its transform relative to the body.
                WalkForConvertableColliders(child, colliders, autoConversionFilter, math.mul(transformFromBody, GetTransformWithScaleForcedToBeUniform(child)));
            }
        }
    }

    /// <summary>
    /// Replaces scale with its largest component, so (1, 2, 0.5) becomes a uniform 2.
    /// </summary>
    static float4x4 GetTransformWithScaleForcedToBeUniform(Transform transform) {
        return float4x4.TRS(transform.localPosition, transform.localRotation, math.cmax(transform.localScale));
    }

    static void AddBounceColliders(Transform transform, List<(BounceCollider, float4x4)> colliders, float4x4 transformFromBody) {
        var srcColliders = transform.GetComponents<BounceCollider>();
        for (int i = srcColliders.Length, j = 0; j < i; j++) {
            colliders.Add((srcColliders[j], transformFromBody));
        }
    }

    /// <summary>
    /// Converts each Unity collider. Failures, such as a null or unreadable mesh, are logged and
    /// the collider is skipped rather than aborting the whole conversion.
    /// </summary>
    static void ConvertAndAddColliderComponents(UnityEngine.Collider[] src, List<(BounceCollider, float4x4)> dst, float4x4 transformFromBody, bool destroyOriginals) {
        for (int i = src.Length, j = 0; j < i; j++) {
            var errCode = TryConvertColliderComponent(src[j], destroyOriginals, out var convertedCollider);
            if (errCode == ColliderConvertResult.Success) {
                dst.Add((convertedCollider, transformFromBody));
            } else {
                Debug.LogWarning($"TryConvertColliderComponent failed on {src[j]} with errCode={errCode}");
            }
        }
    }

    public enum ColliderConvertResult {
        Success,
        NullMesh,
        MeshNotReadable
    }

    /// <summary>
    /// Unity collider types other than box, capsule, sphere and mesh throw NotImplementedException.
    /// </summary>
    static ColliderConvertResult TryConvertColliderComponent(UnityEngine.Collider collider, bool destroyOriginal, out BounceCollider convertedCollider) {
        switch (collider) {
            case UnityEngine.BoxCollider box:
                return BounceBoxCollider.TryConvertFrom(box, destroyOriginal, out convertedCollider);
            case UnityEngine.CapsuleCollider capsule:
                return BounceCapsuleCollider.TryConvertFrom(capsule, destroyOriginal, out convertedCollider);
            case UnityEngine.SphereCollider sphere:
                return BounceSphereCollider.TryConvertFrom(sphere, destroyOriginal, out convertedCollider);
            case UnityEngine.MeshCollider mesh:
                return BounceMeshCollider.TryConvertFrom(mesh, destroyOriginal, out convertedCollider);

            default:
                throw new NotImplementedException("BouncePhysicsBody does not yet support " + collider.GetType().FullName + " colliders");
        }
    }

    /// <summary>
    /// Runs the hierarchy walk so Unity colliders are converted in the editor. If a Rigidbody
    /// exists, its conversion runs synchronously (no construction job) and the returned handle is
    /// completed at once.
    /// </summary>
    public void ConvertCollidersForEditor() {
        var myList = new List<(BounceCollider, float4x4)>();
        WalkForConvertableColliders(transform, myList, _autoConversionFilter, float4x4.identity);
        if (GetComponent<Rigidbody>()) {
            ConvertRigidBody(false, default).Complete();
        }
    }

    (BounceCollider, float4x4)[] ConvertAndGatherColliders() {
        // With no spawn list, the whole hierarchy is walked. Otherwise only the listed components
        // are used: BounceColliders must report HasRequirements, and any other entry is cast to
        // UnityEngine.Collider.
        var myList = new List<(BounceCollider, float4x4)>();
        if (_collidersGivenOnSpawnToConvert == null) {
            WalkForConvertableColliders(_transform, myList, _autoConversionFilter, float4x4.identity);
        } else {
            for (int i = _collidersGivenOnSpawnToConvert.Length, j = 0; j < i; j++) {
                var comp = _collidersGivenOnSpawnToConvert[j];
                var relativeToMe = BouncePhysics.Helpers.FlattenTransform(transform, comp.transform, false);
                if (comp is BounceCollider collidr) {
                    if (collidr.HasRequirements)
                        myList.Add((collidr, relativeToMe));
                } else {
                    // The cast throws if a listed component is neither a BounceCollider nor a
                    // Unity collider.
                    var errCode = TryConvertColliderComponent((UnityEngine.Collider)comp, true, out var col);
                    if (errCode == ColliderConvertResult.Success) {
                        myList.Add((col, relativeToMe));
                    } else {
                        Debug.LogWarning($"TryConvertColliderComponent failed on {comp} with errCode={errCode}");
                    }
                }
            }
            // Clearing the list drops the component references and keeps a later call from reusing
            // it.
            _collidersGivenOnSpawnToConvert = null; // GC
        }
        return myList.ToArray();
    }

    /// <summary>Converts all BounceColliders into a threadsafe set of colliders. Results are stored internally</summary>
    /// <returns>True if it is required to construct the root collider, false if the job is cheap to execute</returns>
    bool ConvertColliders(out JobHandle conversionJh) {
        // for simplicity all objects can be stored in a single book keeping array even if it's length one
        var gatheredColliders = ConvertAndGatherColliders();
        // Active slots are recorded before any blob is built, so a compound root built from them
        // includes only components that were active at Awake.
        int len = gatheredColliders.Length;
        _colliderComponents = gatheredColliders;
        for (int i = 0; i < len; i++) {
            if (_colliderComponents[i].Item1.isActiveAndEnabled) {
                _activeColliderIndices[i] = 1;
            }
        }
        // ClearMemory leaves every slot as a default info with no blob and every rebuild flag
        // false.
        _colliders.Resize(len, NativeArrayOptions.ClearMemory);
        _colliderRequiresRebuild.Resize(len, NativeArrayOptions.ClearMemory);

        // Zero colliders means no root and no job. One collider makes that collider the root. Two
        // or more always build a compound root in a job.
        switch (len) {
            case 0:
                _rootCollider[0] = default;
                conversionJh = default;
                return false;
            case 1: {
                    var singleCollider = gatheredColliders[0].Item1;
                    // Returns true only for mesh colliders, whose blob is produced by a job.
                    var requiresConstructionConstructJob = MakeCollider(singleCollider, _colliders, 0, out conversionJh);
                    // The root is set by a job whenever the single collider is built
                    // asynchronously. Otherwise it is copied at once, even if the
                    // collider is inactive.
                    if (requiresConstructionConstructJob) {
                        conversionJh = SetRoot.Create(_rootCollider, _colliders).Schedule(conversionJh);
                    } else {
                        _rootCollider[0] = _colliders[0];
                    }
                    return requiresConstructionConstructJob;
                }
            default:
                // With several colliders the compound build always runs as a job, so the result is
                // reported as job-dependent.
                conversionJh = MakeColliders(gatheredColliders);
                return true;
        }
    }

    /// <summary>
    /// Schedules the ephemeral conversion job for making a single collider; the colliders which may be stored in the collidersContainer afterwards
    /// will use temp memory, and should be made permanent within a frame
    /// </summary>
    bool MakeCollider(BounceCollider collider, NativeArray<BounceColliderInfo> colliders, int index, out JobHandle jobHandle) {
        // so schedule the job that creates the collider
        jobHandle = default;
        // Registers the component with this body under its slot index before its blob is created.
        collider.Register(this, index);

        switch (collider) {
            case BounceBoxCollider box:
                var geom = box.ToGeometry();
                // Primitive shapes are created synchronously from the component's geometry, the
                // body's layer filter and a converted material. These cases return false.
                colliders[index] = new BounceColliderInfo(Unity.Physics.BoxCollider.Create(geom, _physicsLayer, BouncePhysics.ConvertMaterial(collider.SharedMaterial, collider, ReceivesOnCollisionEvents)));

                return false;
            case BounceCapsuleCollider capsule: {
                    var geom2 = capsule.ToGeometry();
                    colliders[index] = new BounceColliderInfo(Unity.Physics.CapsuleCollider.Create(geom2, _physicsLayer, BouncePhysics.ConvertMaterial(collider.SharedMaterial, collider, ReceivesOnCollisionEvents)));
                    return false;
                }
            case BounceCylinderCollider cyl: {
                    var geom2 = cyl.ToGeometry();
                    colliders[index] = new BounceColliderInfo(CylinderCollider.Create(geom2, _physicsLayer, BouncePhysics.ConvertMaterial(collider.SharedMaterial, collider, ReceivesOnCollisionEvents)));
                    return false;
                }
            case BounceSphereCollider sphere: {
                    var geom2 = sphere.ToGeometry();
                    colliders[index] = new BounceColliderInfo(SphereCollider.Create(geom2, _physicsLayer, BouncePhysics.ConvertMaterial(collider.SharedMaterial, collider, ReceivesOnCollisionEvents)));
                    return false;
                }
            case BounceMeshCollider mesh: {
                    var mat = BouncePhysics.ConvertMaterial(collider.SharedMaterial, collider, ReceivesOnCollisionEvents);
                    // The mesh job writes its blob into the body's _colliders at the given index,
                    // using the cache when _useMeshColliderCache is set. The caller must chain on
                    // the returned handle before reading that slot.
                    jobHandle = BouncePhysics.DispatchMakeOrAcquireMeshColliderJob(_useMeshColliderCache, mesh, _physicsLayer, mat, _colliders, index, default);
                    return true;
                }

            default:
                throw new NotImplementedException("BouncePhysicsBody does not yet support " + collider.GetType().FullName + " colliders");
        }
    }

    /// <summary>
    /// Primitive blobs are edited in place: only geometry and filter are rewritten, and the
    /// material stays as created. The blob's stored type must match the component's type. Mesh
    /// colliders are dispatched again after dependsOn, and only they report that the root needs
    /// rebuilding.
    /// </summary>
    bool ReplaceGeometry(BounceCollider col, int index, JobHandle dependsOn, out JobHandle rebuildJh) {
        col.Register(this, index);
        Unity.Physics.Material mat;

        switch (col) {
            case BounceBoxCollider box: {
                    _colliders[index].Collider.GetAsBox().Value.Geometry = box.ToGeometry();
                    _colliders[index].Collider.GetAsBox().Value.Filter = _physicsLayer;
                    rebuildJh = dependsOn;
                    return false;
                }
            case BounceCapsuleCollider capsule: {
                    _colliders[index].Collider.GetAsCapsule().Value.Geometry = capsule.ToGeometry();
                    _colliders[index].Collider.GetAsCapsule().Value.Filter = _physicsLayer;
                    rebuildJh = dependsOn;
                    return false;
                }
            case BounceCylinderCollider cyl: {
                    _colliders[index].Collider.GetAsCylinder().Value.Geometry = cyl.ToGeometry();
                    _colliders[index].Collider.GetAsCylinder().Value.Filter = _physicsLayer;
                    rebuildJh = dependsOn;
                    return false;
                }
            case BounceSphereCollider sphere: {
                    _colliders[index].Collider.GetAsSphere().Value.Geometry = sphere.ToGeometry();
                    _colliders[index].Collider.GetAsSphere().Value.Filter = _physicsLayer;
                    rebuildJh = dependsOn;
                    return false;
                }
            case BounceMeshCollider mesh: {
                    mat = BouncePhysics.ConvertMaterial(col.SharedMaterial, col, ReceivesOnCollisionEvents);
                    rebuildJh = BouncePhysics.DispatchMakeOrAcquireMeshColliderJob(_useMeshColliderCache, mesh, _physicsLayer, mat, _colliders, index, dependsOn);
                    return true;
                }

            default:
                throw new NotImplementedException("BouncePhysicsBody does not yet support replacing geometry of " + col.GetType().FullName + " colliders");
        }
    }

    /// <summary>
    /// Builds every slot's blob and each child's transform relative to the body, then schedules the
    /// compound root build after any mesh jobs.
    /// </summary>
    JobHandle MakeColliders((BounceCollider, float4x4)[] colliders) {
        var len = colliders.Length;
        // the transform stores the *Compound from child*
        // so ensure it's Inverse*First->Body * Child->First
        var transforms = new NativeArray<RigidTransform>(len, Allocator.TempJob);
        JobHandle dependsOn = default(JobHandle);

        for (int i = 0; i < len; i++) {
            var col = colliders[i].Item1;
            transforms[i] = GetCompoundFromChild(col.transform, this.transform);
            if (MakeCollider(col, _colliders, i, out var dependency)) {
                dependsOn = JobHandle.CombineDependencies(dependsOn, dependency);
            }
        }

        // Takes a snapshot of the keys as they are now. Later changes to the active set need a
        // rebuild to take effect.
        var activeIndices = _activeColliderIndices.GetKeyArray(Allocator.TempJob);
        var activeColliderBlobs = new NativeList<CompoundCollider.ColliderBlobInstance>(4, Allocator.TempJob); // is written to by MakeCompoundColliderAndSetAsRoot continuously 

        // The temporary containers are released with deferred disposal tied to this handle, so
        // they stay valid while the job runs.
        dependsOn = MakeCompoundColliderAndSetAsRoot.Create(_rootCollider, activeIndices, _colliders, transforms, activeColliderBlobs).Schedule(dependsOn);

        // these containers are only used by the job; dispose of them once it has completed
        activeColliderBlobs.Dispose(dependsOn);
        transforms.Dispose(dependsOn);
        activeIndices.Dispose(dependsOn);

        return dependsOn;
    }

    // this function assumes that the method has been called within the same frame of physics
    internal void NoteComponentStateChange() {
        // Enqueues the body at most once per rebuild frame token, and only while registered. With
        // token 7, the first call enqueues and later calls during token 7 do nothing. The first
        // call after the token changes enqueues again.
        var markToken = BouncePhysics._colliderRebuildFrame;
        if (_entity != default && _lastFrameMarkedDirty != markToken) {
            // if this is the first time we're marking it dirty, add it to the list of object to update
            _lastFrameMarkedDirty = markToken;
            BouncePhysics.EnqueueBodyForColliderRebuild(this);
        }
    }

    // this very lazy frame system means that this function can be called multiple times per frame without having to iterate all BounceColliders
    int _lastFrameMarkedDirty = -1;

    // this function indicates that the collider which is referenced has specifically changed
    internal void MarkColliderDirty(int colliderId) {
        // Flags one slot for ReplaceGeometry, then enqueues the body for the next rebuild.
        _colliderRequiresRebuild[colliderId] = true;
        NoteComponentStateChange();
    }

    /// <summary>
    /// Returns true when a construction job was scheduled. For the compound case that job is also
    /// kept as _lastConstructionJob. rootCollider is default only when there are no colliders.
    /// </summary>
    internal bool RebuildSelectedColliders(JobHandle dependsOn, out JobHandle constructionJob, out NativeArray<BounceColliderInfo> rootCollider) {
        BDebug.Assert(!_disposed, "BouncePhysicsBody already disposed");
        // Earlier construction must finish before slots and the root are rewritten.
        _lastConstructionJob.Complete();

        int len = _colliders.Length;

        // no colliders -> nothing to evaluate
        if (len == 0) {
            constructionJob = default;
            // this array is only used at body spawning when len == 0
            // so we don't actually need the root collider in this circumstance
            rootCollider = default;
            return false;
        }

        rootCollider = _rootCollider;

        // on replace geometry
        var requiresMakeRootCollider = false;

        // evaluate collider enabled states
        {
            // The active set is recomputed from scratch on every rebuild.
            _activeColliderIndices.Clear(); // clear activity data

            for (int i = 0; i < len; i++) {
                var collider = _colliderComponents[i].Item1;
                // evaluate geometry replacement
                if (_colliderRequiresRebuild[i]) {
                    BDebug.Assert(collider.CanRebuild, $"Collider is {collider.GetType()} but it's CanRebuild field was set to false");

                    _colliderRequiresRebuild[i] = false;
                    // if the geometry changes, but the body is still enabled, we'll need to define a root collider here
                    if (ReplaceGeometry(collider, i, dependsOn, out dependsOn)) {
                        requiresMakeRootCollider = true;
                    }
                }

                // mark active if enabled
                if (collider.isActiveAndEnabled) {
                    _activeColliderIndices[i] = 1;
                }
            }
        }

        // single collider and no new geometry -> nothing to evaluate still
        if (len == 1) {
            // With one collider, a mesh rebuild needs a job to copy the new blob into the root.
            // Otherwise the root is set at once: the collider if it is active, or default if not.
            if (requiresMakeRootCollider) {
                constructionJob = SetRoot.Create(_rootCollider, _colliders).Schedule(dependsOn);
                return true;
            } else {
                _rootCollider[0] = _colliderComponents[0].Item1.isActiveAndEnabled ? _colliders[0] : default;
                constructionJob = default;
                return false;
            }
        }

        // more than one collider -> evaluate new root geometry
        {
            // gather reference settings
            var compoundColliderRefs = new NativeArray<RigidTransform>(len, Allocator.TempJob);
            // Child transforms are recomputed from the current world Transforms, so moved child
            // objects are picked up.
            for (int i = 0; i < len; i++) {
                var collider = _colliderComponents[i].Item1;
                compoundColliderRefs[i] = GetCompoundFromChild(collider.transform, transform);
            }
            var activeIndices = _activeColliderIndices.GetKeyArray(Allocator.TempJob);
            var activeColliderBlobs = new NativeList<CompoundCollider.ColliderBlobInstance>(4, Allocator.TempJob); // populated by MakeCompoundColliderAndSetAsRoot

            // With two or more colliders, a new compound root is built on every rebuild, even if
            // only enabled states changed.
            constructionJob = MakeCompoundColliderAndSetAsRoot.Create(_rootCollider, activeIndices, _colliders, compoundColliderRefs, activeColliderBlobs).Schedule(dependsOn);
            activeColliderBlobs.Dispose(constructionJob);
            compoundColliderRefs.Dispose(constructionJob);
            activeIndices.Dispose(constructionJob);

            _lastConstructionJob = constructionJob;
            return true;
        }
    }

    /// <summary>
    /// Returns the shape's pose in the body's space as inverse(bodyToWorld) times shapeToWorld,
    /// with scale discarded. Body at (5,0,0) and shape at (1,2,0), both unrotated, gives a position
    /// of (-4,2,0).
    /// </summary>
    public static Unity.Mathematics.RigidTransform GetCompoundFromChild(Transform shape, Transform body) {

        RigidTransform bodyToWorld;
        {
            float4x4 m = body.transform.localToWorldMatrix;
            bodyToWorld = Math.DecomposeRigidBodyTransform(ref m);
        }

        RigidTransform shapeToWorld;
        {
            float4x4 m = shape.transform.localToWorldMatrix;
            shapeToWorld = Math.DecomposeRigidBodyTransform(ref m);
        }

        return math.mul(math.inverse(bodyToWorld), shapeToWorld);
    }

    #region job structs

    /// <summary>
    /// Adds the active slots' blobs as children in key-array order and disposes the previous root
    /// blob if one exists. It then stores a new compound, or default when no slot is active.
    /// </summary>
    [BurstCompile]
    struct MakeCompoundColliderAndSetAsRoot : IJob {
        NativeArray<BounceColliderInfo> _colliders;
        NativeArray<int> _activeIndicies;
        NativeArray<BounceColliderInfo> _rootCollider;
        NativeArray<RigidTransform> _transforms;
        NativeList<CompoundCollider.ColliderBlobInstance> _children;

        public static MakeCompoundColliderAndSetAsRoot Create(NativeArray<BounceColliderInfo> rootCollider, NativeArray<int> activeIndicies, NativeArray<BounceColliderInfo> colliders, NativeArray<RigidTransform> transforms, NativeList<CompoundCollider.ColliderBlobInstance> children)
            => new MakeCompoundColliderAndSetAsRoot {
                _colliders = colliders,
                _activeIndicies = activeIndicies,
                _rootCollider = rootCollider,
                _transforms = transforms,
                _children = children
            };

        public void Execute() {
            for (int i = 0; i < _activeIndicies.Length; i++) {
                int j = _activeIndicies[i];
                _children.Add(new CompoundCollider.ColliderBlobInstance {
                    Collider = _colliders[j].Collider,
                    CompoundFromChild = _transforms[j],
                });
            }

            // ElementRef gives a reference, so assigning to col writes straight into the root
            // array.
            ref var col = ref _rootCollider.ElementRef(0);
            if (col.Collider.IsCreated) {
                col.Collider.Dispose();
            }

            col = _children.Length > 0 ? new BounceColliderInfo(CompoundCollider.Create(_children)) : default;
        }
    }

    /// <summary>
    /// Copies the single collider into the root after an asynchronous mesh build has filled slot 0.
    /// </summary>
    [BurstCompile]
    struct SetRoot : IJob {
        NativeArray<BounceColliderInfo> _colliders;
        NativeArray<BounceColliderInfo> _rootCollider;

        public static SetRoot Create(NativeArray<BounceColliderInfo> rootCollider, NativeArray<BounceColliderInfo> colliders) {
            BDebug.AssertHard(colliders.Length == 1, "SetRoot only works on single colliders");
            return new SetRoot {
                _colliders = colliders,
                _rootCollider = rootCollider
            };
        }

        public void Execute() {
            _rootCollider[0] = _colliders[0];
        }
    }

    /// <summary>
    /// Not Burst-compiled because it holds a GCHandle and calls managed code. The handle keeps the
    /// body alive until Execute runs, and Execute frees it, so each instance must execute exactly
    /// once.
    /// </summary>
    struct SetMassPropJob : IJob {

        NativeArray<BounceColliderInfo> _rootCollider;
        bool _isKinematic;
        bool _isStatic;
        float _mass;
        GCHandle _gcHandle;

        public static SetMassPropJob Create(BouncePhysicsBody body, float mass, bool isKinematic, bool isStatic, NativeArray<BounceColliderInfo> colliders) {
            return new SetMassPropJob {
                _gcHandle = GCHandle.Alloc(body),
                _mass = mass,
                _isKinematic = isKinematic,
                _isStatic = isStatic,
                _rootCollider = colliders
            };
        }

        public void Execute() {
            var target = (BouncePhysicsBody)_gcHandle.Target;
            SetPhysicsMass(target, _rootCollider, _isKinematic, _isStatic, _mass);
            _gcHandle.Free();
        }
    }
    #endregion
    #endregion

    #region static helpers

    /// <summary>
    /// Computes mass from the root's mass properties, or a unit sphere when there is no root blob.
    /// Kinematic or static bodies use PhysicsMass.CreateKinematic, which gives zero inverse mass.
    /// Dynamic bodies use CreateDynamic: a mass of 2 gives an InverseMass of 0.5. An infinite mass
    /// on a dynamic body throws.
    /// </summary>
    static void SetPhysicsMass(BouncePhysicsBody body, NativeArray<BounceColliderInfo> rootCollider, bool isKinematic, bool isStatic, float mass) {
        // note BDebug.* isn't thread safe and should not be executed in time-critical jobs
        // check if we're in the error case
        if (float.IsInfinity(mass) && !isKinematic && !isStatic)
            throw new Exception("Non kinematic/static object found with infinite mass: " + body.name);

        // grab the mass properties of the root collider on the rigidbody
        var massProperties = rootCollider.Length != 0 && rootCollider[0].Collider.IsCreated ?
            rootCollider[0].Collider.Value.MassProperties :
            MassProperties.UnitSphere;

        // convert to a physics mass
        var convertedPhysicsMass = isKinematic || isStatic ? PhysicsMass.CreateKinematic(massProperties) : PhysicsMass.CreateDynamic(massProperties, mass);

        // assign the new values
        body.MassTransform = convertedPhysicsMass.Transform;
        body.InverseMass = convertedPhysicsMass.InverseMass;
        // The explicit inertia override applies to kinematic and static bodies too.
        body.InverseInertia = body.UseExplicitInertia ? math.rcp(body.ExplicitInertia) : convertedPhysicsMass.InverseInertia;

        body.AngularExpansionFactor = convertedPhysicsMass.AngularExpansionFactor;

    }

    #endregion
}
