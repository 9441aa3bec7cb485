/*
 * Lets the user hold a preview of a tile, move it with the cursor, and place either one tile or a
 * rectangular array of copies on the board. SetupTileForPlacement stores the setup values in
 * static fields and builds the preview through the AssetHolder of the singleton Instance. Begin
 * then subscribes the modifier buttons and enters the Initialize state. Each frame, CallUpdate
 * calls AssetHolder.BeginFrame and then runs the current state's Update, and CallLateUpdate calls
 * EndFrame. Because of this, position math sees the preview at its real height, while the screen
 * shows it lifted by the hover amount. Modifier buttons switch between the Move, Rotate, Vertical,
 * Slide, Snap and DragSpawn states, camera clicks go to the current state, and the states place
 * tiles through AssetHolder.Spawn or SpawnArray.
 */
using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.Rendering;

public class TileBuilderBoardTool : BuildingBoardTool
{
    /// <summary>
    /// Awake assigns this field. SetupTileForPlacement dereferences it without a check, so that
    /// static call only works after the tool's Awake has run.
    /// </summary>
    public static TileBuilderBoardTool Instance;

    /// <summary>
    /// Holds the placeable last picked under the cursor while in SnapState. SnapState reads its
    /// SelectionBounds, and both End methods clear it.
    /// </summary>
    readonly PlaceableHandle _lastPixelHoverAsset = new PlaceableHandle();
    /// <summary>
    /// Owns the preview asset and the separate holder transform it is parented to. Every state
    /// reads and moves the preview through this object.
    /// </summary>
    readonly AssetHolder _assetHolder = new AssetHolder();

    /// <summary>
    /// These setup values are shared by all states and by AssetHolder.Create. SetupTileForPlacement
    /// writes them, and so does SlideState when the user re-anchors a held tile.
    /// </summary>
    static NGuid _assetId;
    static float3 _setupPosition;
    static float _setupAngle;
    static Bounds _setupBounds;
    static Plane _setupPlane;
    /// <summary>
    /// True while the held tile counts as picked up from the board. MoveState keeps such a tile on
    /// _setupPlane until it is dragged 0.5 units away. AssetHolder.Spawn does not record these
    /// tiles in build history.
    /// </summary>
    static bool _alreadyOnBoard = false;
    static float3 _setupCenterPosition;

    /// <summary>
    /// Screen position of the last left-button press. CheckForDragSpawn compares it with the
    /// current position to detect a drag of more than 5 pixels.
    /// </summary>
    Vector2 _dragStartLocation = Vector2.zero;
    Vector2 _onClickPos;

    Bounds _objectBound;
    /// <summary>
    /// Snapped world bounds of the preview at the moment of the press. DragSpawnState grows the
    /// array from this anchor.
    /// </summary>
    Bounds _startBound;
    Bounds _arrayBound;
    Vector3 _startBoundOffset;

    /// <summary>
    /// Begin and SlideState set this to true. MoveState clears it once the cursor moves the preview
    /// more than 0.5 units from the original bounds centre.
    /// </summary>
    bool _pickedUp = false;

    /// <summary>
    /// This filter is used for overlap tests and box casts that decide if a placement is legal. The
    /// point-selection filter below is used for cursor raycasts.
    /// </summary>
    [SerializeField] private SerializableCollisionQueryFilter _tileLayerMask;
    [SerializeField] private SerializableCollisionQueryFilter _pointSelectionLayerMask;
    [SerializeField] private Transform _indicator;
    [SerializeField] private GameObject _arrowIndicator;
    [SerializeField] private Shader _previewShader;

    private BuildPlane BuildPlane { get { return BoardToolManager.BuildPlane; } }

    /// <summary>
    /// Each state is keyed by State.States and registered once in Awake. GetState returns the
    /// active instance, which receives updates, clicks and button changes.
    /// </summary>
    private SimpleStateMachine<State, State.States> _stateMachine = new SimpleStateMachine<State, State.States>();

    private CommandBuffer _intersecationDisplayBuffer;
    CameraEvent _intersectionCameraEvent = CameraEvent.BeforeFinalPass;

    private bool _previewPlaneActive = false;
    private bool _hasMovedFromInitializePosition = false;
    /// <summary>
    /// CheckAndSetIfLegal in MoveState sets this flag after every legality test.
    /// </summary>
    private bool legalPlacement = true;
    private float _lastSpawnime;

    private UIWorldIconItem _hoverIcon;

    /// <summary>
    /// Called from inventory path
    /// </summary>
    public static void SetupTileForPlacement(NGuid id, float3 position = default, float rotationAngle = 0f, Bounds bounds = default,
                                             bool switchToTool = false, bool alreadyOnBoard = false, bool usePreviousToolRotation = false)
    {
        // The values are kept in static fields so the states can read them after a tool switch.
        // _setupBounds must be assigned before the Create call below, because Create reads it to
        // compute the rotation offset of the pivot.
        _assetId = id;
        _setupPosition = position;
        _setupBounds = bounds;
        _setupAngle = rotationAngle;
        // A horizontal plane through the setup position. MoveState intersects the camera ray with
        // it, so a picked-up tile follows the cursor at its original height.
        _setupPlane = new Plane(Vector3.down, _setupPosition);
        // Bottom centre of the setup bounds. For example, a centre of (2,1,3) with a size of
        // (2,2,2) gives (2,0,3).
        _setupCenterPosition = new float3(bounds.center.x, bounds.min.y, bounds.center.z);

        _alreadyOnBoard = alreadyOnBoard;

        // This is a dirty hack, but will have to do for now
        Instance._assetHolder.Create(id, position, _setupAngle, !alreadyOnBoard, usePreviousToolRotation, alreadyOnBoard);
        // Clears the duplicate-placement guard. Without this, the first Spawn after a new setup
        // could be skipped if it matched the last placed asset and corner.
        Instance._assetHolder.ResetPrePlaceValues();

        // The tool only switches when the caller asks for it and the BoardToolManager singleton
        // exists. Otherwise only the preview is prepared.
        if (switchToTool && SingletonBehaviour<BoardToolManager>.HasInstance)
        {
            SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<TileBuilderBoardTool>();
        }
    }

    private DictionaryList<Material, Shader> materialLookup = new DictionaryList<Material, Shader>();

    /// <summary>
    /// Wraps a into the range 0 to b-1, negative values included. For b &gt; 0, |a*b| is a multiple
    /// of b and is at least -a, so the sum is never negative. For example, a = -90 and b = 360
    /// gives (32400 - 90) % 360 = 270. This holds while a*b fits in an int.
    /// </summary>
    static int MathMod(int a, int b) { return (Mathf.Abs(a * b) + a) % b; }

    #region State

    /// <summary>
    /// Reports the display name of the active state, for example "Move State".
    /// </summary>
    public override string InternalState { get { return _stateMachine.GetState().Name; } }

    public override void Begin()
    {
        // Resets the preview's local height before anything reads positions. BeginFrame returns
        // early when no asset exists yet.
        _assetHolder.BeginFrame();

        SetBuildMode(true);
        ShowCursor = false;

        _objectBound = new Bounds();
        _startBound = new Bounds();
        _arrayBound = new Bounds();
        _dragStartLocation = Vector2.zero;

        _indicator.gameObject.SetActive(true);

        _intersecationDisplayBuffer = new CommandBuffer();
        _intersecationDisplayBuffer.name = "Build Intersection";

        Shader.SetGlobalFloat("G_ShowOverride", 1f);

        // Initialize waits one frame and then picks Move, Rotate, Vertical or Slide based on how
        // the tile was set up and which modifiers are held.
        _stateMachine.SwitchState(State.States.Initialize);


        // These four subscriptions and the action subscription must match the unsubscribe calls,
        // the ones with true as the last argument, in both End and OnDisable. Otherwise a handler
        // stays attached after the tool is left.
        SubscribeButton(ControllerManager.Modifiers.BtnRotationMod, RotateObjectModifier);
        SubscribeButton(ControllerManager.Modifiers.BtnVerticalMod, VerticalModButton);
        SubscribeButton(ControllerManager.Modifiers.BtnSnapObjectModifier, SnapObjectModifier);
        SubscribeButton(ControllerManager.Modifiers.BtnSlideObjectModifier, SlideObjectModifier);
        SubscribeActionEvent(ControllerManager.ToolControls.BtnRotate90, Rotate90Degrees);

        // The help collection goes into priority slot 2, and End clears that same slot.
        UI_HelpBar.DisplayHelpCollection(HelpBarCollection.HoldTileHelp, 2);

        // This pins a picked-up tile to its pickup plane in MoveState until the user drags it
        // away.
        _pickedUp = true;

        base.Begin();
    }

    /// <summary>
    /// Only a performed tap interaction rotates the tile. Other interactions bound to the same
    /// action are ignored, so holding the key does not turn it.
    /// </summary>
    private void Rotate90Degrees(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            if (context.interaction is TapInteraction)
            {
                _stateMachine.GetState().Rotate90Degrees();
            }
        }
    }

    /// <summary>
    /// Each modifier handler passes the press as true and the release as false to the current
    /// state. The base State enters the matching mode on press, and each mode's override returns to
    /// the default state on release.
    /// </summary>
    void VerticalModButton(InputAction.CallbackContext obj, ControllerManager.Button.ButtonInputState state) { _stateMachine.GetState().VerticalButton(state == ControllerManager.Button.ButtonInputState.Down); }
    void RotateObjectModifier(InputAction.CallbackContext obj, ControllerManager.Button.ButtonInputState state) { _stateMachine.GetState().RotationButton(state == ControllerManager.Button.ButtonInputState.Down); }
    void SlideObjectModifier(InputAction.CallbackContext obj, ControllerManager.Button.ButtonInputState state) { _stateMachine.GetState().SlideButton(state == ControllerManager.Button.ButtonInputState.Down); }
    void SnapObjectModifier(InputAction.CallbackContext obj, ControllerManager.Button.ButtonInputState state) { _stateMachine.GetState().SnapButton(state == ControllerManager.Button.ButtonInputState.Down); }

    public override void End()
    {
        // Teardown order matters: the preview asset is deleted before the material lookup is
        // cleared, and the build-plane preview is turned off so the next tool does not inherit it.
        _lastPixelHoverAsset?.Clear();

        _assetHolder.DestroyTool();
        ToolIndicatorUI.DisableSizeIndicator();

        _intersecationDisplayBuffer = null;
        _indicator.gameObject.SetActive(false);

        // The lookup maps preview materials to their original shaders. Clearing it here drops
        // entries that belonged to the deleted preview asset.
        materialLookup.Clear();

        BoardToolManager.BuildPlane.PreviewBuildPlane(false);
        _previewPlaneActive = false;

        SubscribeButton(ControllerManager.Modifiers.BtnRotationMod, RotateObjectModifier, true);
        SubscribeButton(ControllerManager.Modifiers.BtnVerticalMod, VerticalModButton, true);
        SubscribeButton(ControllerManager.Modifiers.BtnSnapObjectModifier, SnapObjectModifier, true);
        SubscribeButton(ControllerManager.Modifiers.BtnSlideObjectModifier, SlideObjectModifier, true);
        SubscribeActionEvent(ControllerManager.ToolControls.BtnRotate90, Rotate90Degrees, true);

        _arrowIndicator.SetActive(false);
        UI_HelpBar.ClearPrioritySlot(2);

        base.End();
    }

    /// <summary>
    /// Unsubscribes the same handlers in case the component is disabled without End having run.
    /// </summary>
    void OnDisable()
    {
        SubscribeButton(ControllerManager.Modifiers.BtnRotationMod, RotateObjectModifier, true);
        SubscribeButton(ControllerManager.Modifiers.BtnVerticalMod, VerticalModButton, true);
        SubscribeButton(ControllerManager.Modifiers.BtnSnapObjectModifier, SnapObjectModifier, true);
        SubscribeButton(ControllerManager.Modifiers.BtnSlideObjectModifier, SlideObjectModifier, true);
        SubscribeActionEvent(ControllerManager.ToolControls.BtnRotate90, Rotate90Degrees, true);
    }

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Registers one instance of each state. Every state keeps this tool as its owner and reaches
    /// the tool's private fields through it.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        _indicator.gameObject.SetActive(false);

        _stateMachine.AddState(State.States.Initialize, new InitializeState(this));
        _stateMachine.AddState(State.States.Move, new MoveState(this));
        _stateMachine.AddState(State.States.Rotate, new RotateState(this));
        _stateMachine.AddState(State.States.Vertical, new VerticalState(this));
        _stateMachine.AddState(State.States.DragSpawn, new DragSpawnState(this));
        _stateMachine.AddState(State.States.Slide, new SlideState(this));
        _stateMachine.AddState(State.States.Snap, new SnapState(this));
    }

    #endregion

    /// <summary>
    /// While left shift is held, the camera ignores zoom input for this tool.
    /// </summary>
    public override bool IgnoreCameraZoom() { return Input.GetKey(KeyCode.LeftShift); }

    /// <summary>
    /// Returns true only when the released asset is this tool's own preview, compared by reference.
    /// </summary>
    public override bool OnReleaseCreatureBoardAsset(CreatureBoardAsset creatureBoardAsset)
    {
        if (_assetHolder.Asset == creatureBoardAsset)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public override bool ReceiveEventsOnUIHover()
    {
        // This will allow us to drag without ending the drag in case the mouse moves over a UI layer
        if (_stateMachine.CurrentState == State.States.DragSpawn)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// BeginFrame runs before the state handles the click. Any spawn during the click then uses the
    /// unlifted preview position.
    /// </summary>
    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        _assetHolder.BeginFrame();
        _stateMachine.GetState().OnCameraClick(click);
    }

    /// <summary>
    /// Returns the initial bound grown toward the far corner of currentBounds. The corner is
    /// corrected so the new edge lies a whole number of initial sizes from the initial bound's far
    /// corner. For example, with an initial x size of 2, an initial far corner at x 4 and a current
    /// far corner at x 9, the difference is -5 and -5 % 2 is -1. The bound therefore extends to x
    /// 8, which is two whole sizes from 4.
    /// </summary>
    private Bounds GetBoundsBoxContainingInitialBound(Bounds initialBound, Bounds currentBounds, Vector2 extendPoint)
    {
        Bounds newBounds = new Bounds(initialBound.center, initialBound.size);

        // On each axis, the direction is +1 when the initial bound lies beyond the extend point.
        // The far corner is then the side of the bound away from that point.
        Vector2 initialBoundDirection = new Vector2(initialBound.min.x > extendPoint.x ? 1 : -1, initialBound.min.z > extendPoint.y ? 1 : -1);
        Vector3 initialFarCorner = new Vector3(initialBoundDirection.x > 0 ? initialBound.max.x : initialBound.min.x,
                                                0,
                                                initialBoundDirection.y > 0 ? initialBound.max.z : initialBound.min.z);

        Vector2 currentBoundDirection = new Vector2(currentBounds.min.x > initialFarCorner.x ? 1 : -1, currentBounds.min.z > initialFarCorner.z ? 1 : -1);
        Vector3 currentFarCorner = new Vector3(currentBoundDirection.x > 0 ? currentBounds.max.x : currentBounds.min.x,
                                                currentBounds.max.y,
                                                currentBoundDirection.y > 0 ? currentBounds.max.z : currentBounds.min.z);

        Vector2 correctionOffset = new Vector2(
                                                initialBound.size.x == 0 ? 0 : (initialFarCorner.x - currentFarCorner.x) % initialBound.size.x,
                                                initialBound.size.x == 0 ? 0 : (initialFarCorner.z - currentFarCorner.z) % initialBound.size.z);

        DebugExtension.DebugWireSphere(initialFarCorner, 0.2f, 0, true);
        DebugExtension.DebugWireSphere(currentFarCorner, 0.2f, 0, true);

        // The encapsulated point keeps the initial centre's height, so only the horizontal extent
        // grows.
        newBounds.Encapsulate(new Vector3(currentFarCorner.x + correctionOffset.x, initialBound.center.y, currentFarCorner.z + correctionOffset.y));

        return newBounds;
    }

    /// <summary>
    /// After the base handling, the tool returns to its own default tool and hides the drag size
    /// indicator.
    /// </summary>
    public override void Back()
    {
        base.Back();
        SwitchToOwnDefaultTool();
        ToolIndicatorUI.DisableSizeIndicator();
    }

    /// <summary>
    /// The order is fixed. BeginFrame lowers the preview to its real height, and the state then
    /// positions and checks it. CallLateUpdate calls EndFrame to lift it again for display.
    /// </summary>
    public override void CallUpdate()
    {
        _assetHolder.BeginFrame();
        base.CallUpdate();
        _stateMachine.Update();

        HandleLoadingIcon();

        // Draw the outer edge of the tile
        Indicators.DrawBounds(_setupBounds, Quaternion.identity);

        // Draw the preview bounds
        _assetHolder.DrawPreviewBounds();
    }

    public override void CallLateUpdate()
    {
        base.CallLateUpdate();
        _assetHolder.EndFrame();
    }

    void OnGUI()
    {
    }

    /// <summary>
    /// Shows a spinning hourglass at the preview while its asset is still loading, except during
    /// DragSpawn. The icon is rented once, follows the world bounds centre every frame, and is
    /// returned to its factory once loading finishes.
    /// </summary>
    private void HandleLoadingIcon()
    {
        if (_stateMachine.CurrentState != State.States.DragSpawn) // We should only show the hover icon whenever we are dragging.
        {
            if (!_assetHolder.Asset.HasLoaded)
            {
                // Spawn icon if not already spawned
                if (_hoverIcon == null)
                {
                    _hoverIcon = UIWorldIcons.RentIcon();
                    _hoverIcon.SetIcon(_setupBounds.center, Icons.GetIcon("hourglass"));
                    _hoverIcon.SetSize(new Vector2(32, 32));
                }

                Bounds bounds = _assetHolder.GetWorldBounds();
                _hoverIcon.SetPosition(bounds.center);

                // Rotating by 360 times deltaTime degrees per frame gives one full turn per
                // second.
                _hoverIcon.transform.Rotate(Vector3.forward, 360.0f * Time.deltaTime, Space.Self);
                _hoverIcon.Show();
            }
            else
            {
                if (_hoverIcon != null)
                {
                    _hoverIcon.ForceReturnToFactory();
                    _hoverIcon = null;
                }
            }
        }
    }


    /// <summary>
    /// A bound is legal when no collider matched by the tile filter overlaps the box. The box keeps
    /// the identity rotation.
    /// </summary>
    private bool CheckIfBoundsAreLegal(Bounds inputBound)
    {
        return !BouncePhysics.CheckBox(inputBound.center, inputBound.extents, Quaternion.identity, _tileLayerMask);
    }

    /// <summary>
    /// Tests the box at its own height and then at steps of 0.25 upward, up to the given number of
    /// iterations. It returns the first height with no overlap. extentOffset shrinks the test box,
    /// so with -0.05 a 1x1x1 tile is tested as 0.9 on each side, and touching neighbours do not
    /// count as overlaps. If nothing is free, it returns false with empty bounds.
    /// </summary>
    public bool FindLegalBoundsAbove(Bounds inputBound, out Bounds result, int itterations, out bool noSearchRequired, float3 extentOffset)
    {
        float3 extent = inputBound.extents;
        float3 position = inputBound.center;

        for (int i = 0; i < itterations; i++)
        {
            if (!BouncePhysics.CheckBox(position, extent + extentOffset, Quaternion.identity, _tileLayerMask))
            {
                // The result keeps the original size, even though the test used the shrunk
                // extents. noSearchRequired is true only when the starting height was already
                // free.
                result = new Bounds(position, inputBound.size);
                noSearchRequired = i == 0;
                return true;
            }

            // With 4 iterations, the tested heights are offsets of 0, 0.25, 0.5 and 0.75 above the
            // start.
            position.y += 0.25f;
        }

        result = new Bounds();
        noSearchRequired = false;
        return false;
    }

    #region Changing out shaders support
    private bool _usingPreviewShader = false;

    /// <summary>
    /// Swaps every material on the preview's renderers to the preview shader. This marks a
    /// placement that will not be accepted. The _usingPreviewShader flag makes repeated calls do
    /// nothing until ChangeBackFromPreviewShader runs.
    /// </summary>
    private void ChangeToPreviewShader()
    {
        if (_usingPreviewShader)
        {
            return;
        }

        Renderer[] renderers = _assetHolder.Asset.Renderers;

        _usingPreviewShader = true;

        for (int i = 0; i < renderers.Length; i++)
        {
            Material[] materials = renderers[i].materials;

            for (int j = 0; j < materials.Length; j++)
            {
                // The original shader is recorded only the first time a material is seen. This way
                // a later call never stores the preview shader as the original.
                if (!materialLookup.ContainsKey(materials[j]))
                {
                    Shader org = materials[j].shader;
                    materials[j].shader = _previewShader;

                    materialLookup.Add(materials[j], org);
                }
                else
                {
                    materials[j].shader = _previewShader;
                }
            }
        }
    }

    /// <summary>
    /// Restores the recorded original shader on each material found in the lookup. Materials with
    /// no entry keep their current shader.
    /// </summary>
    private void ChangeBackFromPreviewShader()
    {
        if (!_usingPreviewShader)
        {
            return;
        }

        Renderer[] renderers = _assetHolder.Asset.Renderers;

        _usingPreviewShader = false;

        for (int i = 0; i < renderers.Length; i++)
        {
            Material[] materials = renderers[i].materials;

            for (int j = 0; j < materials.Length; j++)
            {
                if (materialLookup.ContainsKey(materials[j]))
                {
                    materials[j].shader = materialLookup[materials[j]];
                }
            }
        }
    }

    #endregion

    #region State

    /// <summary>
    /// Base class for every mode. Modifier presses enter the matching mode by default.
    /// CheckForDragSpawn and CheckForSingleTileSpawn hold the click handling that most modes share.
    /// </summary>
    private class State : SimpleState<TileBuilderBoardTool>
    {
        /// <summary>
        /// A simplified raycast hit. stickToWall marks a surface steep enough for a tile to attach
        /// to its side, and horizontalHitNormal is the normal flattened onto the ground plane.
        /// </summary>
        public struct HitInformation
        {
            public bool hitWall;
            public bool stickToWall;

            public Vector3 Normal;
            public Vector3 Position;
            public Vector3 horizontalHitNormal;
            public float Distance;

            public HitInformation(BouncePhysics.HitInfo hit)
            {
                Normal = hit.normal;
                Position = hit.point;
                // The normal is kept normalized, so the steepness test below can compare the dot
                // product directly.
                Normal = ((Vector3)hit.normal).normalized;

                hitWall = true;

                // For a flat floor normal of (0,1,0), the flattened vector has zero length and
                // stays zero after Normalize, so floor hits give no horizontal push.
                Vector2 normalized2D = new Vector2(Normal.x, Normal.z);
                normalized2D.Normalize();
                horizontalHitNormal = new Vector3(normalized2D.x, 0, normalized2D.y);

                // The surface counts as a wall when the normal is more than about 61 degrees from
                // straight up, since |dot| < 0.48. A vertical wall has a dot of 0 and qualifies,
                // while a floor has 1 and does not.
                stickToWall = math.abs(math.dot(Normal, new float3(0, 1, 0))) < 0.48f;

                Distance = hit.distance;
            }
        }

        /// <summary>
        /// Casts four extra camera rays aimed 0.28 units up, left, right and down from the original
        /// hit, measured in the camera's plane. It uses them to spot a lower corner, where a floor
        /// hit has a nearby hit just above it.
        /// </summary>
        internal class RayMapper
        {
            const float _SEARCH_DISTANCE = 0.28f;

            HitInformation _originRay;
            HitInformation _topRay;
            HitInformation _leftRay;
            HitInformation _rightRay;
            HitInformation _bottomRay;
            public string DebugString { get; private set; }

            public HitInformation CheckHit(BouncePhysics.HitInfo hit, SerializableCollisionQueryFilter filter)
            {
                // The offset rays below replace their stickToWall with a distance check against
                // this origin hit. After that, stickToWall on them means "landed within 0.75 of
                // the origin's distance", not "is a wall".
                _originRay = new HitInformation(hit);

                _topRay = GetHitInformation(GetRayWithOffset(new Vector2(0, _SEARCH_DISTANCE), _originRay.Position), filter);
                _topRay.stickToWall = CheckHitValidity(_originRay, _topRay);

                _leftRay = GetHitInformation(GetRayWithOffset(new Vector2(-_SEARCH_DISTANCE, 0), _originRay.Position), filter);
                _leftRay.stickToWall = CheckHitValidity(_originRay, _leftRay);

                _rightRay = GetHitInformation(GetRayWithOffset(new Vector2(_SEARCH_DISTANCE, 0), _originRay.Position), filter);
                _rightRay.stickToWall = CheckHitValidity(_originRay, _rightRay);

                _bottomRay = GetHitInformation(GetRayWithOffset(new Vector2(0, -_SEARCH_DISTANCE), _originRay.Position), filter);
                _bottomRay.stickToWall = CheckHitValidity(_originRay, _bottomRay);

                // When the origin is not a wall and the ray above it hit close by, the top hit is
                // returned in place of the origin.
                if (CheckIfLowerCorner())
                {
                    return _topRay;
                }

                DebugString = "No modification was made";
                return _originRay;
            }

            /// <summary>
            /// A miss returns a default HitInformation with a distance of 0 and hitWall false.
            /// CheckHitValidity then compares the origin's distance against 0.
            /// </summary>
            HitInformation GetHitInformation(Ray ray, SerializableCollisionQueryFilter filter)
            {
                if (CameraController.Raycast.GetRayPoint(ray, out BouncePhysics.HitInfo hit, filter))
                {
                    DebugExtension.DebugWireSphere(hit.point, Color.blue, 0.05f, 0, true);
                    return new HitInformation(hit);
                }
                return new HitInformation();
            }

            /// <summary>
            /// Offset hits within 0.75 of the origin's distance are treated as the same surface.
            /// For example, 10.0 against 10.6 is valid, but 10.0 against 11.0 is not.
            /// </summary>
            bool CheckHitValidity(HitInformation originalHit, HitInformation offsetHit)
            {
                if (Math.Abs(originalHit.Distance - offsetHit.Distance) > 0.75f)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Moves the target point along the camera's right and up axes and builds a ray from
            /// the camera position through it. On screen, the new ray lands next to the original
            /// hit.
            /// </summary>
            Ray GetRayWithOffset(Vector2 offset, Vector3 originPosition)
            {
                Transform camTransform = CameraController.GetCamera().transform;

                originPosition += camTransform.right * offset.x;
                originPosition += camTransform.up * offset.y;

                Vector3 rayOrigin = camTransform.position;
                Vector3 rayDirection = originPosition - rayOrigin;
                rayDirection.Normalize();

                return new Ray(rayOrigin, rayDirection);
            }

            bool CheckIfLowerCorner()
            {
                if (!_originRay.stickToWall && _topRay.stickToWall)
                {
                    DebugString = "Found a lower corner. probably";
                    return true;
                }

                return false;
            }
        }


        /// <summary>
        /// These read the live state of the modifier buttons, so a state can react to a modifier
        /// that was already held when it began.
        /// </summary>
        protected bool VerticalModDown { get { return ControllerManager.Modifiers.BtnVerticalMod.IsDown; } }
        protected bool RotationModDown { get { return ControllerManager.Modifiers.BtnRotationMod.IsDown; } }
        protected bool SnapModDown { get { return ControllerManager.Modifiers.BtnSnapObjectModifier.IsDown; } }
        protected bool SlideModDown { get { return ControllerManager.Modifiers.BtnSlideObjectModifier.IsDown; } }

        protected static BuildPlane BuildPlane { get { return BoardToolManager.BuildPlane; } }
        protected AssetHolder Holder { get { return _owner._assetHolder; } }

        public enum States
        {
            Initialize,
            Move,
            Rotate,
            Vertical,
            DragSpawn,
            Slide,
            Snap,
        }

        protected State(string name, TileBuilderBoardTool owner) : base(name, owner)
        {
        }
        public virtual void OnCameraClick(CameraController.CameraClickEvent click) { }
        /// <summary>
        /// Warps the system cursor to the preview's bottom centre, so the next cursor-driven move
        /// starts where the tile is.
        /// </summary>
        internal virtual void MoveCursorToCurrentTilePreviewLocation()
        {

            MouseManager.SetCursorWorldPosition(Holder.CenterPos);
        }

        /// <summary>
        /// Intersects the camera ray with a horizontal plane through pos and returns that point. If
        /// the ray is parallel to the plane or points away from it, pos is returned unchanged.
        /// </summary>
        protected float3 GetCursorPlanePosition(float3 pos)
        {
            Ray ray = CameraController.GetCameraRay();
            Plane plane = new Plane(Vector3.down, pos);

            if (plane.Raycast(ray, out float distance))
            {
                return ray.GetPoint(distance);
            }

            return pos;
        }

        public virtual void Rotate90Degrees()
        {
            Holder.Rotate(90);
        }

        /// <summary>
        /// The base handlers only react to presses. Each mode overrides its own button to leave on
        /// release.
        /// </summary>
        public virtual void VerticalButton(bool value)
        {
            if (value)
                _owner._stateMachine.SwitchState(State.States.Vertical);
        }
        public virtual void RotationButton(bool value)
        {
            if (value)
                _owner._stateMachine.SwitchState(State.States.Rotate);
        }
        public virtual void SlideButton(bool value)
        {
            if (value)
                _owner._stateMachine.SwitchState(State.States.Slide);
        }
        public virtual void SnapButton(bool value)
        {
            if (value)
                _owner._stateMachine.SwitchState(State.States.Snap);
        }
        /// <summary>
        /// The default state is Slide while the build-plane preview is visible, and Move otherwise.
        /// </summary>
        protected void SwitchToDefaultTool()
        {
            if (BuildPlane.IsPreview)
            {
                _owner._stateMachine.SwitchState(TileBuilderBoardTool.State.States.Slide);
            }
            else
            {
                _owner._stateMachine.SwitchState(TileBuilderBoardTool.State.States.Move);
            }
        }

        /// <summary>
        /// On press, it records the screen position and the snapped preview bounds as the array
        /// anchor. While the button is held, a drag of more than 5 pixels shows the build plane at
        /// the anchor's bottom and switches to DragSpawn. A held button that was already down when
        /// the tool began is ignored, so the click that picked the tile up cannot start a drag.
        /// </summary>
        protected bool CheckForDragSpawn(CameraController.CameraClickEvent click)
        {
            if (click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.DOWN)
            {
                _owner._onClickPos = click.position;
                _owner._dragStartLocation = click.position;
                _owner._startBound = Holder.GetWorldSnappedBound();

            }

            if (click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.WHILE_DOWN)
            {
                if (_owner.MouseIDHeldAtBegin(0))
                {
                    return false;
                }

                if (Vector2.Distance(_owner._dragStartLocation, click.position) > 5)
                {
                    BoardToolManager.BuildPlane.PreviewBuildPlane(true, _owner._startBound.min.y, showEditButtons: false);
                    _owner._stateMachine.SwitchState(State.States.DragSpawn);
                    _owner.ResetIdleTimer();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Handles a left-button release. If the button was pressed after the tool began, one tile
        /// is placed and the tool stays active. If the same press began the tool, a tile is placed
        /// and the tool exits through Back only when the idle time exceeds the tap time. A quick
        /// release just keeps holding the tile.
        /// </summary>
        public bool CheckForSingleTileSpawn(CameraController.CameraClickEvent click)
        {
            if (click.interactionType == CameraController.ClickEventInteraction.UP && click.buttonID == 0)
            {
                if (!_owner.MouseIDHeldAtBegin(0))
                {
                    Holder.Spawn();
                    return true;
                }
                else
                {
                    if (_owner.idleTimer > MouseManager.TapTime)
                    {
                        Holder.Spawn();
                        _owner.Back();
                        return true;
                    }
                }
            }

            return false;
        }

        public virtual void OnGUI() { }
    }
    /// <summary>
    /// Waits one frame after the setup, then chooses a working state. Fresh tiles always go to
    /// Move, while picked-up tiles follow any modifier already held.
    /// </summary>
    private class InitializeState : State
    {
        bool _skipFrame = true;

        public InitializeState(TileBuilderBoardTool owner) : base("Initialize State", owner) { }

        public override void Begin()
        {
            // Begin editing a new frame
            Holder.BeginFrame();

            // The flag is reset on every entry. Each return to Initialize, such as after an array
            // is placed, therefore waits one frame again.
            _skipFrame = true;

            Bounds bounds = _setupBounds;
            float3 worldPositionCenterBottomBounds = new float3(bounds.center.x, bounds.min.y, bounds.center.z);

            // A tile picked up from the board places the cursor and indicator at the bottom centre
            // of its original bounds. A fresh tile uses the preview's own bottom centre.
            if (_alreadyOnBoard)
            {
                MouseManager.SetCursorWorldPosition(worldPositionCenterBottomBounds);
                _owner._indicator.gameObject.SetActive(true);
                _owner._indicator.transform.position = worldPositionCenterBottomBounds;
            }
            else
            {
                _owner._indicator.gameObject.SetActive(true);
                _owner._indicator.transform.position = Holder.CenterPos;
            }

            MoveCursorToCurrentTilePreviewLocation();
            // Sets the hover lift to 0.2 at once, without a tween.
            Holder.Hover(false);
        }

        public override void Update()
        {
            if (_skipFrame)
            {
                _skipFrame = false;
                return;
            }

            if (!_alreadyOnBoard)
            {
                _owner._stateMachine.SwitchState(State.States.Move);
                return;
            }

            if (RotationModDown)
            {
                _owner._stateMachine.SwitchState(State.States.Rotate);
                return;
            }
            else if (VerticalModDown)
            {
                _owner._stateMachine.SwitchState(State.States.Vertical);
                return;
            }
            else if (SlideModDown)
            {
                _owner._stateMachine.SwitchState(State.States.Slide);
                return;
            }

            _owner._stateMachine.SwitchState(State.States.Move);
        }
    }
    /// <summary>
    /// The default mode. The preview follows the cursor over surfaces or the build plane, is pushed
    /// out from walls, is raised out of overlaps, and is tinted when the result is still illegal.
    /// </summary>
    private class MoveState : State
    {
        HitInformation debugHitInfo;

        RayMapper _rayMapper = new RayMapper();

        bool _enableFixes = true;

        private float3 _previousCursorLocation = float3.zero;

        public MoveState(TileBuilderBoardTool owner) : base("Move State", owner) { }

        public override void Begin()
        {
            Holder.BeginFrame();
            Holder.Hover(true);
            MoveCursorToCurrentTilePreviewLocation();

            base.Begin();
        }
        /// <summary>
        /// Debug labels showing the latest hit and the ray mapper's message.
        /// </summary>
        public override void OnGUI()
        {
            GUILayout.Space(50);

            GUILayout.Label("position: " + debugHitInfo.Position.ToString());
            GUILayout.Label("normal: " + debugHitInfo.Normal.ToString());
            GUILayout.Label("horizontal normal: " + debugHitInfo.horizontalHitNormal.ToString());
            GUILayout.Label("hit wall: " + debugHitInfo.hitWall.ToString());

            GUILayout.Label(_rayMapper.DebugString);
        }

        public override void Update()
        {
            NewUpdate();
        }

        /// <summary>
        /// The preview is not moved while the camera is panning or rotating. A tile picked up from
        /// the board first slides on its pickup plane. Once it is more than 0.5 units from its
        /// original centre, it is released into normal placement and both pickup flags are cleared.
        /// </summary>
        public void NewUpdate()
        {

            if (CameraController.IsPanning || CameraController.IsRotating)
            {
                return;
            }

            // Not the prettiest, but it works
            if (_owner._pickedUp && _alreadyOnBoard)
            {
                Ray ray = CameraController.GetCameraRay();

                // Keep the object correct distance away from the cursor;
                if (_setupPlane.Raycast(CameraController.GetCameraRay(), out var distance))
                {
                    Holder.CenterPos = ray.GetPoint(distance);
                }

                if (Vector3.Distance(Holder.GetWorldBounds().center, _setupBounds.center) > 0.5f)
                {
                    _owner._pickedUp = false;
                    _alreadyOnBoard = false;
                }
                else
                {
                    return;
                }
            }




            // Get the current Pixelptr and buildplane distance
            Vector3 buildPlanePoint = MouseManager.CalculateBuildHeightPosition(out float distanceToBuildHeightPosition);

            HitInformation hitInformation;
            if (CameraController.Raycast.GetRayPoint(out BouncePhysics.HitInfo hit, _owner._pointSelectionLayerMask, 0.05f))
            {
                _owner._indicator.gameObject.SetActive(true);

                hitInformation = new HitInformation(hit);
                // When the build plane is in use and nearer than the surface hit, the plane point
                // wins and is treated as a flat floor with no wall behaviour.
                if (BoardToolManager.BuildPlane.IsInUse && distanceToBuildHeightPosition < hitInformation.Distance)
                {
                    hitInformation.Position = buildPlanePoint;
                    hitInformation.Normal = Vector3.up;
                    hitInformation.stickToWall = false;
                    hitInformation.hitWall = false;
                }
            }
            else // If we fail to hit, disable the cursor indicator and just reset the central position
            {
                _owner._indicator.gameObject.SetActive(false);
                return;
            }

            debugHitInfo = hitInformation;

            _owner._indicator.transform.position = hitInformation.Position;
            // CenterPos is the preview's bottom centre, so the tile sits on the hit point before
            // the corrections below.
            Holder.CenterPos = hitInformation.Position;

            

            // First we auto place the object, using the build height position height value
            // then we see if we hit an roof
            // then we stick it to the roof
            // then we make shure it is not flat on the ground

            BouncePhysics.HitInfo roofHit = default;
            // On a wall, the preview is pushed out along the flattened normal by its half extents,
            // so its side touches the wall. For example, a normal of (1,0,0) and extents of
            // (1,0.5,2) move it +1 in x. A short downward box cast with shrunk bounds then looks
            // for something under it, and if there is something, the tile returns to the hit point
            // and is lifted clear.
            if(hitInformation.hitWall && hitInformation.stickToWall)
            {
                Bounds worldBounds = Holder.GetWorldBounds();

                Holder.CenterPos += (Vector3)((float3)hitInformation.horizontalHitNormal * new float3(worldBounds.extents.x,0,worldBounds.extents.z));

                Bounds snapedBounds = Holder.GetWorldSnappedBound();
                snapedBounds.Expand(-0.1f);
                if(BouncePhysics.BoxCast(snapedBounds.center,snapedBounds.extents, Vector3.down, out roofHit, Quaternion.identity, 0.75f, _owner._tileLayerMask))
                {
                    Holder.CenterPos = hitInformation.Position;

                    if(_owner.FindLegalBoundsAbove(Holder.GetWorldSnappedBound(), out var result, 4,out bool noModificationsNeeded, new float3(-0.05f,-0.05f,-0.05f)))
                    {
                        var pos = Holder.CenterPos;
                        pos.y = result.min.y;
                        Holder.CenterPos = pos;
                    }

                }
            }
            else
            {
                // On a floor, the tile is raised in steps of 0.25, up to 0.75, until its shrunk
                // snapped bounds no longer overlap tiles. Its bottom is then put at the found
                // height.
                if (_owner.FindLegalBoundsAbove(Holder.GetWorldSnappedBound(), out var result, 4, out bool noModificationsNeeded, new float3(-0.05f, -0.05f, -0.05f)))
                {
                    var pos = Holder.CenterPos;
                    pos.y = result.min.y;
                    Holder.CenterPos = pos;
                }
            }

            // The final check shrinks the snapped bounds by 0.05 and also swaps the preview
            // shader. A tile still overlapping after the corrections is shown in the preview
            // shader.
            Bounds checkBounds = Holder.GetWorldSnappedBound();
            checkBounds.Expand(-0.05f);

            CheckAndSetIfLegal(checkBounds, true);
        }

        /// <summary>
        /// When the snapped bounds are illegal, it casts flat rays from the tile's world centre
        /// toward its four bottom corners. It tries them in the order max-z/min-x, max-z/max-x,
        /// min-z/min-x, min-z/max-x. The first corner ray that points along the snap direction and
        /// hits a steep surface supplies the returned hit.
        /// </summary>
        private bool TryMovingOutOfTheWay(out HitInformation hitInfo)
        {
            // Checking if the picked position is ileagal
            // If it is, (a) check if we hit a object we can move it, and if not (c) snap the object outside the ileagal area

            Bounds boundsTestBase = Holder.GetWorldSnappedBound();
            boundsTestBase.Expand(-0.05f);

            SnapSearch snapDirectionStruct = new SnapSearch();

            if (!CheckAndSetIfLegal(boundsTestBase, false))
            {
                Bounds worldtile = Holder.GetWorldBounds();

                Vector3 position = boundsTestBase.center;

                snapDirectionStruct.worldBoundsCenter = worldtile.center;
                // The snap direction points from the unsnapped world centre to the snapped centre.
                // Only corners on that side are probed.
                snapDirectionStruct.snapDirection = position - snapDirectionStruct.worldBoundsCenter;
                snapDirectionStruct.snapDirection.Normalize();

                Vector3 topLeft = new Vector3(worldtile.min.x, worldtile.min.y, worldtile.max.z);
                Vector3 topRight = new Vector3(worldtile.max.x, worldtile.min.y, worldtile.max.z);
                Vector3 bottomLeft = new Vector3(worldtile.min.x, worldtile.min.y, worldtile.min.z);
                Vector3 bottomtRight = new Vector3(worldtile.max.x, worldtile.min.y, worldtile.min.z);

                // Corner vectors are measured from CenterPos, and their length limits how far each
                // probe ray reaches.
                Vector3 topLeftLocal = topLeft - Holder.CenterPos;
                Vector3 topRightLocal = topRight - Holder.CenterPos;
                Vector3 botLeftLocal = bottomLeft - Holder.CenterPos;
                Vector3 botrightLocal = bottomtRight - Holder.CenterPos;

                if (GetPointPastAndSetClosest(topLeftLocal, out var foundHit1, ref snapDirectionStruct))
                {
                    hitInfo = foundHit1;
                    return true;
                }
                else if (GetPointPastAndSetClosest(topRightLocal, out var foundHit2, ref snapDirectionStruct))
                {
                    hitInfo = foundHit2;
                    return true;
                }
                else if (GetPointPastAndSetClosest(botLeftLocal, out var foundHit3, ref snapDirectionStruct))
                {
                    hitInfo = foundHit3;
                    return true;
                }
                else if (GetPointPastAndSetClosest(botrightLocal, out var foundHit4, ref snapDirectionStruct))
                {
                    hitInfo = foundHit4;
                    return true;
                }
            }

            hitInfo = new HitInformation();
            return false;
        }

        /// <summary>
        /// Another placement pass. It computes a pivot from the cursor hit, snaps it, searches up
        /// to 16 steps of 0.25 for free space, and on a climb moves the pivot to where the camera
        /// ray meets the raised floor. Pickup handling works as in NewUpdate, except
        /// _alreadyOnBoard is left unchanged.
        /// </summary>
        public void DummyUpdate()
        {
            DebugExtension.DebugWireSphere(Holder.CenterPos, Color.green, 0.1f, 0, true);

            if (CameraController.IsPanning || CameraController.IsRotating)
            {
                return;
            }

            if (Holder.Asset == null)
            {
                return;
            }

            if (_owner._pickedUp && _alreadyOnBoard)
            {
                Ray ray = CameraController.GetCameraRay();

                if (_setupPlane.Raycast(CameraController.GetCameraRay(), out var distance))
                {
                    Holder.CenterPos = ray.GetPoint(distance);
                }

                if (Vector3.Distance(Holder.GetWorldBounds().center, _setupBounds.center) > 0.5f)
                {
                    _owner._pickedUp = false;
                }
                else
                {
                    return;
                }
            }

            float3 cursorPosition = float3.zero;
            float3 buildPlanePoint = MouseManager.CalculateBuildHeightPosition(out float distanceToBuildHeightPosition);

            HitInformation hitInformation;
            if (CameraController.Raycast.GetRayPoint(out BouncePhysics.HitInfo hit, _owner._pointSelectionLayerMask, 0.1f))
            {
                _owner._indicator.gameObject.SetActive(true);

                hitInformation = new HitInformation(hit);
                if (BoardToolManager.BuildPlane.IsInUse && distanceToBuildHeightPosition < hitInformation.Distance)
                {
                    hitInformation.Position = buildPlanePoint;
                    hitInformation.Normal = Vector3.up;
                    hitInformation.stickToWall = false;
                    hitInformation.hitWall = false;
                }

                cursorPosition = hitInformation.Position;
            }
            else
            {
                _owner._indicator.gameObject.SetActive(false);
                return;
            }

            debugHitInfo = hitInformation;

            Vector3 cursorPoint = cursorPosition;
            _owner._indicator.transform.position = cursorPoint;

            Bounds worldBounds = Holder.GetWorldBounds();
            Vector3 pivotOffset = Holder.CalculatePivotOffset();
            Vector3 flatPivotOffset = pivotOffset;
            flatPivotOffset.y = 0;

            Vector3 newPivot = cursorPoint + flatPivotOffset;

            // A wall hit moves the target 0.175 against the flattened normal. A floor hit keeps
            // the cursor point.
            float3 targetPosition = hitInformation.hitWall ? cursorPoint - hitInformation.horizontalHitNormal * 0.175f : cursorPoint;

            if (hitInformation.hitWall && hitInformation.stickToWall)
            {
                // For steep walls, the tile is also moved out by its half extents along the normal
                // and lowered by 0.25 before the pivot is rebuilt.
                targetPosition += (float3)hitInformation.horizontalHitNormal * new float3(worldBounds.extents.x, 0, worldBounds.extents.z);
                targetPosition += new float3(0, -0.25f, 0);
                newPivot = (Vector3)targetPosition + flatPivotOffset;
            }

            // The snap flags are true for any axis narrower than 0.7, and they are passed to the
            // half-map conversion together with the flattened pivot offset.
            Vector3 snappedPivot = Explorer.ConvertV3ToHalfMapV3((Vector3)targetPosition + flatPivotOffset, worldBounds.size.x < 0.7f, worldBounds.size.z < 0.7f);
            worldBounds = new Bounds(snappedPivot - pivotOffset, worldBounds.size);

            // If the search had to climb, the cursor ray is intersected with the plane at the
            // raised bottom. The pivot then stays under the cursor at that height instead of at
            // the lower hit.
            if (_owner.FindLegalBoundsAbove(worldBounds, out Bounds legalBounds, 16, out bool noSearchRequired, new float3(-0.05f, -0.05f, -0.05f)))
            {
                if (!noSearchRequired)
                {
                    Plane plane = new Plane(Vector3.down, new Vector3(0, legalBounds.min.y, 0));
                    if (plane.Raycast(CameraController.GetCameraRay(), out float planeDistance))
                    {
                        newPivot = CameraController.GetCameraRay().GetPoint(planeDistance) + flatPivotOffset;
                    }
                }
            }

            _previousCursorLocation = hit.point;

            Bounds checkBounds = new Bounds(worldBounds.center, worldBounds.size);
            checkBounds.Expand(-0.1f);

            CheckAndSetIfLegal(checkBounds, false);

            // The horizontal position comes from the cursor-based pivot, and the height comes from
            // the snapped pivot.
            Holder.PivotPos = new Vector3(newPivot.x, snappedPivot.y, newPivot.z);
        }

        /// <summary>
        /// Probes one corner direction. Only corners less than 90 degrees from the snap direction
        /// cast a ray. The ray starts 0.1 above the world centre and is as long as the corner
        /// vector. The result is true only for a steep hit. The search struct is passed by
        /// reference but only read.
        /// </summary>
        bool GetPointPastAndSetClosest(Vector3 dir, out HitInformation hitOut, ref SnapSearch search)
        {
            hitOut = new HitInformation();

            Vector3 normalizedDir = dir.normalized;
            float dot1 = Vector3.Dot(normalizedDir, search.snapDirection);
            if (dot1 > 0.0f)
            {
                Debug.DrawRay(search.worldBoundsCenter + new Vector3(0, 0.1f, 0), dir, Color.cyan);

                BouncePhysics.HitInfo flatVectorHit = default;
                if (BouncePhysics.Raycast(new Ray(origin: search.worldBoundsCenter + new Vector3(0, 0.1f, 0), dir.normalized), out flatVectorHit, dir.magnitude, _owner._pointSelectionLayerMask))
                {
                    hitOut = new HitInformation(flatVectorHit);

                    return hitOut.stickToWall;
                }
            }
            return false;
        }




        /// <summary>
        /// Tests the bounds against the tile filter and stores the result in legalPlacement. When
        /// setShader is true, it also switches between the normal and preview shaders to match.
        /// </summary>
        bool CheckAndSetIfLegal(Bounds checkBound, bool setShader = false)
        {
            if (_owner.CheckIfBoundsAreLegal(checkBound))
            {
                if (setShader)
                {
                    _owner.ChangeBackFromPreviewShader();
                }
                _owner.legalPlacement = true;
                return true;
            }
            else
            {
                _owner.legalPlacement = false;
                if (setShader)
                {
                    _owner.ChangeToPreviewShader();
                }

                return false;
            }
        }

        /// <summary>
        /// Only the left button is handled. A detected drag takes priority over placing a single
        /// tile on release.
        /// </summary>
        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            if (click.buttonID != 0)
            {
                return;
            }

            if (CheckForDragSpawn(click))
            {
                return;
            }

            CheckForSingleTileSpawn(click);
            base.OnCameraClick(click);
        }

        /// <summary>
        /// Restores the normal shaders so an illegal-placement tint does not carry into other
        /// modes.
        /// </summary>
        public override void End()
        {
            _owner.ChangeBackFromPreviewShader();
            base.End();
        }

        /// <summary>
        /// The snap direction and the world-bounds centre shared by the four corner probes.
        /// </summary>
        struct SnapSearch
        {
            public Vector3 snapDirection;
            public Vector3 worldBoundsCenter;
        }
    }
    /// <summary>
    /// While the rotation modifier is held, the direction from the start point to the cursor on the
    /// ground plane picks a quarter-turn angle for the tile. An arrow marks the facing side.
    /// </summary>
    private class RotateState : State
    {
        float3 _startPosition;
        float3 _indicatorStartPosition;

        Matrix4x4 mat = new Matrix4x4();

        public RotateState(TileBuilderBoardTool owner) : base("Rotate State", owner) { }

        public override void Begin()
        {
            Holder.BeginFrame();
            // Snapping first means the rotation pivots around a grid-aligned position.
            Holder.SnapToGrid();

            _indicatorStartPosition = _owner._indicator.transform.position;

            _startPosition = Holder.CenterPos;
            _startPosition.y = Holder.PivotPos.y;

            // The start point is the cursor's projection at pivot height, and later cursor
            // positions are measured from it.
            _startPosition = GetCursorPlanePosition(_startPosition);

            MouseManager.ShowCursor();
            _owner._arrowIndicator.SetActive(true);
            Holder.NoHover(true);
        }

        public override void Update()
        {
            float3 pos = GetCursorPlanePosition(_startPosition);

            _owner._indicator.transform.position = pos;

            // Small movements within 0.2 of the start are ignored, so the angle does not jitter
            // near the centre.
            if (Vector3.Distance(_startPosition, pos) > 0.2f)
            {
                var rotvec = pos - _startPosition;

                Vector2 dir = new Vector2(rotvec.x, rotvec.z);
                dir.Normalize();

                // The unsigned angle from +Z is rounded to a multiple of 90, and the sign of the x
                // component sets its direction. For example, a direction of (1,0) gives +90, and
                // (-1,0) gives -90, which MathMod turns into 270 after subtracting the orientation
                // offset.
                float angle = Vector2.Angle(dir, Vector2.up);

                float snapValue = 90f;

                angle = (Mathf.Round(angle / snapValue)) * snapValue;

                angle = math.dot(dir, Vector2.right) > 0 ? angle : -angle;

                int newAngle = ((MathMod((int)(angle - Holder.OrientationOffset), 360)));
                // The rotation is applied only when the new angle differs from the current one by
                // more than 5 degrees. The tile is not rotated again while the cursor stays in the
                // same quadrant.
                if (Math.Abs(Holder.Angle - newAngle) > 5)
                {
                    Holder.SetRotation(newAngle);
                }
            }

            // The arrow is placed on the bounds edge in the facing direction. Its distance is
            // lerped between the local x and z extents by how well the rotated forward vector
            // lines up with the holder's forward.
            Bounds localBounds = Holder.GetLocalBounds();
            Transform objTransform = Holder.Transform;

            mat.SetTRS(Vector3.zero, Quaternion.Euler(0, (Holder.Angle + Holder.OrientationOffset), 0), Vector3.one);

            // Get weighting of object bounds local forward vector versus global forward vector
            float forwardVecDot = Mathf.Abs(Vector3.Dot(mat.MultiplyVector(Vector3.forward), Holder.Transform.forward));

            // Lerp between the local x and z extents
            float extent = Mathf.Lerp(localBounds.extents.x, localBounds.extents.z, forwardVecDot);

            _owner._arrowIndicator.transform.forward = Quaternion.Euler(0, Holder.OrientationOffset, 0) * objTransform.forward;
            _owner._arrowIndicator.transform.position = Holder.CenterPos + mat.MultiplyPoint3x4(new Vector3(0f, 0f, extent));
        }

        /// <summary>
        /// Releasing the rotation modifier returns to Move, or to Slide if the build plane is
        /// previewed.
        /// </summary>
        public override void RotationButton(bool value)
        {
            if (!value)
            {
                SwitchToDefaultTool();
            }
        }

        /// <summary>
        /// A click while rotating can place a tile but never starts a drag.
        /// </summary>
        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            CheckForSingleTileSpawn(click);
        }

        /// <summary>
        /// Puts the indicator back where it was when rotation began.
        /// </summary>
        public override void End()
        {
            _owner._indicator.transform.position = _indicatorStartPosition;
            _owner._arrowIndicator.SetActive(false);
        }
    }
    /// <summary>
    /// Moves the tile only vertically while the vertical modifier is held. Its x and z stay at the
    /// start position, and y follows the cursor sampled on a vertical plane.
    /// </summary>
    private class VerticalState : State
    {
        float3 _startPosition;
        float3 _currentPosition = float3.zero;

        float _startYOffset;


        public VerticalState(TileBuilderBoardTool owner) : base("Vertical State", owner) { }

        public override void Begin()
        {
            Holder.BeginFrame();
            Holder.SnapToGrid();
            MoveCursorToCurrentTilePreviewLocation();

            _startPosition = Holder.CenterPos;
            _owner._indicator.gameObject.SetActive(true);

            Holder.NoHover(true);

            BoardToolManager.BuildPlane.PreviewBuildPlane(true, Holder.CenterPos.y, showEditButtons: false);
            // Records the gap between the cursor's sampled height and the tile, so the tile does
            // not jump when the mode begins. For example, a start y of 2 with a sample of 2.7
            // gives an offset of 0.7. A later sample of 3.7 then puts the tile at y 3.0.
            _startYOffset = _owner.SampleOnVerticalPlane(_startPosition, CameraController.GetCameraRay()).y - _startPosition.y;

        }

        public override void Update()
        {
            float3 pos = _startPosition;

            _currentPosition = _owner.SampleOnVerticalPlane(_startPosition, CameraController.GetCameraRay());
            pos.y = _currentPosition.y - _startYOffset;

            BoardToolManager.BuildPlane.PreviewBuildPlane(true, Holder.CenterPos.y, showEditButtons: false);

            Holder.CenterPos = pos;
            Bounds bounds = Holder.GetWorldSnappedBound();

            Bounds horzBounds;
            horzBounds = new Bounds();
            // A column from ground height 0 up to the tile's bottom is drawn as a height guide.
            horzBounds.SetMinMax(new Vector3(bounds.min.x, 0, bounds.min.z),
                                 new Vector3(bounds.max.x, bounds.min.y, bounds.max.z));

            Indicators.DrawBounds(horzBounds, Quaternion.identity, 5);

            _owner._indicator.transform.position = Holder.CenterPos;
        }

        public override void VerticalButton(bool value)
        {
            if (!value)
            {
                SwitchToDefaultTool();
            }
        }

        public override void End()
        {
            _owner._arrowIndicator.SetActive(false);
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            if (CheckForDragSpawn(click))
            {
                return;
            }

            CheckForSingleTileSpawn(click);
        }
    }
    /// <summary>
    /// Sizes a rectangular array while the left button is dragged. The work happens in
    /// OnCameraClick, which receives the held-button events, while Update only draws the last
    /// computed bounds.
    /// </summary>
    private class DragSpawnState : State
    {
        Bounds _drawBounds;

        public DragSpawnState(TileBuilderBoardTool owner) : base("Drag Spawn State", owner) { }

        public override void Begin()
        {

            ToolIndicatorUI.EnableSizeIndicator();

            Holder.Hover(true);
            Holder.BeginFrame();
        }

        public override void Update()
        {
            Indicators.DrawBounds(_drawBounds, Quaternion.identity, 4);

            _owner._indicator.transform.position = Holder.CenterPos; // #### Hack but whatever
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            Holder.BeginFrame();

            Bounds startbound = new Bounds(_owner._startBound.center, _owner._startBound.size);

            // The cursor is projected at the anchor's bottom height, so the array stays on one
            // level.
            float3 mousePosition = GetCursorPlanePosition(_owner._startBound.min);
            Holder.CenterPos = mousePosition;
            startbound.Encapsulate(Holder.GetWorldSnappedBound());

            // The order of the following operations matter and cant be changed.
            // Why? ¯\_(ツ)_/¯

            float xDiv = Mathf.RoundToInt(_owner._startBound.size.x);
            float zDiv = Mathf.RoundToInt(_owner._startBound.size.z);

            // The divisors are the anchor tile's footprint rounded to whole units. Zero is
            // replaced by 1 so the divisions below cannot divide by zero.
            xDiv = xDiv == 0 ? 1 : xDiv;
            zDiv = zDiv == 0 ? 1 : zDiv;

            // The dragged extent becomes a whole number of tiles, at least one. For example, with
            // a 2-wide tile, an extent of 7 gives 3.5, which rounds to 4 tiles or 8 units, while
            // an extent of 3 gives 1.5, which is below 1.75 and becomes 1 tile or 2 units.
            float xSize = startbound.size.x / xDiv;
            xSize = (xSize < 1.75f) ? 1 : Mathf.Round(xSize);
            xSize *= xDiv;

            float zSize = startbound.size.z / zDiv;
            zSize = (zSize < 1.75f) ? 1 : Mathf.Round(zSize);
            zSize *= zDiv;

            // The drag direction decides which edge stays fixed. A negative component keeps the
            // max edge and grows toward min, and a positive one does the reverse. A zero component
            // keeps the encapsulated extent on that axis.
            Vector3 dir = (Vector3)mousePosition - _owner._startBound.center;

            Vector3 minBounds = new Vector3(dir.x < 0 ? startbound.max.x - xSize : startbound.min.x,
                                            startbound.min.y,
                                            dir.z < 0 ? startbound.max.z - zSize : startbound.min.z);

            Vector3 maxBounds = new Vector3(dir.x > 0 ? startbound.min.x + xSize : startbound.max.x,
                                            startbound.max.y,
                                            dir.z > 0 ? startbound.min.z + zSize : startbound.max.z);

            _drawBounds = new Bounds();
            Bounds drawFullBounds = new Bounds();

            drawFullBounds.SetMinMax(minBounds, maxBounds);

            // The drawn bounds clamp each side to ArrayLimit (100), while drawFullBounds keeps the
            // full size used for placement.
            minBounds = new Vector3(dir.x < 0 ? startbound.max.x - Mathf.Min(xSize, AssetHolder.ArrayLimit) : startbound.min.x,
                                           startbound.min.y,
                                           dir.z < 0 ? startbound.max.z - Mathf.Min(zSize, AssetHolder.ArrayLimit) : startbound.min.z);

            maxBounds = new Vector3(dir.x > 0 ? startbound.min.x + Mathf.Min(xSize, AssetHolder.ArrayLimit) : startbound.max.x,
                                            startbound.max.y,
                                            dir.z > 0 ? startbound.min.z + Mathf.Min(zSize, AssetHolder.ArrayLimit) : startbound.max.z);


            _drawBounds.SetMinMax(minBounds, maxBounds);

            // Past ArrayActualDrawLimit (120) on either axis, the preview shader marks the array
            // as too large, and SpawnArray refuses it.
            if ((drawFullBounds.size.x > AssetHolder.ArrayActualDrawLimit) || (drawFullBounds.size.z > AssetHolder.ArrayActualDrawLimit))
            {
                _owner.ChangeToPreviewShader();
            }
            else
            {
                _owner.ChangeBackFromPreviewShader();
            }

            // On release with mouse focus, the array is placed. The preview is then set up again
            // at the cursor with the same angle, and Initialize runs again, so the tool keeps
            // holding the same tile.
            if (click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.UP)
            {
                if (MouseManager.HasFocus)
                {
                    Holder.SpawnArray(drawFullBounds);
                    SetupTileForPlacement(Holder.Asset.AssetId, mousePosition, Holder.Angle, Holder.GetWorldBounds());

                    _owner._stateMachine.SwitchState(State.States.Initialize);
                }
            }

            // The size indicator shows the unclamped sizes, rounded to whole world units.
            ToolIndicatorUI.UpdateSizeIndicator((Vector3)mousePosition, Mathf.RoundToInt(xSize), Mathf.RoundToInt(zSize));
        }

        public override void VerticalButton(bool value)
        {
            if (!value)
            {
                SwitchToDefaultTool();
            }
        }

        /// <summary>
        /// Puts the cursor back on the preview so the next mode continues from where the array
        /// ended.
        /// </summary>
        public override void End()
        {
            MoveCursorToCurrentTilePreviewLocation();
            ToolIndicatorUI.DisableSizeIndicator();
            _owner._arrowIndicator.SetActive(false);
        }
    }
    /// <summary>
    /// Moves the tile's bottom centre along the build height under the cursor while the slide
    /// modifier is held or the build plane is previewed.
    /// </summary>
    private class SlideState : State
    {
        bool _hasPressedShiftDuringState = false;


        float3 _currentPosition = float3.zero;

        public SlideState(TileBuilderBoardTool owner) : base("Slide State", owner) { }

        public override void Begin()
        {
            Holder.BeginFrame();
            Holder.SnapToGrid();
            Holder.NoHover(true);

            BoardToolManager.BuildPlane.PreviewBuildPlane(true, Holder.CenterPos.y, showEditButtons: false);

            MoveCursorToCurrentTilePreviewLocation();

            // The flag only records presses made inside this state, because the press that entered
            // it was handled by the previous state.
            _hasPressedShiftDuringState = false;
        }


        public override void Update()
        {
            // The build height position already includes the plane's height, so the tile rides on
            // the plane.
            float3 point = MouseManager.CalculateBuildHeightPosition();

            Holder.CenterPos = point;

            _owner._indicator.transform.position = Holder.CenterPos;
        }

        public override void SlideButton(bool value)
        {
            if (!value)
            {
                // If the modifier was pressed again inside this state while the plane was
                // previewed, releasing it re-anchors the tile at its current place. The setup
                // values are overwritten and the tile is marked as picked up, so Move keeps it on
                // this new plane until it is dragged 0.5 units away.
                if(TileBuilderBoardTool.State.BuildPlane.IsPreview && _hasPressedShiftDuringState)
                {
                    Holder.BeginFrame();

                    _setupPosition = Holder.PivotPos;
                    _setupAngle = Holder.Angle;
                    _setupCenterPosition = Holder.CenterPos;
                    _setupBounds = Holder.GetWorldBounds();
                    // The pickup plane passes through the bottom of the current bounds, and
                    // MoveState intersects the cursor ray with it.
                    _setupPlane = new Plane(Vector3.down, _setupBounds.min);

                    _owner._pickedUp = true;
                    _alreadyOnBoard = true;

                    BoardToolManager.BuildPlane.PreviewBuildPlane(false, _setupBounds.min.y, showEditButtons: false);

                }

                SwitchToDefaultTool();
            }
            else
            {
                _hasPressedShiftDuringState = true;
            }
        }

        public override void End()
        {
            _owner._arrowIndicator.SetActive(false);
        }
        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            if (CheckForDragSpawn(click))
            {
                return;
            }

            CheckForSingleTileSpawn(click);
        }
    }
    /// <summary>
    /// Snaps the held tile against a face of the placeable under the cursor. Along that face, it
    /// steps in multiples of the held tile's own size, starting from the neighbour's min corner.
    /// </summary>
    private class SnapState : State
    {
        private PlaceableHandle LastAsset { get { return _owner._lastPixelHoverAsset; } }

        public SnapState(TileBuilderBoardTool owner) : base("Snap State", owner) { }

        public override void Begin()
        {
            Holder.BeginFrame();
            Holder.SnapToGrid();
            Holder.NoHover(true);
        }

        public override void Update()
        {
            PixelPickingManager.PickedKind kind = PixelPickingManager.TryGetPicked(out var worldPosition, out var placeableRef, out var creatureBoardAsset, out var sourceComponent);

            // If anything other than a placeable is under the cursor, the last pick is cleared,
            // the cursor and help slot 1 are reset, and nothing is drawn this frame.
            if (kind != PixelPickingManager.PickedKind.Placeable)
            {
                LastAsset.Clear();
                MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Default);

                UI_HelpBar.ClearPrioritySlot(1);
                return;
            }

            if (LastAsset.ValidReplacement(placeableRef))
            {
                LastAsset.SetValue(placeableRef);
            }
            // ^--- For example, this function adjust selectionbound value.
            //      Notice that it does NOT change the pivot or object!

            if (TryRaycastBounds(CameraController.GetCameraRay(), LastAsset.SelectionBounds, out HitInformation hit))
            {
                Bounds selectionBounds = LastAsset.SelectionBounds;

                _owner._indicator.transform.position = hit.Position;

                Bounds holderWorldBounds = Holder.GetWorldBounds();

                float distanceFromMinToHitX = hit.Position.x - selectionBounds.min.x;
                float distanceFromMinToHitZ = hit.Position.z - selectionBounds.min.z;

                // The offset from the neighbour's min is floored to whole tile sizes. For example,
                // a min x of 10, a hit x of 13.4 and a tile 2 wide give 3.4 / 2 = 1.7, which
                // floors to 1, so the tile starts at x 12.
                float xValue  = distanceFromMinToHitX == 0 ? 0 : Mathf.Floor(distanceFromMinToHitX / holderWorldBounds.size.x) * holderWorldBounds.size.x;
                      xValue  = xValue + selectionBounds.min.x;

                if (hit.Position.y != 0)
                {
                    float yValue = Mathf.Floor(hit.Position.y / holderWorldBounds.size.y) * holderWorldBounds.size.y;
                }

                // Notice: Unlike the code it was copied from, assume tile size is in increments of 1m.
                //
                float zValue = distanceFromMinToHitZ == 0.0f ? 0.0f : Mathf.Floor(distanceFromMinToHitZ / holderWorldBounds.size.z) * holderWorldBounds.size.z;
                      zValue = zValue + selectionBounds.min.z;

                // Normals come from CheckVector as exact axis vectors, so equality picks the face.
                // The corner argument picks which corner of the held tile touches the face: -1
                // means min and +1 means max on each axis. The tile's min-z corner goes on the
                // front face, its max-z corner on the back, its min-x on the right, its max-x on
                // the left, and its min corner on the top.
                if (hit.Normal == Vector3.forward)
                {
                    // The hit plane; note that these aren't UVs and the next two orderings are correct but the final ordering isn't; it's really
                    // the (z, y) axes which form the plane.
                    //
                    Holder.SetPositionBasedOnCorners(new Vector3(xValue, selectionBounds.min.y, selectionBounds.max.z), new float2(-1, -1));
                }
                else if (hit.Normal == Vector3.back)
                {
                    Holder.SetPositionBasedOnCorners(new Vector3(xValue, selectionBounds.min.y, selectionBounds.min.z), new float2(-1, 1));
                }
                else if (hit.Normal == Vector3.right)
                {
                    Holder.SetPositionBasedOnCorners(new Vector3(selectionBounds.max.x, selectionBounds.min.y, zValue), new float2(-1, -1));
                }
                else if (hit.Normal == Vector3.left)
                {
                    Holder.SetPositionBasedOnCorners(new Vector3(selectionBounds.min.x, selectionBounds.min.y, zValue), new float2(1, -1));
                }
                else if (hit.Normal == Vector3.up)
                {
                    Holder.SetPositionBasedOnCorners(new Vector3(xValue, selectionBounds.max.y, zValue), new float2(-1, -1));
                }
            }

            Indicators.DrawBounds(LastAsset.SelectionBounds, Quaternion.identity, 4);
        }

        struct RayBoundsQuery
        {
            public Ray ray;
            public Bounds bounds;
        }

        /// <summary>
        /// Intersects the ray with the plane of one face and accepts the point only if it lies
        /// strictly inside the face on the face's two axes. A hit exactly on an edge is rejected.
        /// </summary>
        static bool CheckVector(Vector3 normal, CheckPlane planeOrientation, Vector3 planePosition, out HitInformation hit, ref RayBoundsQuery query)
        {
            Plane plane = new Plane(-normal, planePosition);

            if (plane.Raycast(query.ray, out var distance))
            {
                Vector3 point = query.ray.GetPoint(distance);

                switch (planeOrientation)
                {
                    case CheckPlane.XY:
                        if (point.x > query.bounds.min.x && point.x < query.bounds.max.x && point.y > query.bounds.min.y && point.y < query.bounds.max.y)
                        {
                            hit = new HitInformation
                            {
                                Position = point,
                                Normal = normal,
                                Distance = distance,
                            };
                            return true;
                        }
                        break;
                    case CheckPlane.XZ:
                        if (point.x > query.bounds.min.x && point.x < query.bounds.max.x && point.z > query.bounds.min.z && point.z < query.bounds.max.z)
                        {
                            hit = new HitInformation
                            {
                                Position = point,
                                Normal = normal,
                                Distance = distance,
                            };
                            return true;
                        }
                        break;
                    case CheckPlane.YZ:
                        if (point.z > query.bounds.min.z && point.z < query.bounds.max.z && point.y > query.bounds.min.y && point.y < query.bounds.max.y)
                        {
                            hit = new HitInformation
                            {
                                Position = point,
                                Normal = normal,
                                Distance = distance,
                            };
                            return true;
                        }
                        break;
                }
            }

            hit = new HitInformation();

            return false;
        }

        /// <summary>
        /// A quick IntersectRay test rejects misses. All six faces are then tested, and the nearest
        /// accepted face by ray distance is kept, starting from a limit of 1,000,000.
        /// </summary>
        bool TryRaycastBounds(Ray ray, Bounds bounds, out HitInformation hit)
        {
            RayBoundsQuery query;
            query.ray = ray;
            query.bounds = bounds;

            if (query.bounds.IntersectRay(query.ray))
            {
                float max = 1000000f;
                bool hasFoundHit = false;
                hit = new HitInformation();

                if (CheckVector(Vector3.up, CheckPlane.XZ, query.bounds.max, out var hit1, ref query) && hit1.Distance < max)
                {
                    max = hit1.Distance;
                    hit = hit1;
                    hasFoundHit = true;
                }
                if (CheckVector(Vector3.down, CheckPlane.XZ, query.bounds.min, out var hit2, ref query) && hit2.Distance < max)
                {
                    max = hit2.Distance;
                    hit = hit2;
                    hasFoundHit = true;
                }

                if (CheckVector(Vector3.forward, CheckPlane.XY, query.bounds.max, out var hit3, ref query) && hit3.Distance < max)
                {
                    max = hit3.Distance;
                    hit = hit3;
                    hasFoundHit = true;
                }

                if (CheckVector(Vector3.back, CheckPlane.XY, query.bounds.min, out var hit4, ref query) && hit4.Distance < max)
                {
                    max = hit4.Distance;
                    hit = hit4;
                    hasFoundHit = true;
                }

                if (CheckVector(Vector3.right, CheckPlane.YZ, query.bounds.max, out var hit5, ref query) && hit5.Distance < max)
                {
                    max = hit5.Distance;
                    hit = hit5;
                    hasFoundHit = true;
                }

                if (CheckVector(Vector3.left, CheckPlane.YZ, query.bounds.min, out var hit6, ref query) && hit6.Distance < max)
                {
                    max = hit6.Distance;
                    hit = hit6;
                    hasFoundHit = true;
                }

                if (hasFoundHit)
                {
                    return true;
                }
            }

            hit = new HitInformation();

            return false;
        }

        /// <summary>
        /// Releasing the snap modifier returns to Move, or to Slide if the build plane is
        /// previewed.
        /// </summary>
        public override void SnapButton(bool value)
        {
            if (!value)
            {
                SwitchToDefaultTool();
            }
        }

        public override void End()
        {
            _owner._arrowIndicator.SetActive(false);
            LastAsset?.Clear();
        }

        /// <summary>
        /// A click while snapping places a tile but never starts a drag.
        /// </summary>
        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            CheckForSingleTileSpawn(click);
        }

        private enum CheckPlane
        {
            XY,
            XZ,
            YZ
        }
    }


    #endregion

    #region Holder of assets

    /// <summary>
    /// Owns the preview asset and a holder transform whose position is the pivot. The asset sits at
    /// the holder's local origin, except for a vertical hover lift that BeginFrame removes and
    /// EndFrame adds back each frame.
    /// </summary>
    private class AssetHolder
    {

        /// <summary>
        /// SpawnArray clamps each horizontal side of an array to this many units.
        /// </summary>
        public const int ArrayLimit = 100;

        public const int ArrayActualDrawLimit = 120; // Previously this was and Array limit just to limit performance issue. However this had the side effect of allowing for larger volumes than this limit. Think of it as array limit being x but artists need to use y = x + 20.


        Transform _holderTransform;
        /// <summary>
        /// The asset id and min corner of the last single placement. Spawn uses them to skip a
        /// repeat at the same spot.
        /// </summary>
        NGuid _prePlaceguid;
        Vector3 _prePlaceOrigin;
        /// <summary>
        /// Chooses between the drop-in animation for new tiles and a plain place for tiles that
        /// came from the board.
        /// </summary>
        bool _wasAlreadyOnBoard = false;

        TilePreviewBoardAsset _asset;
        /// <summary>
        /// The angle plus the asset's orientation offset. Create restores from it when
        /// usePreviousToolRotation is set.
        /// </summary>
        public float unmodifiedAngle;
        float _angle;


        Tweening.Tween _hoverTween;

        /// <summary>
        /// Bounds of the last placed array. SpawnArray skips a request with identical bounds.
        /// </summary>
        Bounds _preBounds;

        /// <summary>
        /// PivotPos-CalculatePivotOffset
        /// </summary>
        public Vector3 CenterPos
        {
            // The bottom centre of the world bounds. For example, a pivot at (0,0,0) with bounds
            // centred at (1,0.5,1) and a min y of 0 gives an offset of (-1,0,-1), so CenterPos is
            // (1,0,1). Setting it to (5,2,5) moves the pivot to (4,2,4).
            get { return PivotPos - CalculatePivotOffsetYZero(); }
            set { PivotPos = value + CalculatePivotOffsetYZero(); }
        }
        /// <summary>
        /// Offset Direction Value
        /// </summary>
        public int OrientationOffset { get { return _asset.OrientationOffset; } }
        /// <summary>
        /// Returns the transform
        /// </summary>
        public Transform Transform { get { if (_holderTransform == null) { _holderTransform = new GameObject("HolderTransform").transform; } return _holderTransform; } }
        /// <summary>
        /// Returns the holder transform position
        /// </summary>
        public Vector3 PivotPos
        {
            get
            {
                // Without an asset, the pivot reads as zero. The setter still moves the lazily
                // created holder transform.
                if (_asset == null)
                {
                    return Vector3.zero;
                }
                return Transform.position;
            }
            set
            {
                Transform.position = value;
            }
        }
        /// <summary>
        /// Snapped based on rotation
        /// </summary>
        public Vector3 SnappedPivotPos { get { return GetSnappedPos(); } }
        /// <summary>
        /// Tile Preview Board Asset ref
        /// </summary>
        public TilePreviewBoardAsset Asset { get { return _asset; } }
        public float Angle { get { return _angle; } }

        /// <summary>
        /// Clears the duplicate-placement guard used by Spawn.
        /// </summary>
        public void ResetPrePlaceValues()
        {
            _prePlaceguid = new NGuid();
            _prePlaceOrigin = Vector3.zero;
        }

        /// <summary>
        /// Deletes any previous preview, then spawns a new one under the holder at the chosen
        /// angle. The pivot is the position plus a quarter-turn offset taken from the static setup
        /// bounds, or the build-plane point under the cursor when spawnOnCursor is true.
        /// </summary>
        public void Create(NGuid id, Unity.Mathematics.float3 position, float angle, bool spawnOnCursor = false, bool usePreviousToolRotation = false, bool alreadyOnBoard = false)
        {
            _wasAlreadyOnBoard = alreadyOnBoard;
            DestroyTool();

            if (!usePreviousToolRotation)
            {
                _angle = angle;
            }
            else
            {
                _angle = unmodifiedAngle;
            }
            Vector3 pivot = position + (float3)GetRotationBoundsOffset(_setupBounds, _angle);

            if (spawnOnCursor)
            {
                pivot = GetLastBuildPlanePointerPos();
            }

            _asset = TilePreviewBoardAsset.Spawn(id, pivot, Quaternion.Euler(0, _angle, 0));

            Transform.position = pivot;
            Transform.rotation = Quaternion.Euler(0, _angle, 0);

            _asset.transform.SetParent(Transform);
            _asset.transform.localPosition = Vector3.zero;


            // unmodifiedAngle includes the orientation offset, so this call removes it again. For
            // example, a stored 90 with an offset of 90 rotates by -90 to an angle of 0, which
            // stores 90 again.
            if (usePreviousToolRotation)
            {
                Rotate(-_asset.OrientationOffset);
            }

            // A cursor spawn places the bottom centre, not the pivot, on the build-plane point.
            if (spawnOnCursor)
            {
                CenterPos = pivot;
            }


            if (_asset == null)
            {
                SystemMessage.SendSystemMessage("Error", "Tile spawn failed");
            }
        }

        /// <summary>
        /// Intersects the camera ray with the horizontal plane at the build plane's height. A plane
        /// with normal up and distance -h contains the points where y equals h.
        /// </summary>
        public float3 GetLastBuildPlanePointerPos()
        {
            Ray ray = CameraController.GetCameraRay();

            Plane plane = new Plane(Vector3.up, -BoardToolManager.BuildPlane.Height);
            float distance = 0;
            plane.Raycast(ray, out distance);

            return ray.GetPoint(distance);
        }

        /// <summary>
        /// Ends any running hover tween. It then either tweens the lift toward 0.2 or sets 0.2 at
        /// once. EndFrame applies the value.
        /// </summary>
        public void Hover(bool transition = false)
        {
            if (_hoverTween != null)
            {
                _hoverTween.Destroy();
            }
            if (transition)
            {
                _hoverTween = Tweening.Tween.to(_hoverAmount, 0.2f, 0.075f, Tweening.Tween.EaseType.easeOutCubic, delegate (Tweening.Tween tween)
                {
                    _hoverAmount = (float)tween.Value;
                });
            }
            else
            {
                _hoverAmount = 0.2f;
            }
        }
        /// <summary>
        /// Works like Hover, but the tween aims at 0.01 while the instant path sets 0.
        /// </summary>
        public void NoHover(bool transition = false)
        {
            if (_hoverTween != null)
            {
                _hoverTween.Destroy();
            }
            if (transition)
            {
                _hoverTween = Tweening.Tween.to(_hoverAmount, 0.01f, 0.05f, Tweening.Tween.EaseType.easeOutCubic, delegate (Tweening.Tween tween)
                {
                    _hoverAmount = (float)tween.Value;
                });
            }
            else
            {
                _hoverAmount = 0f;
            }
        }

        /// <summary>
        /// Detaches the preview and moves it to the snapped pivot, 0.2 units up, before deleting
        /// it. Calling this with no asset does nothing.
        /// </summary>
        public void DestroyTool()
        {
            if (_asset == null)
                return;

            _asset.transform.SetParent(null, true);
            _asset.transform.position = SnappedPivotPos + new Vector3(0, 0.2f, 0);
            _asset.DeleteAsset();
            _asset = null;
        }

        /// <summary>
        /// Spawns the last view ref at the proper orientation
        /// </summary>
        public void Spawn() // #### New
        {
            // The tile is placed at the min corner of its snapped bounds. A request with the same
            // asset within 0.01 of the last corner is ignored, so repeated click events cannot
            // stack copies.
            BeginFrame();

            Bounds worldBounds = GetWorldSnappedBound();
            Vector3 bottomLeftCorner = worldBounds.min;

            if (_asset.AssetId == _prePlaceguid && Vector3.Distance(bottomLeftCorner, _prePlaceOrigin) < 0.01f)
            {
                return;
            }

            // This reads the tool's static pickup flag, so only tiles that were not picked up from
            // the board go into build history.
            if (!_alreadyOnBoard)
            {
                RecordInBuildHistory(_asset.AssetId); // ## Dirty hack
            }
            bool useDropEffect = !_wasAlreadyOnBoard;
            BoardBuilder.AddAsset(PlaceableKind.Tile, _asset.AssetId, bottomLeftCorner, Angle, useDropEffect ? ShaderState.DropInAnimationKind.Animate : ShaderState.DropInAnimationKind.Place);
            _prePlaceguid = _asset.AssetId;
            _prePlaceOrigin = bottomLeftCorner;
        }

        /// <summary>
        /// Moves the pivot onto the grid that GetWorldSnappedBound also uses.
        /// </summary>
        public void SnapToGrid() { PivotPos = SnappedPivotPos; }

        public void SpawnArray(Bounds bound)
        {
            // Arrays wider than 120 units on either axis, or requested without mouse focus, are
            // rejected. Anything up to that limit is then clamped to 100 units per side from its
            // min corner.
            if (bound.size.x > ArrayActualDrawLimit || bound.size.z > ArrayActualDrawLimit || !MouseManager.HasFocus)
            {
                return;
            }

            // Clamp the bounds
            Vector3 a = new Vector3(Math.Min(bound.max.x, bound.min.x + ArrayLimit), bound.max.y, Math.Min(bound.max.z, bound.min.z + ArrayLimit));
            bound.SetMinMax(bound.min, a);

            BeginFrame();

            // Arrays are placed only once the preview asset has loaded, and a request with the
            // same bounds as the last one is skipped.
            if (Asset.HasLoaded)
            {
                if (bound == _preBounds) //# New
                {
                    return; // ## Optimization entry
                }

                Bounds boundWorldBounds = GetWorldBounds();

                // The tile count per axis is the rounded array size divided by the rounded tile
                // size, with the divisor at least 1, and is truncated when cast to short. For
                // example, rounded sizes of 8 and 2 give 4 tiles, and the height is always one
                // tile.
                float x = (Explorer.BiasRound(0.15f, bound.size.x) / Mathf.Max(Explorer.BiasRound(0.15f, boundWorldBounds.size.x), 1f));
                float y = 1;
                float z = (Explorer.BiasRound(0.15f, bound.size.z) / Mathf.Max(Explorer.BiasRound(0.15f, boundWorldBounds.size.z), 1f));

                Bounce.Mathematics.short3 sizeInTiles = Bounce.Mathematics.bmath.short3((short)x, (short)y, (short)z);

                float value = Explorer.BiasRound(0.15f, bound.size.x) / Mathf.Max(Explorer.BiasRound(0.15f, boundWorldBounds.size.x), 1f);
                float value2 = Explorer.BiasRound(0.15f, bound.size.z) / Mathf.Max(Explorer.BiasRound(0.15f, boundWorldBounds.size.z), 1f);
                Unity.Mathematics.float2 float2 = new Unity.Mathematics.float2(bound.min.x, bound.min.z);
                // The array starts at the bounds' min x and z, at the bottom of the preview.
                Vector3 position = new Vector3(float2.x, boundWorldBounds.min.y, float2.y);

                if (!_alreadyOnBoard)
                {
                    RecordInBuildHistory(_asset.AssetId);
                }
                BoardBuilder.AddAssets(Asset.AssetId, position, sizeInTiles, Angle);

                _preBounds = bound;
            }
        }

        /// <summary>
        /// Turns the angle into quarter turns and returns how far the pivot must move to keep the
        /// rotated tile over the same footprint. For example, 90 degrees gives (0,0,size.z), 180
        /// gives (size.x,0,size.z), 270 or -90 gives (size.x,0,0), and 0 or 360 gives zero.
        /// </summary>
        Vector3 GetRotationBoundsOffset(Bounds bound, float rotation)
        {
            int rot = 0;

            if (Mathf.RoundToInt(rotation) != 0)
            {
                rot = Mathf.RoundToInt(rotation / 90);
            }

            switch (rot)
            {
                case -3:
                case 1:
                    return new Vector3(0, 0, bound.size.z);
                case -2:
                case 2:
                    return new Vector3(bound.size.x, 0, bound.size.z);
                case -1:
                case 3:
                    return new Vector3(bound.size.x, 0, 0);
                default:
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// Returns the pivots offset local to the objects boundes
        /// </summary>
        public Vector3 CalculatePivotOffset()
        {
            // Pivot minus world bounds centre. Adding it to a new centre rebuilds the pivot.
            Bounds worldBounds = GetWorldBounds();
            return PivotPos - worldBounds.center;
        }

        /// <summary>
        /// Returns the pivots offset local to the objects boundes *Y value is 0*
        /// </summary>
        public Vector3 CalculatePivotOffsetYZero()
        {
            // Pivot minus the bottom centre of the world bounds, which is the offset CenterPos
            // uses.
            Bounds worldBounds = GetWorldBounds();
            Vector3 center = new Vector3(worldBounds.center.x, worldBounds.min.y, worldBounds.center.z);
            return PivotPos - center;
        }

        public void Rotate(float amount)
        {
            SetRotation(_angle + amount);
        }

        public void SetRotation(float angle)
        {
            // Get the degree of the angle relative to the forward vector of the holder transform; Positive value means cursor outside view (counterclockwise of forward) and vice versa.
            _angle = MathMod((int)angle, 360);
            // Stored with the orientation offset so Create can restore the same facing later.
            unmodifiedAngle = _angle + _asset.OrientationOffset;

            // Rotates the holder around the world bounds centre, so the tile turns in place. The
            // turn is the angle between the current and target rotations. It is positive when the
            // target lies within 90 degrees of the current rotation turned by +90. For example,
            // going from 0 to 90 turns +90, and going from 0 to 270 turns -90.
            float angleDegree = Quaternion.Angle(Transform.rotation, Quaternion.Euler(0, angle, 0));
            angleDegree = Quaternion.Angle(Transform.rotation * Quaternion.Euler(0, 90, 0), Quaternion.Euler(0, angle, 0)) < 90 ? angleDegree : -angleDegree;

            Vector3 worldBoundsCenter = GetWorldBounds().center;
            Transform.RotateAround(worldBoundsCenter, Vector3.up, angleDegree);
        }
        public Bounds GetLocalBounds()
        {
            // A copy of the preview's collider bounds in local space.
            Bounds cBounds = _asset.ColliderBoundsBound;
            return new Bounds(cBounds.center, cBounds.size);
        }

        public Bounds GetWorldBounds()
        {
            // The combined world bounds of the preview, returned as a new Bounds.
            Bounds b = _asset.GetColletiveWorldBounds();
            return new Bounds(b.center, b.size);
        }

        public void SetPositionBasedOnCorners(Vector3 pos, float2 offsetLocation)
        {
            // Moves the pivot so the chosen bottom corner of the world bounds lands on pos,
            // keeping the pivot-to-corner offset.
            PivotPos = pos + (PivotPos - GetPositionBasedOnCorners(offsetLocation));
        }

        private Vector3 GetPositionBasedOnCorners(float2 offsetLocation)
        {
            // Each axis maps from -1..1 to 0..1 for the lerp. For example, (-1,1) becomes (0,1),
            // which picks min x and max z at the bottom.
            offsetLocation.x = Mathf.Clamp(offsetLocation.x, -1, 1);
            offsetLocation.x++;
            offsetLocation.x *= 0.5f;

            offsetLocation.y = Mathf.Clamp(offsetLocation.y, -1, 1);
            offsetLocation.y++;
            offsetLocation.y *= 0.5f;

            Bounds bounds = GetWorldBounds();


            return new Vector3(Mathf.Lerp(bounds.min.x, bounds.max.x, offsetLocation.x), bounds.min.y, Mathf.Lerp(bounds.min.z, bounds.max.z, offsetLocation.y));
        }

        /// <summary>
        /// The height EndFrame lifts the preview by, changed by Hover and NoHover.
        /// </summary>
        private float _hoverAmount = 0.2f;

        public void DrawPreviewBounds()
        {
            if (_asset != null)
            {
                Indicators.DrawBounds(GetWorldSnappedBound(), Quaternion.identity);
            }
        }

        /// <summary>
        /// Snaps the pivot, then rebuilds bounds of the same size around it, using the
        /// pivot-to-centre offset from before the snap.
        /// </summary>
        public Bounds GetWorldSnappedBound()
        {
            Bounds worldBounds = GetWorldBounds();

            Vector3 offset = CalculatePivotOffset();

            float3 snappedPosition = Explorer.ConvertV3ToHalfMapV3(PivotPos, worldBounds.size.x < 0.7f, worldBounds.size.z < 0.7f);
            return new Bounds(snappedPosition - (float3)offset, worldBounds.size);
        }

        private Vector3 GetSnappedPos()
        {
            Bounds worldBounds = GetWorldBounds();

            return Explorer.ConvertV3ToHalfMapV3(PivotPos, worldBounds.size.x < 0.7f, worldBounds.size.z < 0.7f);
        }

        /// <summary>
        /// Design so that assethandler can be a static and work without update calls
        /// Puts the content the correct hight
        /// Should have a counterpart call endframe
        /// </summary>
        public void BeginFrame()
        {
            if (Asset == null)
            {
                return;
            }

            // Zeroes the asset's local height so all position and legality math this frame sees
            // the real placement height. EndFrame restores the lift afterward.
            Transform asset = Asset.transform;

            Vector3 assetTransform = asset.localPosition;
            assetTransform.y = 0;

            asset.localPosition = assetTransform;
        }
        /// <summary>
        /// Design so that assethandler can be a static and work without update calls
        /// Should have a counterpart call beginframe
        /// </summary>
        public void EndFrame()
        {
            if (Asset == null)
            {
                return;
            }

            Transform asset = Asset.transform;
            Vector3 assetTransform = asset.localPosition; ;
            // Reapplies the hover lift after the frame's calculations, so the preview looks raised
            // without changing where it is placed.
            assetTransform.y = _hoverAmount;

            asset.localPosition = assetTransform;
        }
    }

    #endregion


}
