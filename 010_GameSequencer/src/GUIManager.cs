/*
 * Decides which parts of the game's main UI canvas are visible, and gives static access to its
 * panels. A private state machine with loading, normal and expanded states reacts to board
 * session, play mode, build mode, GM role and dock changes. Each reaction ends in
 * CheckAllDisplayItems, which asks every GUIDisplayItemBase child whether it should show under the
 * current flags, then shows or hides it. Start subscribes to the board session and play mode
 * events, initialises IInit children, builds the state machine in the loading state and then
 * raises OnGUIManagerInitalized. Most static members check HasInstance first and return a default,
 * null or nothing when no instance exists.
 */
using System;
using DataModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIManager : SingletonBehaviour<GUIManager>
{
    /// <summary>
    /// Raised at the end of Start, after the state machine exists and HasInitalized is true, so
    /// listeners can rely on both.
    /// </summary>
    public static event Action OnGUIManagerInitalized;

    //Logical and Cached Feilds
    public bool HasInitalized { get; private set; }
    /// <summary>
    /// Set through EnableGUIOverride and passed to every display item's ShouldShow; while it is
    /// true the board tools are disabled.
    /// </summary>
    private bool _guiOverride;

    /// <summary>
    /// Built in Start, so it is still null during Awake and the first OnEnable; that is why
    /// OnBuildModeToggle checks it before use.
    /// </summary>
    private GUIStateMachine _guiStateMachine;

    private int _cachedHeight;

    //Components
    private Camera _camera;
    /// <summary>
    /// Taken from this GameObject in Awake; read by the canvas rect helpers, ToggleUIDrawing and
    /// GetCanvas.
    /// </summary>
    private Canvas _canvas;
    private RectTransform _rect;

    //Docking systems
    private bool _leftDockExpand;

    /// <summary>
    /// Last value reported by ReceiveRightDockExpand, used the same way as the left flag.
    /// </summary>
    private bool _rightDockExpand;

    //Serialized fields
    [SerializeField] private GUIExitMenu _exitMenu;

    //Floating messages
    [SerializeField] private UIFloatingTextSpawner _floatingMessageSpawner;

    [SerializeField]
    private UICombatQueue _combatQueue;

    [SerializeField]
    private UIDiceRollResult _diceRollResult;

    [SerializeField]
    private UIDiceTray _dicetray;

    [SerializeField]
    private UIPendingRequestPanel _playerRequestPending;

    [SerializeField]
    private Toggle _buildModeToggle;

    [SerializeField]
    private TMP_Dropdown _roleDropdown;

    [SerializeField]
    private UI_HelpBar _helpBar;

    [SerializeField]
    private UITools _uiTools;

    /// <summary>
    /// OpenBorderPanel selects each of these panels by its sibling index in the hierarchy, handing
    /// that index to the left border container.
    /// </summary>
    [Header("Border Panel shortcuts")]
    [SerializeField]
    private UIContainerContent _AtmospherePanel;

    [SerializeField]
    private UIContainerContent _BuildingPanel;

    [SerializeField]
    private UIContainerContent _BoardPanel;

    [SerializeField]
    private UIContainerContent _TutorialPanel;

    [SerializeField]
    private UI_BorderContainer _leftBornerContainer;

    [SerializeField]
    private UI_BorderContainer _rightBornerContainer;

    // Other stuff
    [SerializeField] [Header("Override")] private TextMeshProUGUI _OverrideText;

    [SerializeField] [Header("Loading Message")] private TextMeshProUGUI _loadingMessageText;

    [SerializeField] [Header("Tutorial Reference")] private UITutorialDisplay tutorialDisplay;

    [SerializeField] [Header("AssetBrowser Reference")] private UI_AssetBrowser assetBrowser;

    [SerializeField] [Header("Inventory Reference")] private UI_InventoryPanel inventoryPanel;

    [SerializeField] [Header("InGameText")] private UIInGameText ingameTextManager;

    //ChatUI
    [SerializeField] [Header("ChatUI")] private GameChat.UI.UIChatMessageManager chatMessageManager;

    [SerializeField] private UIChatInputField chatInput;

    /// <summary>
    /// Returns the canvas pixel rect, or a 1920 by 1080 rect at the origin when no instance exists,
    /// so callers get a size in both cases.
    /// </summary>
    public static Rect GetCanvasRect()
    {
        if (HasInstance)
        {
            return Instance._canvas.pixelRect;
        }
        return new Rect(0, 0, 1920, 1080);
    }

    /// <summary>
    /// Divides each field of the pixel rect by the UI scale, giving it in scaled units; for
    /// example, a width of 2560 at UIScale 2 becomes 1280. A zero field stays zero without
    /// dividing. Without an instance the unscaled 1920 by 1080 default is returned.
    /// </summary>
    public static Rect GetCanvasScaledRect()
    {
        if (HasInstance)
        {
            Rect r = Instance._canvas.pixelRect;

            r.x = r.x == 0 ? 0 : r.x / GameSettings.UIScale;
            r.y = r.y == 0 ? 0 : r.y / GameSettings.UIScale;

            r.width = r.width == 0 ? 0 : r.width / GameSettings.UIScale;
            r.height = r.height == 0 ? 0 : r.height / GameSettings.UIScale;

            return r;
        }
        return new Rect(0, 0, 1920, 1080);
    }

    /// <summary>
    /// Turning off the canvas only stops drawing, so every GraphicRaycaster under it, inactive ones
    /// included, is switched as well; this way hidden UI also stops receiving pointer events.
    /// </summary>
    public static void ToggleUIDrawing(bool value)
    {
        if (HasInstance)
        {
            //Single switch to turn off all visuals for UI
            Instance._canvas.enabled = value;

            //Multiple switches for each GraphicRaycaster that is in the UI canvas
            GraphicRaycaster[] rays = Instance.GetComponentsInChildren<GraphicRaycaster>(true);
            for (int i = 0; i < rays.Length; i++)
            {
                // The log is only diagnostic; every raycaster is still set to the requested value
                // on the next line.
                if (rays[i].enabled == value)
                {
                    Debug.Log("This one was already the same value, this might cause problems with UI recieving events", rays[i].gameObject);
                }

                rays[i].enabled = value;
            }
        }
    }

    public UIInGameText InGameText
    {
        get
        {
            return ingameTextManager;
        }
    }

    public GameChat.UI.UIChatMessageManager Chat
    {
        get
        {
            return chatMessageManager;
        }
    }

    public UIChatInputField ChatInput
    {
        get
        {
            return chatInput;
        }
    }

    public bool GuiOverride
    {
        get
        {
            return _guiOverride;
        }
    }

    /// <summary>
    /// Message and flag are independent. A null or empty message hides the override label; any
    /// other message is shown, and the label is resized to fit it. The flag and the board tools
    /// change only when value differs. Display items are re-checked on every call, and this reads
    /// the state machine, so it needs Start to have run.
    /// </summary>
    public static void EnableGUIOverride(bool value, string message)
    {
        if (HasInstance)
        {
            if (string.IsNullOrEmpty(message))
            {
                Instance._OverrideText.gameObject.SetActive(false);
            }
            else
            {
                Instance._OverrideText.gameObject.SetActive(true);
                Instance._OverrideText.SetText(message, true);
                // Forces TextMeshPro to rebuild now, so GetRenderedValues measures the new text
                // rather than the previous one.
                Instance._OverrideText.ForceMeshUpdate();

                Vector2 size = Instance._OverrideText.GetRenderedValues();
                // Only the width is fitted, with 6 units of padding and the height kept; for
                // example, a rendered width of 120 gives sizeDelta.x of 126.
                Instance._OverrideText.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x + 6, Instance._OverrideText.GetComponent<RectTransform>().sizeDelta.y);
            }

            if (Instance._guiOverride != value)
            {
                Instance._guiOverride = value;
                // Tools follow the inverse of the override: turning the override on disables the
                // board tools, and turning it off enables them.
                BoardToolManager.EnableTools( !value );
            }

            // Re-evaluates the items directly rather than through the current state's OnRebuild.
            // The expanded flag comes from BoardToolManager and both dock flags are used as
            // stored.
            Instance.CheckAllDisplayItems(BoardSessionManager.IsLoading, Instance._guiStateMachine.StateMachine.GetState().GetMode(), BoardToolManager.IsUIExpanded, Instance._leftDockExpand, Instance._rightDockExpand);
        }
    }

    public static UI_HelpBar HelpBar
    {
        get
        {
            return HasInstance ? Instance._helpBar : null;
        }
    }

    public static UITutorialDisplay TutorialDisplay
    {
        get
        {
            return HasInstance ? Instance.tutorialDisplay : null;
        }
    }

    public static UI_AssetBrowser AssetBrowser
    {
        get
        {
            return HasInstance ? Instance.assetBrowser : null;
        }
    }

    public static UI_InventoryPanel InventoryPanel
    {
        get
        {
            return HasInstance ? Instance.inventoryPanel : null;
        }
    }

    /// <summary>
    /// Each case can first switch the expander slot to ExpandedUIBoardTool, then selects the panel
    /// in the left border container. An enum value with no case does nothing.
    /// </summary>
    public void OpenBorderPanel(BorderPanels panel, bool expandUI = true)
    {
        switch (panel)
        {
            case BorderPanels.AtmospherePanel:
                if (expandUI)
                    BoardToolManager.Instance.SwitchToTool<ExpandedUIBoardTool>(BoardToolManager.Type.Expander);
                _leftBornerContainer.SelectPanel(_AtmospherePanel.transform.GetSiblingIndex());
                break;
            case BorderPanels.TutorialPanel:
                if (expandUI)
                    BoardToolManager.Instance.SwitchToTool<ExpandedUIBoardTool>(BoardToolManager.Type.Expander);
                _leftBornerContainer.SelectPanel(_TutorialPanel.transform.GetSiblingIndex());
                break;
            case BorderPanels.BoardPanel:
                if (expandUI)
                    BoardToolManager.Instance.SwitchToTool<ExpandedUIBoardTool>(BoardToolManager.Type.Expander);
                _leftBornerContainer.SelectPanel(_BoardPanel.transform.GetSiblingIndex());
                break;
        }
    }

    public void CloseLeftBorderPanels()
    {
        _leftBornerContainer.SelectPanel(null);
    }

    public void CloseRightBorderPanels()
    {
        _rightBornerContainer.SelectPanel(null);
    }

    public enum BorderPanels
    {
        AtmospherePanel,
        TutorialPanel,
        BoardPanel
    }

    #region GUIDisplayItems

    /// <summary>
    /// Searches all GUIDisplayItemBase children, inactive ones included, on every call. For each it
    /// compares ShouldShow with IsShowing and calls GUIShow or GUIHide only when the two disagree,
    /// so items already in the right state are untouched. Role, board, builder, campaign GM and GM
    /// overlay flags are read live; loading, mode, expand and dock flags come from the caller.
    /// </summary>
    public void CheckAllDisplayItems(bool isLoading, GUIDisplayItemBase.Modes mode, bool expanded, bool leftExpanded, bool rightExpanded)
    {
        GUIDisplayItemBase[] items = GetComponentsInChildren<GUIDisplayItemBase>(true);
        bool isGM = false;
        bool campaignGM = false;

        isGM = LocalClient.IsInGmMode;
        campaignGM = CampaignSessionManager.CanLocalPlayerGm();

        for (int i = 0; i < items.Length; i++)
        {
            GUIDisplayItemBase item = items[i];

            // The arguments are all bools after the mode and are matched by position, so their
            // order must follow ShouldShow's parameter list.
            if (item.ShouldShow(
                isGM ? GUIDisplayItemBase.Roles.GM : GUIDisplayItemBase.Roles.PLAYER, 
                isLoading, 
                mode, 
                BoardSessionManager.InBoard, 
                BoardBuilder.InBuilderMode, 
                expanded, 
                leftExpanded, 
                rightExpanded, 
                campaignGM, 
                GmOverlayManager.IsEnabled, 
                _guiOverride))
            {
                if (!item.IsShowing())
                {
                    //GUI display item is suppose to show but it isn't
                    item.GUIShow();
                }
            }
            else
            {
                if (item.IsShowing())
                {
                    //GUI display item is suppose to hide but is still showing
                    item.GUIHide();
                }
            }
        }
    }

    #endregion

    #region State Machine

    /// <summary>
    /// Wraps a SimpleStateMachine keyed by State. The constructor registers all three states,
    /// switches to LOADING and then calls Begin on the loading state itself, so the items are
    /// checked as soon as the machine is built.
    /// </summary>
    private class GUIStateMachine
    {
        public enum State
        {
            LOADING,
            NORMAL,
            EXPANDED
        }

        public SimpleStateMachine<StateBase, State> StateMachine { get; private set; }
        private GUIManager _guiManager;

        public GUIStateMachine(GUIManager manager)
        {
            _guiManager = manager;

            StateMachine = new SimpleStateMachine<StateBase, State>();

            StateMachine.AddState(State.LOADING, new LoadingState(_guiManager, StateMachine));
            StateMachine.AddState(State.NORMAL, new NormalState(_guiManager, StateMachine));
            StateMachine.AddState(State.EXPANDED, new ExpandedState(_guiManager, StateMachine));

            StateMachine.SwitchState(State.LOADING);

            StateMachine.GetState().Begin();
        }

        /// <summary>
        /// Default handlers do nothing except the build toggle, which flips builder mode when on a
        /// board in GM mode. GetMode maps the current PlayMode state to a display mode and throws
        /// for any other state, so every rebuild needs PlayMode.Instance in Cutscene, FreeRoam or
        /// TurnBased.
        /// </summary>
        public abstract class StateBase : SimpleState<GUIManager>
        {
            protected SimpleStateMachine<StateBase, State> _stateMachine;

            public StateBase(GUIManager manager, string name, SimpleStateMachine<StateBase, State> stateMachine)
                : base(name, manager)
            {
                _stateMachine = stateMachine;
            }

            public virtual void OnBuildModeChange(bool value)
            { }

            public virtual void OnExpandGUI(bool value)
            { }

            public virtual void OnPlayModeStateChange(PlayMode.State obj)
            { }

            public virtual void OnBuildToggleButtonPress()
            {
                if (BoardSessionManager.InBoard && LocalClient.IsInGmMode)
                {
                    _owner.SetBuildMode(!BoardBuilder.InBuilderMode);
                }
            }

            public virtual void OnRebuild()
            { }

            public GUIDisplayItemBase.Modes GetMode()
            {
                if (PlayMode.Instance.CurrentState.Is<PlayMode.Cutscene>())
                {
                    return GUIDisplayItemBase.Modes.CUTSCENE;
                }
                else if (PlayMode.Instance.CurrentState.Is<PlayMode.FreeRoam>())
                {
                    return GUIDisplayItemBase.Modes.EXPLORER;
                }
                else if (PlayMode.Instance.CurrentState.Is<PlayMode.TurnBased>())
                {
                    return GUIDisplayItemBase.Modes.TURNBASED;
                }

                throw new Exception("Unknown PlayMode state found by GUIManager");
            }
        }

        /// <summary>
        /// Stays for at least 2 seconds of unscaled time and until the board session stops loading,
        /// then switches to NORMAL. Unscaled time keeps the wait running even when Time.timeScale
        /// is 0. Build toggle presses are ignored, and expand and play mode handlers keep the base
        /// no-ops.
        /// </summary>
        public class LoadingState : StateBase
        {
            private float _timer;

            public LoadingState(GUIManager manager, SimpleStateMachine<StateBase, State> stateMachine)
                : base(manager, "Loading State", stateMachine) {
            }

            public override void Begin()
            {
                base.Begin();
                // Expand and both dock flags are passed as false while loading.
                _owner.CheckAllDisplayItems(BoardSessionManager.IsLoading, GetMode(), false, false, false);
                _timer = 0;
            }

            public override void End()
            {
                // On leaving loading, the expander slot is reset to ExpanderDefaultBoardTool.
                BoardToolManager.Instance.SwitchToTool<ExpanderDefaultBoardTool>(BoardToolManager.Type.Expander);
                base.End();
            }

            public override void OnBuildToggleButtonPress()
            { }

            public override void Update()
            {
                _timer += Time.unscaledDeltaTime;

                // For example, if loading ends at 0.5 s, the switch still waits until the timer
                // passes 2 s; if loading takes 5 s, the switch comes on the first frame after it
                // ends.
                if (_timer > 2f && !BoardSessionManager.IsLoading)
                {
                    _stateMachine.SwitchState(State.NORMAL);

                    if (BoardSessionManager.InBoard && LocalClient.IsInGmMode)
                    {
                        // Runs on every exit from loading while on a board in GM mode; the
                        // PlayerPrefs key inside FirstTimeInCampaign stops it from repeating its
                        // actions for the same campaign.
                        _owner.FirstTimeInCampaign();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds with expanded and both dock flags false, so dock changes have no visible effect
        /// here. Build mode and play mode changes rebuild, and an expand request moves to EXPANDED.
        /// </summary>
        public class NormalState : StateBase
        {
            private bool _isGM;
            public NormalState(GUIManager manager, SimpleStateMachine<StateBase, State> stateMachine)
                : base(manager, "Normal State", stateMachine) {
            }

            public override void Update()
            {
                base.Update();

                if (BoardSessionManager.InBoard)
                {
                    // Polls the GM flag on a board so a role change rebuilds without an event.
                    // _isGM starts false and keeps its value between visits, so the first Update
                    // on a board in GM mode rebuilds once.
                    if (_isGM != LocalClient.IsInGmMode)
                    {
                        _isGM = LocalClient.IsInGmMode;
                        OnRebuild();
                    }
                }
            }

            public override void Begin()
            {
                OnRebuild();
            }
            public override void OnExpandGUI(bool value)
            {
                //Switch to expanded mode else just ignore
                if (value)
                    _stateMachine.SwitchState(State.EXPANDED);
            }

            public override void OnBuildModeChange(bool value)
            {
                OnRebuild();
            }

            public override void OnPlayModeStateChange(PlayMode.State obj)
            {
                OnRebuild();
            }

            public override void OnRebuild()
            {
                _owner.CheckAllDisplayItems(BoardSessionManager.IsLoading, GetMode(), false, false, false);
            }
        }

        /// <summary>
        /// Rebuilds with expanded true and the stored dock flags, so ReceiveLeftDockExpand and
        /// ReceiveRightDockExpand take visible effect here. Begin seeds _isGM before rebuilding,
        /// and a collapse request returns to NORMAL.
        /// </summary>
        public class ExpandedState : StateBase
        {
            private bool _isGM;
            public ExpandedState(GUIManager manager, SimpleStateMachine<StateBase, State> stateMachine)
                : base(manager, "Expanded State", stateMachine) {
            }

            public override void Begin()
            {
                _isGM = BoardSessionManager.InBoard ? LocalClient.IsInGmMode : false;
                OnRebuild();
            }

            public override void OnExpandGUI(bool value)
            {
                //Switch to normal mode else just ignore
                if (!value)
                    _stateMachine.SwitchState(State.NORMAL);
            }

            public override void OnBuildModeChange(bool value)
            {
                OnRebuild();
            }

            public override void OnPlayModeStateChange(PlayMode.State obj)
            {
                OnRebuild();
            }

            public override void Update()
            {
                // Being off a board counts as not GM, so leaving a board while in GM mode also
                // triggers a rebuild.
                bool test = BoardSessionManager.InBoard ? LocalClient.IsInGmMode : false;
                if (_isGM != test)
                {
                    _isGM = test;
                    OnRebuild();
                }

                base.Update();
            }

            public override void OnRebuild()
            {
                // Skips the display check when no board session manager exists.
                if (BoardSessionManager.HasInstance)
                    _owner.CheckAllDisplayItems(BoardSessionManager.IsLoading, GetMode(), true, _owner._leftDockExpand, _owner._rightDockExpand);
                base.OnRebuild();
            }
        }
    }

    #endregion

    #region Unity Methods

    protected override void OnInstanceSetup()
    {
    }

    /// <summary>
    /// Removes the static event handlers added in Start and OnEnable; the session state handler is
    /// removed only when a board session manager still exists.
    /// </summary>
    protected override void OnInstanceDestroy()
    {
        if (BoardSessionManager.HasInstance)
            BoardSessionManager.OnStateChange -= OnBoardSessionManagerStateChange;

        BoardSessionManager.OnLocalClientModeChange -= LocalClientModeChanged;
        PlayMode.OnStateChange -= PlayMode_OnStateChange;
        BoardBuilder.OnBuildModeToggle -= OnBuildModeToggle;
    }

    /// <summary>
    /// A Canvas and a RectTransform must sit on this same GameObject.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _canvas = GetComponent<Canvas>();
        _rect = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Each handler is removed before being added, so re-enabling never adds it twice. The current
    /// build mode and UI scale are then applied at once, because changes made while disabled were
    /// missed. On the first enable Start has not run yet.
    /// </summary>
    private void OnEnable()
    {
        BoardBuilder.OnBuildModeToggle -= OnBuildModeToggle;
        BoardBuilder.OnBuildModeToggle += OnBuildModeToggle;

        OnBuildModeToggle(BoardBuilder.InBuilderMode);

        ControllerManager.OnBuildTogglePress -= ControllerManager_OnBuildTogglePress;
        ControllerManager.OnBuildTogglePress += ControllerManager_OnBuildTogglePress;

        GameSettings.OnUIScaleChange -= UIScaleChange;
        GameSettings.OnUIScaleChange += UIScaleChange;

        UIScaleChange(GameSettings.UIScale);
    }

    /// <summary>
    /// Uses the campaign id as a PlayerPrefs key. When the key is missing it is stored as 1, and in
    /// GM mode the tutorial panel and the asset browser open. The key is written before the GM
    /// check, so a first visit as a player also marks the campaign as seen, and later visits open
    /// nothing.
    /// </summary>
    private void FirstTimeInCampaign()
    {
        if (!BoardToolManager.HasInstance)
        {
            return;
        }

        if (!BoardSessionManager.HasInstance)
        {
            return;
        }

        string boardKey = BoardSessionManager.CurrentBoardInfo.CampaignId.ToString();
        if (!PlayerPrefs.HasKey(boardKey))
        {
            PlayerPrefs.SetInt(boardKey, 1);

            if (LocalClient.IsInGmMode)
            {
                    //Open Tutorial Panel
                    OpenBorderPanel(BorderPanels.TutorialPanel);

                    //Open Asset Browser
                    AssetBrowser.Open();
            }
        }
    }

    /// <summary>
    /// Needs a CanvasScaler on this GameObject, which is looked up again on every change.
    /// </summary>
    private void UIScaleChange(float scale)
    {
        GetComponent<CanvasScaler>().scaleFactor = scale;
    }

    /// <summary>
    /// Forwards controller build presses to the current state, so the loading state ignores them.
    /// </summary>
    private void ControllerManager_OnBuildTogglePress()
    {
        _guiStateMachine.StateMachine.GetState().OnBuildToggleButtonPress();
    }

    private void OnDisable()
    {
        BoardBuilder.OnBuildModeToggle -= OnBuildModeToggle;
        ControllerManager.OnBuildTogglePress -= ControllerManager_OnBuildTogglePress;
        GameSettings.OnUIScaleChange -= UIScaleChange;
    }

    private void Start()
    {
        BoardSessionManager.OnLocalClientModeChange += LocalClientModeChanged;
        BoardSessionManager.OnStateChange -= OnBoardSessionManagerStateChange;
        BoardSessionManager.OnStateChange += OnBoardSessionManagerStateChange;

        PlayMode.OnStateChange -= PlayMode_OnStateChange;
        PlayMode.OnStateChange += PlayMode_OnStateChange;

        //Pre process in conjuction with children below
        foreach (IInit init in GetComponentsInChildren<IInit>(true))
            init.Init();

        _guiStateMachine = new GUIStateMachine(this);

        // Replays the current session state, since changes before subscribing were missed; while
        // the machine is in LOADING this has no effect.
        if (BoardSessionManager.HasInstance)
            OnBoardSessionManagerStateChange(BoardSessionManager.Instance.CurrentState);

        GameSettings.InitStaticSettings();

        HasInitalized = true;
        OnGUIManagerInitalized?.Invoke();

        UIScaleChange(GameSettings.UIScale);
    }

    /// <summary>
    /// Shows the new mode's UI text as an info message, then lets the current state react; the
    /// loading state ignores it.
    /// </summary>
    private void PlayMode_OnStateChange(PlayMode.State obj)
    {
        DisplayInfoText(obj.UIText);
        _guiStateMachine.StateMachine.GetState().OnPlayModeStateChange(obj);
    }

    /// <summary>
    /// Sends the GUI back to LOADING when a session starts loading while in NORMAL or EXPANDED.
    /// While already loading nothing happens, because LoadingState leaves on its own timer.
    /// </summary>
    private void OnBoardSessionManagerStateChange(BoardSessionManager.State state)
    {
        if (_guiStateMachine.StateMachine.CurrentState != GUIStateMachine.State.LOADING)
        {
            if (BoardSessionManager.IsLoading)
            {
                _guiStateMachine.StateMachine.GetAccessSpecificState(GUIStateMachine.State.LOADING);
                _guiStateMachine.StateMachine.SwitchState(GUIStateMachine.State.LOADING);
            }
        }
    }

    /// <summary>
    /// Drives the current state's Update each frame, which is how loading ends and how GM role
    /// changes are noticed.
    /// </summary>
    private void Update()
    {
        _guiStateMachine.StateMachine.Update();
    }

    /// <summary>
    /// Rebuilds only on a real change; in the normal state the stored flag has no visible effect
    /// until the GUI expands.
    /// </summary>
    public void ReceiveLeftDockExpand(bool value)
    {
        if (_leftDockExpand != value)
        {
            _leftDockExpand = value;
            _guiStateMachine.StateMachine.GetState().OnRebuild();
        }
    }

    public void ReceiveRightDockExpand(bool value)
    {
        if (_rightDockExpand != value)
        {
            _rightDockExpand = value;
            _guiStateMachine.StateMachine.GetState().OnRebuild();
        }
    }

    /// <summary>
    /// Passes the tween value to every display item, inactive ones included, as the right dock
    /// offset; the child search runs again on each call.
    /// </summary>
    public void RecieveRightDockTween(float f)
    {
        GUIDisplayItemBase[] items = GetComponentsInChildren<GUIDisplayItemBase>(true);
        for (int i = 0; i < items.Length; i++)
        {
            items[i].UpdateDockOffset(GUIDisplayItemBase.ItemDocking.RIGHT, f);
        }
    }

    /// <summary>
    /// Same as the right dock tween, but the value is applied as the left dock offset.
    /// </summary>
    public void RecieveLeftDockTween(float f)
    {
        GUIDisplayItemBase[] items = GetComponentsInChildren<GUIDisplayItemBase>(true);
        for (int i = 0; i < items.Length; i++)
        {
            items[i].UpdateDockOffset(GUIDisplayItemBase.ItemDocking.LEFT, f);
        }
    }

    /// <summary>
    /// Lets the current state decide how to rebuild; the loading state's OnRebuild is the base
    /// no-op.
    /// </summary>
    public void UpdateUIVisibility()
    {
        _guiStateMachine.StateMachine.GetState().OnRebuild();
    }

    /// <summary>
    /// Keeps the role dropdown in step with the client mode: index 0 is Player and index 1 is
    /// GameMaster, the same indices SetPlayerMode reads. Spectator leaves the dropdown as it is.
    /// </summary>
    public void LocalClientModeChanged(ClientMode newClientMode)
    {
        switch (newClientMode)
        {
            case ClientMode.Player:
                _roleDropdown.value = 0;
                break;

            case ClientMode.GameMaster:
                _roleDropdown.value = 1;
                break;

            case ClientMode.Spectator:
                break;
        }
    }
    #endregion

    public float UiScale { get { return GameSettings.UIScale; } }
    public static UITools UITools
    {
        get { return HasInstance ? Instance._uiTools : null; }
    }

    public static UICombatQueue CombatQueue
    {
        get
        {
            return Instance._combatQueue;
        }
    }

    public static UIDiceTray DiceTray
    {
        get
        {
            return HasInstance ? Instance._dicetray : null;
        }
    }

    public static UIDiceRollResult DiceRollResult
    {
        get
        {
            return HasInstance ? Instance._diceRollResult : null;
        }
    }

    public static UIPendingRequestPanel GMRequestPending
    {
        get { return Instance._playerRequestPending; }
    }

    /// <summary>
    /// Any index other than 0 or 1 is ignored.
    /// </summary>
    public void SetPlayerMode(int mode)
    {
        switch (mode)
        {
            case 0:
                LocalClient.SetLocalClientMode(ClientMode.Player);
                break;
            case 1:
                LocalClient.SetLocalClientMode(ClientMode.GameMaster);
                break;
        }
    }

    public static void RemoveFromCombatQueue(Creature creature)
    {
        Instance._combatQueue.RemoveCreature(creature);
    }

    public static Canvas GetCanvas()
    {
        if (HasInstance)
            return Instance._canvas;

        return null;
    }

    public static void DisplayInfoText(string text, float timeOnScreen = 2.5f)
    {
        if (HasInstance)
        {
            SystemMessage.DisplayInfoText(text, timeOnScreen);
        }
    }

    public static void SendFloatingMessage(Vector3 position, Transform transform, string message)
    {
        Instance._floatingMessageSpawner.SendFloatingMessage(position, transform, message);
    }

    public static void ShowCurrentTurnPanel(bool show)
    {
    }

    public static void ToggleMainMenu()
    {
        if (HasInstance)
        {
            Instance._exitMenu.ToggleOpen();
        }
    }

    /// <summary>
    /// Entering build mode switches to the building tool only if the default board tool is active;
    /// leaving calls Back only if the building tool is active. From any other tool, the call has no
    /// effect.
    /// </summary>
    public void SetBuildMode(bool value)
    {
        if (value )
        {
            if (BoardToolManager.Instance.GetTool<DefaultBoardTool>().IsActiveTool)
            {
                BoardToolManager.Instance.SwitchToTool<DefaultBuildingTool>(BoardToolManager.Type.Normal);
            }
        }
        else
        {
            if (BoardToolManager.Instance.GetTool<DefaultBuildingTool>().IsActiveTool)
            {
                BoardToolManager.Instance.GetTool<DefaultBuildingTool>().Back();
            }
        }
    }

    /// <summary>
    /// Mirrors builder mode on the toggle and lets the current state rebuild when the machine
    /// exists. It also sets the global shader float G_ShowOverride: turning build mode on sets 1,
    /// and turning it off sets 0 only while the GM overlay is off.
    /// </summary>
    private void OnBuildModeToggle(bool value)
    {
        _buildModeToggle.isOn = value;

        if (_guiStateMachine != null)
            _guiStateMachine.StateMachine.GetState().OnBuildModeChange(value);

        if (value)
        {
            Shader.SetGlobalFloat("G_ShowOverride", 1);
        }
        else
        {
            if (!GmOverlayManager.IsEnabled)
                Shader.SetGlobalFloat("G_ShowOverride", 0);
        }
    }

    private void SetBuildLightign(bool value)
    {
        RenderSettings.ambientIntensity = value ? 1.5f : 0.5f;
    }

    public void Quit()
    {
        AppStateManager.Quit();
    }

    public void EndTurn()
    {
    }

    public void ClearDice()
    {
        DiceManager.Instance.RemoveAllDiceFromBoard();
    }

    /// <summary>
    /// The current state decides: NORMAL switches to EXPANDED, while EXPANDED and LOADING ignore
    /// the request.
    /// </summary>
    public void ShowHiddenUI()
    {
        _guiStateMachine.StateMachine.GetState().OnExpandGUI(true);
    }

    /// <summary>
    /// Only EXPANDED reacts, by switching back to NORMAL.
    /// </summary>
    public void HideHiddenUI()
    {
        _guiStateMachine.StateMachine.GetState().OnExpandGUI(false);
    }

    /// <summary>
    /// Does nothing when there is no instance or the label is not assigned.
    /// </summary>
    public static void SetLoadingMessageText(string msg)
    {
        if (HasInstance)
        {
            TextMeshProUGUI text = Instance._loadingMessageText;
            if (text != null)
            {
                text.text = msg;
            }
        }
    }

    /// <summary>
    /// Only asks PlayMode for the change; the display follows through PlayMode_OnStateChange.
    /// </summary>
    public void SetPlayModeFreeroam()
    {
        PlayMode.RequestStateChange<PlayMode.FreeRoam>();
    }

    public void SetPlayModeTurnbased()
    {
        PlayMode.RequestStateChange<PlayMode.TurnBased>();
    }

    public void SetPlayModeCutscene()
    {
        PlayMode.RequestStateChange<PlayMode.Cutscene>();
    }
}
