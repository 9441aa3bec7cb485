/*
 * Idle tool of build mode: it highlights the placeable under the cursor, sets the cursor icon and
 * the help bar, and on a left press picks that placeable up to place it again. Begin enters build
 * mode if needed, sets the G_ShowOverride shader global and binds the sample and paste inputs,
 * which End and OnDisable unbind. Each CallUpdate checks modifiers first: the slide modifier hands
 * over to the pick tool, and the selection modifier sets the selection icon. A left press with the
 * selection modifier held starts a drag selection in the tiles selection tool. _lastAsset carries
 * the hovered placeable from CallUpdate to OnCameraClick.
 */
using UnityEngine;
using UnityEngine.Assertions;
using Unity.Mathematics;
using static ControllerManager;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;
using PlaceableRef = DataModel.PlaceableRef;

public class DefaultBuildingTool : BuildingBoardTool
{
    /// <summary>
    /// Set and highlighted by CallUpdate, then picked up by OnCameraClick. It is cleared whenever
    /// nothing placeable is under the cursor.
    /// </summary>
    private readonly PlaceableHandle _lastAsset = new PlaceableHandle();
    private bool _leftButtonDown;
    private bool _leftMouseButtonAlreadyDown;
    /// <summary>
    /// Drag start point, lifted 0.05 above the picked point or the build-height point.
    /// </summary>
    private float3 _dragStart;
    private bool _firstHighlit;

    private UI_HelpBar.HelpCollection _defaultHelpCollection;
    private UI_HelpBar.HelpCollection _hoverObjectHelpCollection;
    public override bool AllowOpenChatUI => true;

    private bool btn_dragModifier => Modifiers.BtnSlideObjectModifier.IsDown;
    private bool btn_selectionModifier => Modifiers.BtnSelectionModifier.IsDown;

    public override void Begin()
    {
        ResetIdleTimer();
        // Enters build mode only when it is not already active.
        if (!BoardBuilder.InBuilderMode)
            SetBuildMode(true);

        ShowCursor = true;

        _firstHighlit = false;
        if (GmOverlayManager.IsEnabled || BoardBuilder.InBuilderMode)
        {
            Shader.SetGlobalFloat("G_ShowOverride", 1f);
        }
        else
        {
            Shader.SetGlobalFloat("G_ShowOverride", 0f);
        }

        SubscribeButton(UIHotKeyControls.BtnSampleForLibrary, SampleForLibraryCallback, false);
        SubscribeActionEvent(ToolControls.Paste, OnPasteCalled, false);
    }

    public override void End()
    {
        SubscribeButton(UIHotKeyControls.BtnSampleForLibrary, SampleForLibraryCallback, true);
        SubscribeActionEvent(ToolControls.Paste, OnPasteCalled, true);
        // The highlight is removed before clearing, so the last hovered placeable is not left
        // highlighted.
        _lastAsset?.ApplyHighlight(false);
        _lastAsset?.Clear();
        base.End();
    }

    private void OnDisable()
    {
        SubscribeButton(UIHotKeyControls.BtnSampleForLibrary, SampleForLibraryCallback, true);
        SubscribeActionEvent(ToolControls.Paste, OnPasteCalled, true);
    }

    public void SampleForLibraryCallback(InputAction.CallbackContext context, Button.ButtonInputState state)
    {
        if (state == Button.ButtonInputState.Up)
            UI_AssetBrowser.TryGoToSampleTool();
    }

    void OnPasteCalled(InputAction.CallbackContext obj)
    {
        // Only a tap interaction pastes. TryPaste supplies a slab, which the slab tool then
        // spawns.
        if (obj.interaction is TapInteraction)
        {
            Debug.Log("Paste keyboard command was successful");
            if (BoardBuilder.TryPaste(out Slab slab))
                SlabBuilderBoardTool.SpawnSlab(slab);
        }
    }

    public override bool ShouldRightClickGoBack()
    {
        return false;
    }

    public override void Back()
    {
        // Back leaves build mode and goes to DefaultBoardTool.
        SetBuildMode(false);
        SwitchToOwnDefaultTool();
    }

    public override void SwitchToOwnDefaultTool()
    {
        BoardToolManager.Instance.SwitchToTool<DefaultBoardTool>();
    }

    public override bool DisableUIInteraction()
    {
        return base.DisableUIInteraction();
    }

    private bool StartDragSelection(CameraController.CameraClickEvent click)
    {
        // A drag selection starts only on a left press when button 0 was not held at Begin and the
        // selection modifier is held.
        if (click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.DOWN &&
            !MouseIDHeldAtBegin(0) && btn_selectionModifier)
        {
            _leftButtonDown = true;
            // The start is the picked surface point if anything is picked, and otherwise the
            // build-height point under the mouse. Both are lifted by 0.05.
            if (PixelPickingManager.TryGetPicked(out float3 point, out var _, out var _, out var _) != PixelPickingManager.PickedKind.None)
            {
                _dragStart = point + new float3(0, 0.05f, 0);
            }
            else
            {
                _dragStart = MouseManager.CalculateBuildHeightPosition(out var _) + new float3(0, 0.05f, 0);
            }
            // The selection tool is activated first and is then given the start point.
            BoardToolManager.Instance.SwitchToTool<TilesSelectionBoardTool>();
            BoardToolManager.Instance.GetTool<TilesSelectionBoardTool>().SetDragStart(_dragStart);
            return true;
        }
        return false;
    }

    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        // Clicks are ignored outside a Photon room, and during a cutscene unless the local client
        // is in GM mode.
        if (!PhotonNetwork.inRoom)
            return;

        if (!LocalClient.IsInGmMode && SingletonStateMBehaviour<PlayMode, PlayMode.State>.Instance.CurrentState.Is<PlayMode.Cutscene>())
            return;

        if (StartDragSelection(click))
            return;

        var target = _lastAsset;
        if (target == null) return;
        if (!target.HasValue) return;

        // A left press without the right button held removes the hovered placeable from the board
        // and starts the place tool with its origin and Y rotation. Picking up is therefore a
        // delete followed by a new placement.
        if (click.interactionType == CameraController.ClickEventInteraction.DOWN & click.buttonID == 0 && !MouseManager.RightButton.IsDown())
        {
            BoardBuilder.DeletePlaceableAsset(target);
            StartPlaceTool(target, target.Origin, target.Rotation.eulerAngles.y);
        }
    }

    public override bool OnReleaseCreatureBoardAsset(CreatureBoardAsset creatureBoardAsset) => false;

    public override void CallUpdate()
    {
        base.CallUpdate();

        // The slide and selection modifiers return early, so while either is held the hover
        // highlight and the help bar are not updated.
        if (btn_dragModifier)
        {
            BoardToolManager.Instance.SwitchToTool<PickPlacableBoardTool>();
            return;
        }

        if (btn_selectionModifier)
        {
            MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Selection);
            return;
        }

        // if over UI then leave
        if (MouseManager.IsHoveringOverUI)
        {
            MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Default);
            return;
        }

        // When the pick under the cursor is not a placeable, the highlight, the held asset, the
        // icon and the tool help are all reset.
        if (PixelPickingManager.TryGetPicked(out float3 _, out PlaceableRef placeable, out var _, out var _) !=
            PixelPickingManager.PickedKind.Placeable)
        {
            _lastAsset.ApplyHighlight(false);
            _lastAsset.Clear();

            MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Default);

            UI_HelpBar.ClearPrioritySlot(UI_HelpBar.Priority.Tool);
            return;
        }

        UI_HelpBar.DisplayHelpCollection(GetHoverObjectHelpCollection(), UI_HelpBar.Priority.Tool);

        if (Modifiers.BtnRotationMod.IsDown)
        {
            MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Rotation);
        }
        else if (Modifiers.BtnVerticalMod.IsDown)
        {
            MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Vertical);
        }
        else
        {
            MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Grab);
        }

        // The highlight moves only when ValidReplacement accepts the new placeable. The old one is
        // unhighlighted before the handle takes the new value.
        if (_lastAsset.ValidReplacement(placeable))
        {
            _lastAsset.ApplyHighlight(false);
            _lastAsset.SetValue(placeable);
            _lastAsset.ApplyHighlight(true);
        }
    }

    public override UI_HelpBar.HelpCollection CallHelpBarCollection()
    {
        // Both help collections are built on the first request and reused afterwards.
        if (_defaultHelpCollection == null)
        {
            _defaultHelpCollection = new UI_HelpBar.HelpCollection();
            _defaultHelpCollection.Add(new UI_HelpBar.HelpAction("Pick up object", new UI_HelpBar.HelpAction.Action[]
            {
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton)
            }));
            _defaultHelpCollection.Add(new UI_HelpBar.HelpAction("Drag Select", new UI_HelpBar.HelpAction.Action[]
            {
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.SnapObjectModifier,true),
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton)
            }));
        }

        return _defaultHelpCollection;
    }

    public UI_HelpBar.HelpCollection GetHoverObjectHelpCollection()
    {
        if (_hoverObjectHelpCollection == null)
        {
            _hoverObjectHelpCollection = new UI_HelpBar.HelpCollection();
            _hoverObjectHelpCollection.Add(new UI_HelpBar.HelpAction("Pick up object", new UI_HelpBar.HelpAction.Action[]
            {
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton)
            }));
            _hoverObjectHelpCollection.Add(new UI_HelpBar.HelpAction("Move Object Vertically", new UI_HelpBar.HelpAction.Action[]
            {
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.ElevationObjectModifier, true),
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton)
            }));
            _hoverObjectHelpCollection.Add(new UI_HelpBar.HelpAction("Move Object On Plane", new UI_HelpBar.HelpAction.Action[]
            {
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.SlideObjectModifier, true),
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton)
            }));
            _hoverObjectHelpCollection.Add(new UI_HelpBar.HelpAction("Rotate Object in Place", new UI_HelpBar.HelpAction.Action[]
            {
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.RotateObjectModifier, true),
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton)
            }));
        }

        return _hoverObjectHelpCollection;
    }
}
