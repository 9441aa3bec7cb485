/*
 * Handles board input when no specialised tool is active. It gives hover feedback through the
 * cursor icon and help bar, and hands each click to the tool that deals with it: creature move or
 * teleport, dice throwing, dice and creature menus, GM block menus and scripted placeable menus.
 * Begin subscribes keyboard handlers for paste, library sampling and directional creature moves,
 * and End and OnDisable undo them. Most actions are gated by IsYourTurn. Per-frame hover and click
 * handling both stop outside a Photon room or, for non-GM players, during a cutscene. When another
 * tool needs a target, it is set on that tool before the switch.
 */
using Bounce.Singletons;
using TaleSpire.GameMaster.Blocks;
using static BouncePhysics;
using DataModel;
using Unity.Physics;
using UnityEngine;
using UnityEngine.InputSystem.Interactions;

public class DefaultBoardTool : BoardTool
{
    [SerializeField] private SerializableCollisionQueryFilter _selectionMask;
    [SerializeField] private SerializableCollisionQueryFilter _GMSelectionMask;
    [SerializeField] private SerializableCollisionQueryFilter _diceQuery;

    /// <summary>
    /// True when the left button was already held as Begin ran. While set, left-button DOWN clicks
    /// are ignored until an UP clears it, so a press carried over from the previous tool does not
    /// pick anything.
    /// </summary>
    private bool _leftMouseButtonAlreadyDown = false;
    Vector3 _dragStart = Vector3.zero;

    /// <summary>
    /// Built by CallHelpBarCollection and HoverCreatureHelpCollection on first request, then reused
    /// on every later call.
    /// </summary>
    private UI_HelpBar.HelpCollection _defautHelpcollection;
    private UI_HelpBar.HelpCollection _hoverCreatureHelpcollection;
    public override bool AllowOpenChatUI => true;

    public override void Begin()
    {
        ShowCursor = true;

        base.Begin();

        _leftMouseButtonAlreadyDown = MouseManager.LeftButton.IsDown();

        MouseManager.ShowCursor(true);

        // The global shader value G_ShowOverride is 1 while the GM overlay or builder mode is on
        // and 0 otherwise; it is set again on each Begin.
        if (GmOverlayManager.IsEnabled || BoardBuilder.InBuilderMode)
        {
            Shader.SetGlobalFloat("G_ShowOverride", 1);
        }
        else
        {
            Shader.SetGlobalFloat("G_ShowOverride", 0);
        }

        SetBuildMode(false);


        // Each subscription here is undone in End and OnDisable, which pass true to the same
        // calls.
        SubscribeActionEvent(ControllerManager.ToolControls.Paste, OnPasteCalled);
        SubscribeButton(ControllerManager.UIHotKeyControls.BtnSampleForLibrary, SampleForLibraryCallback);
        SubscribeActionEvent(ControllerManager.CreatureControls.ActEvCreatureMove, OnCreatureMoveButton);
        SubscribeActionEvent(ControllerManager.CreatureControls.ActEvCamMove, OnCreatureMoveButtonWithModifier);

    }

    /// <summary>
    /// Behaves like OnCreatureMoveButton but only acts while the move-creature modifier button is
    /// held.
    /// </summary>
    void OnCreatureMoveButtonWithModifier(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {

        if (ControllerManager.CreatureControls.BtnMoveCreatureModifier.IsDown == false)
        {
            return;
        }


        // Acts on the performed phase only when the local client may act this turn, and not while
        // the camera is in limited player control.
        if (obj.performed && IsYourTurn())
        {
            if (SimpleSingletonBehaviour<CameraController>.HasInstance && SimpleSingletonBehaviour<CameraController>.Instance.CurrentState == CameraController.ControlState.PLAYER_CONTROL_LIMITED)
            {
                return;
            }

            // Needs an asset for the selected creature id. The direction is set on the key-move
            // tool before switching so it is in place when that tool starts.
            if (CreaturePresenter.TryGetAsset(LocalClient.SelectedCreatureId, out CreatureBoardAsset creature))
            {
                Vector2 values = obj.ReadValue<Vector2>();

                // Vertical input wins over horizontal: a reading of (0.5, 1) gives FORWARD, (-1,
                // 0) gives LEFT, and (0, 0) switches nothing.
                if (values.y > 0)
                {
                    CreatureKeyMoveBoardTool.SetMoveWorldDirection(CreatureKeyMoveBoardTool.Dir.FORWARD);
                    BoardToolManager.Instance.SwitchToTool<CreatureKeyMoveBoardTool>();
                }
                else if (values.y < 0)
                {
                    CreatureKeyMoveBoardTool.SetMoveWorldDirection(CreatureKeyMoveBoardTool.Dir.BACKWARDS);
                    BoardToolManager.Instance.SwitchToTool<CreatureKeyMoveBoardTool>();
                }
                else if (values.x < 0)
                {
                    CreatureKeyMoveBoardTool.SetMoveWorldDirection(CreatureKeyMoveBoardTool.Dir.LEFT);
                    BoardToolManager.Instance.SwitchToTool<CreatureKeyMoveBoardTool>();
                }
                else if (values.x > 0)
                {
                    CreatureKeyMoveBoardTool.SetMoveWorldDirection(CreatureKeyMoveBoardTool.Dir.RIGHT);
                    BoardToolManager.Instance.SwitchToTool<CreatureKeyMoveBoardTool>();
                }
            }
        }
    }

    /// <summary>
    /// Reads the creature move action's 2D value and starts the key-move tool in the matching
    /// direction, using the same turn, camera and selection checks and the same axis order as the
    /// modifier variant.
    /// </summary>
    void OnCreatureMoveButton(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {
        if (obj.performed && IsYourTurn())
        {
            if (SimpleSingletonBehaviour<CameraController>.HasInstance && SimpleSingletonBehaviour<CameraController>.Instance.CurrentState == CameraController.ControlState.PLAYER_CONTROL_LIMITED)
            {
                return;
            }

            if (CreaturePresenter.TryGetAsset(LocalClient.SelectedCreatureId, out CreatureBoardAsset creature))
            {
                Vector2 values = obj.ReadValue<Vector2>();

                if (values.y > 0)
                {
                    CreatureKeyMoveBoardTool.SetMoveWorldDirection(CreatureKeyMoveBoardTool.Dir.FORWARD);
                    BoardToolManager.Instance.SwitchToTool<CreatureKeyMoveBoardTool>();
                }
                else if (values.y < 0)
                {
                    CreatureKeyMoveBoardTool.SetMoveWorldDirection(CreatureKeyMoveBoardTool.Dir.BACKWARDS);
                    BoardToolManager.Instance.SwitchToTool<CreatureKeyMoveBoardTool>();
                }
                else if (values.x < 0)
                {
                    CreatureKeyMoveBoardTool.SetMoveWorldDirection(CreatureKeyMoveBoardTool.Dir.LEFT);
                    BoardToolManager.Instance.SwitchToTool<CreatureKeyMoveBoardTool>();
                }
                else if (values.x > 0)
                {
                    CreatureKeyMoveBoardTool.SetMoveWorldDirection(CreatureKeyMoveBoardTool.Dir.RIGHT);
                    BoardToolManager.Instance.SwitchToTool<CreatureKeyMoveBoardTool>();
                }
            }
        }
    }

    void OnPasteCalled(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {
        // Only a tap interaction pastes; a successful paste hands the slab to the slab builder
        // tool to spawn.
        if (obj.interaction is TapInteraction)
        {
            Debug.Log("Paste keyboard command was successful");
            if (BoardBuilder.TryPaste(out Slab pastedSlab))
            {
                SlabBuilderBoardTool.SpawnSlab(pastedSlab);
            }
        }
    }

    public void SampleForLibraryCallback(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerManager.Button.ButtonInputState state)
    {
        // Opens the sample tool on the Down state only, so one press acts once.
        if (state == ControllerManager.Button.ButtonInputState.Down)
        {
            UI_AssetBrowser.TryGoToSampleTool();
        }
    }

    public override bool ShouldToggleExitMenu()
    {
        return true;
    }

    public override void CallLateUpdate()
    {
        base.CallLateUpdate();

        // Hover feedback is skipped outside a Photon room and, for non-GM players, during a
        // cutscene.
        if (!PhotonNetwork.inRoom)
        {
            return;
        }

        if (!LocalClient.IsInGmMode && SingletonStateMBehaviour<PlayMode, PlayMode.State>.HasInstance && SingletonStateMBehaviour<PlayMode, PlayMode.State>.Instance.CurrentState.Is<PlayMode.Cutscene>())
        {
            return;
        }

        // Only the hit kind, creature and picked component are used here; nothing changes when it
        // is not the local client's turn.
        PixelPickingManager.PickedKind hitKind = PixelPickingManager.TryGetPicked(out _, out _, out CreatureBoardAsset creatureHit, out Component picked);

        // If it is our turn and we have control of creature
        if (IsYourTurn())
        {
            if (hitKind == PixelPickingManager.PickedKind.CreatureBoardAsset)
            {
                // Holding left Shift over a creature leaves the cursor and help bar unchanged.
                if (Input.GetKey(KeyCode.LeftShift) == false)
                {
                    MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Grab);

                    // The hover help goes in priority slot 1, which the else branch below clears.
                    UI_HelpBar.DisplayHelpCollection(HoverCreatureHelpCollection(), 1);
                }
            }
            else if (hitKind == PixelPickingManager.PickedKind.RegisteredAdditional)
            {
                // Any other registered component leaves the cursor as it was.
                if (picked is Die)
                {
                    MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Grab);
                }
            }
            else
            {
                MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Default);

                // Don't clear on hover UI
                if (!MouseManager.IsHoveringOverUI)
                {
                    UI_HelpBar.ClearPrioritySlot(1);
                }
            }
        }
    }

    /// <summary>
    /// True when any one of these holds: the client is in GM mode, play is not turn based, no
    /// creature has the current turn (the id equals default), or the local client controls the
    /// current-turn creature.
    /// </summary>
    public static bool IsYourTurn()
    {
        return LocalClient.IsInGmMode || !SingletonStateMBehaviour<PlayMode, PlayMode.State>.Instance.CurrentState.Is<PlayMode.TurnBased>() || InitiativeManager.CurrentTurnCreatureId == default || LocalClient.HasControlOfCreature(InitiativeManager.CurrentTurnCreatureId);
    }

    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        if (!PhotonNetwork.inRoom)
        {
            return;
        }

        if (!LocalClient.IsInGmMode && SingletonStateMBehaviour<PlayMode, PlayMode.State>.Instance.CurrentState.Is<PlayMode.Cutscene>())
        {
            return;
        }

        PixelPickingManager.PickedKind hitKind = PixelPickingManager.TryGetPicked(out Unity.Mathematics.float3 location, out PlaceableRef hitProp, out CreatureBoardAsset creatureHit, out Component picked);

        bool isOurTurn = IsYourTurn();
        // If it is our turn and we have control of creature
        if (isOurTurn)
        {
            // A left-button DOWN starts creature or die handling unless the press was already held
            // when this tool began.
            if (click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.DOWN && !_leftMouseButtonAlreadyDown)
            {
                if (hitKind == PixelPickingManager.PickedKind.CreatureBoardAsset)
                {
                    // Only the GM or the creature's owner can pick it up, but the return below
                    // ends handling for any creature hit, owned or not.
                    bool creatureIsOwned = CreatureManager.PlayerOwnsCreature(LocalPlayer.Id, creatureHit.CreatureId);
                    if (LocalClient.IsInGmMode | creatureIsOwned)
                    {
                        // Holding the teleport button chooses teleport. Its tool must receive the
                        // creature before the switch because its Begin reads it; otherwise the
                        // move tool starts.
                        if (ControllerManager.CreatureControls.BtnTeleportCreature.IsDown)
                        {
                            BoardToolManager.Instance.GetTool<CreatureTeleportBoardTool>().SetSelectedCreature(creatureHit);
                            BoardToolManager.Instance.SwitchToTool<CreatureTeleportBoardTool>();
                        }
                        else
                        {
                            BoardToolManager.Instance.SwitchToTool<CreatureMoveBoardTool>();
                        }
                    }
                    return;
                }
                else if (hitKind == PixelPickingManager.PickedKind.RegisteredAdditional)
                {
                    if (picked is Die die)
                    {
                        // A die the local client may not handle falls through to the checks below.
                        if (die.LocalClientIsAllowedToHandleThisDie())
                        {
                            BoardToolManager.Instance.GetTool<DiceBoardTool>().SetRoll(die.GetComponent<Die>().RollId);
                            BoardToolManager.Instance.SwitchToTool<DiceBoardTool>();
                            return;
                        }
                    }
                }
            }
            // Releasing the left button clears the carried-over flag, and this is only reached
            // inside the turn check.
            if (click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.UP)
            {
                _leftMouseButtonAlreadyDown = false;
            }
        }

        // A right-button tap opens context menus. GM blocks are checked first when the GM overlay
        // is on and it is the local client's turn.
        if (click.buttonID == 1 && click.interactionType == CameraController.ClickEventInteraction.TAP)
        {
            BouncePhysics.HitInfo hit;


            if (isOurTurn && GmOverlayManager.IsEnabled && CameraController.Raycast.FindFirstPhysicalObject(_GMSelectionMask, out hit))
            {
                // first check if we found any Block
                if (hit.POI is GMDataBlockBase block)
                {
                    // A block without an IGMInteractMenu component falls through to the
                    // picked-object menus.
                    IGMInteractMenu blockInteractor = block.GetComponent<IGMInteractMenu>();
                    if (blockInteractor != null && blockInteractor is IGMInteractMenu)
                    {
                        GMBlockInteractMenuBoardTool.block = blockInteractor;
                        BoardToolManager.Instance.SwitchToTool<GMBlockInteractMenuBoardTool>();
                        return;
                    }
                }
            }

            // The menus below are tried in order: die, then creature, then scripted placeable. The
            // first match switches tool and returns.
            if (hitKind != PixelPickingManager.PickedKind.None)
            {
                if (click.isClick)
                {
                    // The die menu is not gated by isOurTurn, only by the die's own permission
                    // check.
                    if (hitKind == PixelPickingManager.PickedKind.RegisteredAdditional && picked is Die die)
                    {
                        if (die.LocalClientIsAllowedToHandleThisDie())
                        {
                            BoardToolManager.Instance.GetTool<DiceMenuBoardTool>().SetDiceRollData(die.RollId, die.transform.position);
                            BoardToolManager.Instance.SwitchToTool<DiceMenuBoardTool>();
                            return;
                        }
                    }
                    // Only pop the Creature radial menu if it is our turn and Creature is visible or if CM and Creature is dropped in
                    if (isOurTurn && hitKind == PixelPickingManager.PickedKind.CreatureBoardAsset)
                    {
                        // A hidden creature only opens its menu once it has dropped in and while
                        // the GM overlay is on.
                        if (creatureHit.IsVisible || (creatureHit.HasDroppedIn && GmOverlayManager.IsEnabled))
                        {
                            // Height of the picked point above the creature's base: a hit at y 2.3
                            // on a creature at y 1.0 gives 1.3.
                            float heightFromPoint = location.y - creatureHit.transform.position.y;

                            BoardToolManager.Instance.GetTool<CreatureMenuBoardTool>().SetCreature(creatureHit.Creature, heightFromPoint);
                            BoardToolManager.Instance.SwitchToTool<CreatureMenuBoardTool>();
                            return;
                        }
                    }

                    // Only a created placeable reference that has a script id gets the interactive
                    // menu, which is passed the picked location.
                    if (isOurTurn && hitProp.IsCreated && hitProp.HasScriptId)
                    {
                        BoardToolManager.Instance.GetTool<InteractivePlaceableMenuBoardTool>().SetSelection(hitProp, location);
                        BoardToolManager.Instance.SwitchToTool<InteractivePlaceableMenuBoardTool>();
                        return;
                    }

                }
            }
        }
    }

    public override UI_HelpBar.HelpCollection CallHelpBarCollection()
    {
        if (_defautHelpcollection == null)
        {
            _defautHelpcollection = new UI_HelpBar.HelpCollection();
            _defautHelpcollection.Add(new UI_HelpBar.HelpAction("Move Camera", new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseRightButton, false, false, true), new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.KbCameraMove, false, true, false)));

            _defautHelpcollection.Add(new UI_HelpBar.HelpAction("Rotate Camera", new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseMiddleButton, false, false, true), new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.KbCameraRotate, false, true, false)));
            _defautHelpcollection.Add(new UI_HelpBar.HelpAction("Move Camera Vertically", new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.ElevationObjectModifier, true, false, false), new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseRightButton, false, true, false)));
            _defautHelpcollection.Add(new UI_HelpBar.HelpAction("Zoom Camera", new UI_HelpBar.HelpAction.Action("Scroll", false, false, false)));
        }

        return _defautHelpcollection;
    }

    public UI_HelpBar.HelpCollection HoverCreatureHelpCollection()
    {
        if (_hoverCreatureHelpcollection == null)
        {
            _hoverCreatureHelpcollection = new UI_HelpBar.HelpCollection();
            _hoverCreatureHelpcollection.Add(new UI_HelpBar.HelpAction("Pickup Creature", new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, true, false)));
            _hoverCreatureHelpcollection.Add(new UI_HelpBar.HelpAction("Rotate Creature", new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.RotateObjectModifier, true, false, false), new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, true, false)));
            _hoverCreatureHelpcollection.Add(new UI_HelpBar.HelpAction("Elevate Creature", new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.ElevationObjectModifier, true, false, false), new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, true, false)));
            _hoverCreatureHelpcollection.Add(new UI_HelpBar.HelpAction("Teleport Creature", new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.TeleportCreature, true, false, false), new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, true, false)));
        }

        return _hoverCreatureHelpcollection;
    }

    /// <summary>
    /// True only when the GM overlay manager exists and is enabled.
    /// </summary>
    public override bool CheckForInGameGUI()
    {
        if (SingletonBehaviour<GmOverlayManager>.HasInstance && GmOverlayManager.IsEnabled) { return true; }
        return false;
    }

    public override void End()
    {
        // Unsubscribes before base.End runs, then clears every help bar slot, including the hover
        // help.
        SubscribeActionEvent(ControllerManager.ToolControls.Paste, OnPasteCalled, true);
        SubscribeButton(ControllerManager.UIHotKeyControls.BtnSampleForLibrary, SampleForLibraryCallback, true);
        SubscribeActionEvent(ControllerManager.CreatureControls.ActEvCreatureMove, OnCreatureMoveButton, true);
        SubscribeActionEvent(ControllerManager.CreatureControls.ActEvCamMove, OnCreatureMoveButtonWithModifier, true);

        base.End();

        UI_HelpBar.ClearAll();
    }

    private void OnDisable()
    {
        // Repeats End's unsubscriptions so the handlers do not stay attached if the component is
        // disabled without End running.
        SubscribeActionEvent(ControllerManager.ToolControls.Paste, OnPasteCalled, true);
        SubscribeButton(ControllerManager.UIHotKeyControls.BtnSampleForLibrary, SampleForLibraryCallback, true);
        SubscribeActionEvent(ControllerManager.CreatureControls.ActEvCreatureMove, OnCreatureMoveButton, true);
        SubscribeActionEvent(ControllerManager.CreatureControls.ActEvCamMove, OnCreatureMoveButtonWithModifier, true);


    }

    /// <summary>
    /// Tracks whether CheckForHovertext put text on the cursor, so the text is cleared only once.
    /// </summary>
    bool isShowingText = false;
    private void CheckForHovertext()
    {
        HitInfo hit = default;
        // Casts up to 500 units against the dice query; when nothing is hit, the current text is
        // left as it is.
        if (BouncePhysics.Raycast(CameraController.GetCameraRay(), out hit, 500, _diceQuery))
        {
            Die die = hit.GetPhysicsBody()?.POI as Die;
            if (die != null)
            {
                // Text shows only for a die at rest, hit on a face whose normal is within about 75
                // degrees of up (dot product above 0.25).
                if (die.IsRolling == false && Vector3.Dot(hit.normal, Vector3.up) > 0.25f)
                {

                    MouseManager.ShowMouseText($"{die.DieName} : {die.HighlitIcon._value}", true);
                    isShowingText = true;
                    return;

                }
            }
            else
            {
                // Hitting any body that is not a die clears text this method showed earlier.
                if (isShowingText)
                {
                    MouseManager.ShowMouseText("", false);
                    isShowingText = false;
                }

            }
        }
    }
}
