/*
 * Runs one networked physics die. It is spawned across Photon with its roll and group, registers
 * with DiceManager, and while held or thrown drives its BouncePhysicsBody from the owner's input.
 * Each serialisation, the owner streams pose, velocities, gravity state and GM flag. Other clients
 * store these and apply them in the next Update, snapping when the die falls freely and easing
 * toward them while it is held. Every frame it highlights the face pointing most upward, pins the
 * body once motion has stayed under small thresholds, and sets material and face visibility for
 * GM-only dice.
 */
using Bounce.Singletons;
using Lansarex.TaleSpire.Runtime;
using System;
using System.Collections.Generic;
using TMPro;
using Unity.Burst;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;


[BurstCompile]
public partial class Die : Photon.PunBehaviour, IBounceFixedUpdate, IBounceCollisionEventReceiver
{
    
    [Serializable]
    public class Icon
    {
        public int _value;
        public string _description;
        public Vector3 _direction;
        public SpriteRenderer _sprite;
        public GameObject _go;
        public TextMeshPro _textMesh;
        public List<TextMeshPro> _textMeshes;

        float _fade;

        /// <summary>
        /// Each call moves _fade by 3 per second of frame time toward 1 or 0, so a full fade from
        /// black to white takes about a third of a second. Only the first non-null of sprite,
        /// single text and text list is coloured.
        /// </summary>
        public void Highlight(bool value)
        {
            if (value == true)   { _fade = Mathf.Clamp01(_fade + Time.deltaTime * 3); } 
            else                { _fade = Mathf.Clamp01(_fade - Time.deltaTime * 3); }

            if (_sprite != null)
                { _sprite.color = Color.Lerp(Color.black, Color.white, _fade); }
            else if (_textMesh != null)
                { _textMesh.color = Color.Lerp(Color.black, Color.white, _fade); }
            else if (_textMeshes != null)
            { for (int ice = 0; ice < _textMeshes.Count; ice++) { _textMeshes[ice].color = Color.Lerp(Color.black, Color.white, _fade); } }
        }
    }

    /// Tweakables
    ////////////////////////////////////////

    private const float STOP_LINEAR_VELOCITY_THRESHOLD = 0.02f;
    /// <summary>
    /// Compared with the squared angular speed in HandleSleep, so 0.2 allows about 0.45 rad/s; the
    /// linear limit 0.02 likewise allows about 0.14 units/s.
    /// </summary>
    private const float STOP_ANGULAR_VELOCITY_THRESHOLD = 0.2f;
    /// <summary>
    /// Seconds that motion must stay under both limits before HandleSleep pins the body.
    /// </summary>
    private const float STOP_TIME_THRESHOLD = 0.3f;
    /// <summary>
    /// IsRolling reads true until this many seconds after the last above-threshold motion, so it
    /// stays true for 0.2 s after the body has been pinned.
    /// </summary>
    private const float DICE_STOPPED_ROLLING_THRESHOLD = 0.5f;

    /// <summary>
    /// Latest state received from the owner; Update applies it once per received packet, guarded by
    /// _streamUpdated.
    /// </summary>
    private float3 _correctVelocity;
    private float3 _correctPos;
    private float3 _correctAngularVelocity;
    private Quaternion _correctRotation;

    BouncePhysicsBody _physicsBody;
    [SerializeField] string _resource;
    [SerializeField] Texture2D _diceIcon;
    [SerializeField] bool _isOffline;

    [SerializeField] AudioEvent _hitDice;
    [SerializeField] AudioEvent _hitSurface;
    [SerializeField] AudioEvent _lightUp;

    /// <summary>
    /// False while the owner holds the die. It is sent to other clients, where it selects easing
    /// instead of snapping.
    /// </summary>
    private bool _gravityEnabled = true;
    private bool _streamUpdated;
    public List<Icon> _icons = new List<Icon>();

    [SerializeField] private bool _hightLightResult = true;
    [SerializeField] Material normalMaterial;
    [SerializeField] Material gmMaterial;
    [SerializeField] Renderer dieRenderer;

    /// <summary>
    /// Set false in Awake and ThrowDie and true after MoveTowards adds its spin, so a held die gets
    /// one spin per pick-up.
    /// </summary>
    private bool _hasAddedHoldImpulse = true;
    [SerializeField] string _dieName;
    /// <summary>
    /// Set by Destroy so that OnDestroy can skip DiceManager.DeRegisterDie.
    /// </summary>
    private bool _suppressDeregister;

    private bool _showFaces = true;
    /// Public properties
    ////////////////////////////////////////
    public bool IsRolling { get { return Time.time - _lastTimeMotionWasAboveThreshold < DICE_STOPPED_ROLLING_THRESHOLD; } }
    public string Resource { get { return _resource; } }

    public Texture2D DiceIcon { get { return _diceIcon; } }
    public string DieName { get { return _dieName; } }

    /// <summary>
    /// Set by HighlightIcons when a face wins; it keeps its last value while highlighting is off.
    /// </summary>
    public Icon HighlitIcon { get; private set; }
    public int RollId { get; private set; }
    public byte GroupId { get; private set; }

    public bool GmOnly;

    public bool ShowFaces
    {
        get { return _showFaces; }
        set
        {
            // Toggles every direct child of the die's transform, not only the icon objects.
            for (int ice = _transform.childCount, ier = 0; ier < ice; ier++) { _transform.GetChild(ier).gameObject.SetActive(value); }
            _showFaces = value;
        }
    }

    private MaterialPropertyBlock _mpb;
    private int _pickKey;
    private float _lastTimeMotionWasAboveThreshold;
    /// <summary>
    /// Last pose seen while the die was still moving; HandleSleep restores it once the die counts
    /// as stopped.
    /// </summary>
    private RigidTransform _stopTransform;
    private Transform _transform;

    /// Public methods
    ////////////////////////////////////////
    static public Die Spawn(string resource, float3 pos, quaternion rot, int rollId, byte groupId, bool gmOnlyDie)
    {
        // Photon passes this array to each client's OnPhotonInstantiate, so its order must match
        // the indices read there.
        var data = new object[] { rollId, groupId, gmOnlyDie };
        var die = PhotonNetwork.Instantiate(resource, pos, rot, 0, data).GetComponent<Die>();
        // Init also runs here for the spawning client; its guard stops a second call from
        // OnPhotonInstantiate from registering the die twice.
        die.Init(rollId, groupId, gmOnlyDie);
        return die;
    }

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if (photonView?.instantiationData is object[] instantiationData && instantiationData.Length > 0)
        {
            int rollId = (int)instantiationData[0];
            byte groupId = (byte)instantiationData[1];
            bool gmOnly = (bool)instantiationData[2];

            Init(rollId, groupId, gmOnly);
        }
    }
    
    private bool _initialized = false;
    private void Init(int rollId, byte groupId, bool gmOnly)
    {
        if (_initialized)
        {
            return;
        }
        _initialized = true;

        RollId = rollId;
        GroupId = groupId;
        // Offline dice are never registered with DiceManager.
        if (!_isOffline)
        {
            DiceManager.RegisterDie(this, RollId, gmOnly);
        }
    }

    private void Awake()
    {
        DiceManager.ParentDie(this);
        _transform = transform;
        _physicsBody = GetComponent<BouncePhysicsBody>();
        _physicsBody.MaxAngularVelocity = 18f;
        _mpb = new MaterialPropertyBlock();
        // The returned key is needed in OnDestroy to unregister the renderer.
        _pickKey = PixelPickingManager.RegisterRendererForPicking(dieRenderer, this, _mpb);
        _lastTimeMotionWasAboveThreshold = Time.time;
        _stopTransform = new RigidTransform(_transform.rotation, _transform.position);
        // Overrides the field initializer so the first MoveTowards after spawn may add its hold
        // spin.
        _hasAddedHoldImpulse = false;
    }

    private void OnDestroy()
    {
        PixelPickingManager.UnregisterRendererFromPicking(_pickKey);
        _pickKey = -1;

        if (!_suppressDeregister)
        {
            DiceManager.DeRegisterDie(this, RollId);
        }
    }

    public void Destroy(bool suppressDeregister = false)
    {
        _suppressDeregister = suppressDeregister;

        // Takes ownership first so the local client owns the view when it asks PhotonNetwork to
        // destroy it; OnDestroy then runs with _suppressDeregister already set.
        this.photonView.TransferOwnership(LocalClient.PhotonPlayer);

        PhotonNetwork.Destroy(gameObject);
    }

    private void Update()
    {
        // Highlighting and sleep run even for offline dice; everything after the early return
        // needs a networked view.
        HighlightIcons();

        HandleSleep();

        if (_isOffline)
        {
            return;
        }

        // Hide the dice side icons when not in GM mode
        bool showFaces = !GmOnly || LocalClient.IsInGmMode;
        // Compared first so the children are toggled only when visibility actually changes.
        if (ShowFaces != showFaces)
        {
            ShowFaces = showFaces;
        }

        SetMaterial(GmOnly);

        // On other clients, a held die eases toward the owner's pose each frame, closing about 13%
        // of the gap at 60 fps. It also refreshes the motion timestamp so HandleSleep never pins
        // it mid-move.
        if (!photonView.isMine && !_gravityEnabled)
        {
            _transform.position = Vector3.Lerp(_transform.position, _correctPos, Time.deltaTime * 8);
            _transform.rotation = Quaternion.Slerp(_transform.rotation, _correctRotation, Time.deltaTime * 8);
            _lastTimeMotionWasAboveThreshold = Time.time;
        }

        // Applies at most one received packet per frame; packets arriving between frames overwrite
        // the stored values.
        if (_streamUpdated)
        {
            _streamUpdated = false;

            // A free-falling die snaps to the owner's pose and resumes gravity locally; a held one
            // only eases and floats.
            if (_gravityEnabled)
            {
                _transform.position = _correctPos;
                _transform.rotation = _correctRotation;
                _physicsBody.GravityFactor = 1;
            }
            else
            {
                _transform.position = Vector3.Lerp(_transform.position, _correctPos, Time.deltaTime * 8);
                _transform.rotation = Quaternion.Slerp(_transform.rotation, _correctRotation, Time.deltaTime * 8);
                _physicsBody.GravityFactor = 0;
            }

            // Velocities are copied in both cases so local simulation continues from the owner's
            // motion.
            _physicsBody.LinearVelocity = _correctVelocity;
            _physicsBody.AngularVelocity = _correctAngularVelocity;
        }
    }

    private void HandleSleep()
    {
        // Squared lengths are compared directly with the thresholds, which avoids a square root.
        float vsq = math.lengthsq(_physicsBody.AngularVelocity);
        float lsq = math.lengthsq(_physicsBody.LinearVelocity);

        if(vsq > STOP_ANGULAR_VELOCITY_THRESHOLD || lsq > STOP_LINEAR_VELOCITY_THRESHOLD)
        {
            _lastTimeMotionWasAboveThreshold = Time.time;
        }

        // Example: a die last moving fast at t=2.0 is left alone until t>2.3. From then on, every
        // frame zeroes its velocities and snaps it back to the pose recorded on its last frame
        // inside the window.
        if ((Time.time - _lastTimeMotionWasAboveThreshold) > STOP_TIME_THRESHOLD)
        {
            _physicsBody.AngularVelocity = 0;
            _physicsBody.LinearVelocity = 0;
            _transform.SetPositionAndRotation(_stopTransform.pos, _stopTransform.rot);
        }
        else
        {
            _stopTransform = new RigidTransform(_transform.rotation, _transform.position);
        }
    }


    public delegate void FixedUpdateFunction(ref BouncePhysics.FixedUpdateState state);
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    static public void BounceFixedUpdateBody(ref BouncePhysics.FixedUpdateState state)
    {
        // A body below y = -1 is put back at y = 1 with its linear velocity cleared; x, z and
        // angular velocity are kept.
        if (state.Position.y < -1)
        {
            state.Position.y = 1;
            state.LinearVelocity = Vector3.zero;
        }
    }

    private static partial class BounceFixedUpdateDirectCall
    {
        /// <summary>
        /// Cached native function pointer; zero means it has not been compiled yet.
        /// </summary>
        private static IntPtr Pointer;

        /// <summary>
        /// BurstDiscard keeps this body out of Burst-compiled code, so the reflection lookup and
        /// compilation run only from managed code.
        /// </summary>
        [BurstDiscard]
        private static unsafe void GetFunctionPointerDiscard(ref IntPtr pointer)
        {
            if (Pointer == IntPtr.Zero)
            {
                // Looks up the non-public static BounceFixedUpdate that takes its state by
                // reference, and compiles it once.
                Pointer = (IntPtr)BurstCompiler.CompileUnsafeStaticMethod(typeof(Die).GetMethod("BounceFixedUpdate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new System.Type[] { typeof(BouncePhysics.FixedUpdateState).MakeByRefType() }, null).MethodHandle);
            }
            pointer = Pointer;
        }

        private static IntPtr GetFunctionPointer()
        {
            IntPtr pointer = IntPtr.Zero;
            GetFunctionPointerDiscard(ref pointer);
            return pointer;
        }

        public static void Constructor()
        {
            Pointer = GetFunctionPointer();
        }

        [UnityEngine.RuntimeInitializeOnLoadMethodAttribute(UnityEngine.RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        private static void Initialize()
        {
            // Clears the cached pointer after assemblies load.
            Pointer = IntPtr.Zero;
        }

        static BounceFixedUpdateDirectCall()
        {
            Constructor();
        }
    }

    public void OnRegisterFixedUpdate(ref BouncePhysics.FixedUpdateCreator fixedUpdateCreator)
    {
        // Registers the static entry point with Bounce physics; it takes no per-die state.
        fixedUpdateCreator.Register(BounceFixedUpdate);
    }
    [BurstCompile]
    static private void BounceFixedUpdate(ref BouncePhysics.FixedUpdateState state)
    {
        BounceFixedUpdateDirectCall.Invoke(ref state);
    }
    
    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Writes and reads must keep the same order and types: GM flag, position, rotation, linear
        // velocity, angular velocity, gravity flag.
        if (stream.isWriting)
        {
            stream.SendNext(GmOnly);
            stream.SendNext(_transform.position);
            stream.SendNext(_transform.rotation);
            // float3 values are sent as Vector3 and converted back on receipt.
            stream.SendNext((Vector3)_physicsBody.LinearVelocity);
            stream.SendNext((Vector3)_physicsBody.AngularVelocity);
            stream.SendNext(_gravityEnabled);
        }
        else
        {
            // Flags the packet for Update, which applies it on the next frame.
            _streamUpdated = true;
            this.GmOnly = (bool)stream.ReceiveNext();
            _correctPos = (float3)(Vector3)stream.ReceiveNext();
            _correctRotation = (Quaternion)stream.ReceiveNext();
            _correctVelocity = (float3)(Vector3)stream.ReceiveNext();
            _correctAngularVelocity = (float3)(Vector3)stream.ReceiveNext();
            _gravityEnabled = (bool)stream.ReceiveNext();
        }
    }

    public void MoveTowards(Vector3 position)
    {
        // Only the owner moves the die; other clients follow through the stream.
        if (photonView.isMine)
        {
            // Switches to the pickup layer only on the first call of a hold, while gravity is
            // still on.
            if (_gravityEnabled)
            {
                _physicsBody.ReplacePhysicsLayer(DiceManager.DicePhysicsLayers.PickupPhysicsLayer);
            }

            // Moves a fifth of the remaining distance per call: going from x=0 toward x=10, it
            // reaches 2, then 3.6, then 4.88.
            _physicsBody.Transform.position = Vector3.Lerp(_physicsBody.Transform.position, position, STOP_ANGULAR_VELOCITY_THRESHOLD);
            _physicsBody.LinearVelocity = Vector3.zero;
            _gravityEnabled = false;
            _physicsBody.GravityFactor = 0;

            _lastTimeMotionWasAboveThreshold = Time.time;
            EnableHighlighting(false);

            // One horizontal spin of length 80 is added per hold, and only while the die is nearly
            // still.
            if (_hasAddedHoldImpulse == false && math.length(_physicsBody.AngularVelocity) < 0.1f)
            {
                _hasAddedHoldImpulse = true;
                AddRandomTorque(8);
            }
        }
    }

    public bool LocalClientIsAllowedToHandleThisDie()
    {
        // GM-only dice need GM mode; other dice need GM mode or ownership of the view.
        if(GmOnly)
        {
            return LocalClient.IsInGmMode;
        }
        else
        {
            return LocalClient.IsInGmMode || photonView.owner == PhotonNetwork.player;
        }
    }

    public void ThrowDie()
    {
        if (_isOffline || !photonView.isMine)
        {
            return;
        }

        // The throw uses the mouse's ground speed, capped at 30: (40,0,30), of length 50, becomes
        // (24,0,18).
        Vector3 curVelocity = MouseManager.Instance.GroundDeltaPerSecond;
        curVelocity = Vector3.ClampMagnitude(curVelocity, 30);
        float3 throwVelocity = curVelocity;

        _hasAddedHoldImpulse = false;
        _gravityEnabled = true;
        _physicsBody.GravityFactor = 1;
        // Adds a horizontal spin of length 250 in a random direction, on top of any current spin.
        AddRandomTorque(25);
        _physicsBody.LinearVelocity += throwVelocity;
        _lastTimeMotionWasAboveThreshold = Time.time;
        EnableHighlighting(true);
        // Moves the body off the pickup layer used while it was held.
        _physicsBody.ReplacePhysicsLayer(DiceManager.DicePhysicsLayers.ThrowPhysicsLayer);
    }

    /// Private methods
    ////////////////////////////////////////
    private void EnableHighlighting(bool enable)
    {
        _hightLightResult = enable;
    }

    private void HighlightIcons()
    {
        // The face whose offset from the die centre points most upward wins. Ties go to the
        // earlier face, and a face pointing exactly down can never win.
        Icon highlighted = null;
        if (_hightLightResult == true)
        {
            float dot = -1;
            for (int ice = 0; ice < _icons.Count; ice++)
            {
                float dot1 = Vector3.Dot((_icons[ice]._go.transform.position - this.transform.position).normalized, Vector3.up);
                if (dot < dot1) { dot = dot1; highlighted = _icons[ice]; }
            }
        }
        // Every face fades each frame, so the winner brightens while the rest darken; with
        // highlighting off, every face darkens.
        for (int ice = 0; ice < _icons.Count; ice++)
        {
            if (highlighted == _icons[ice])
            {
                _icons[ice].Highlight(true);
                HighlitIcon = _icons[ice];
            }
            else { _icons[ice].Highlight(false); }
        }
    }

    void AddRandomTorque(float multiplier = 1.0f)
    {
        // Example: multiplier 8 gives length 80, and at angle π/2 the spin added is (80, 0, 0).
        float max = 10 * multiplier;
        float angle = UnityEngine.Random.Range(0, Mathf.PI * 2);
        float x = math.sin(angle) * max;
        float z = math.cos(angle) * max;
        _physicsBody.AngularVelocity += new float3(x, 0, z);
    }

    void SetMaterial(bool gmDie)
    {
        if (gmDie)
        {
            // Assigning only on change avoids touching the shared material every frame.
            if (dieRenderer.sharedMaterial != gmMaterial)
            {
                dieRenderer.sharedMaterial = gmMaterial;
            }
        }
        else
        {
            if (dieRenderer.sharedMaterial != normalMaterial)
            {
                dieRenderer.sharedMaterial = normalMaterial;
            }
        }
    }

    public void OnBounceCollisionStart(BouncePhysicsBody thisBody, BouncePhysicsBody otherBody)
    {
        // Die-on-die hits play at a fixed pitch of 1; other hits scale pitch by squared relative
        // speed.
        if (otherBody != null && otherBody.POI is Die) { AudioManager.Play(_hitDice, transform.position, 1f, 0f); }
        else
        {
            float3 impactVelocity = thisBody.LinearVelocity;
            if (otherBody != null) { impactVelocity -= otherBody.LinearVelocity; }
            // InverseLerp maps lsq from the range -2..32 into 0..1: at rest the pitch is about
            // 0.06, lsq 15 gives 0.5, and 32 or more gives 1.
            float pitch = Mathf.InverseLerp(-2, 32, math.lengthsq(impactVelocity));
            AudioManager.Play(_hitSurface, transform.position, pitch, 0.05f);
        }
    }
    public void OnBounceCollisionEnd(BouncePhysicsBody thisBody, BouncePhysicsBody otherBody) { }

}
