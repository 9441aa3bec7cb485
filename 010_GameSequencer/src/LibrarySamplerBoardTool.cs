/*
 * Sampling tool that tracks the placeable under the cursor each frame, highlighting it and
 * swapping the cursor icon. A left click opens the asset browser at the sampled placeable's or
 * clicked creature's board asset. Begin subscribes the sample hotkey and End or OnDisable removes
 * it. Pressing the hotkey while active leaves through Back, which switches to the tool's default
 * tool.
 */
using Bounce.Unmanaged;
using DataModel;
using Unity.Mathematics;
using UnityEngine;

[CreateAssetMenu(fileName = "LibrarySampler", menuName = "BoardTool/Library Sampler")]
public class LibrarySamplerBoardTool : BoardTool
{
    /// <summary>
    /// Handle for the currently highlighted placeable; CallUpdate turns the old highlight off
    /// before storing a new one, so this tool lights at most one placeable at a time.
    /// </summary>
    private readonly PlaceableHandle _lastAsset = new PlaceableHandle();

    public override void Begin()
    {
        SubscribeButton(ControllerManager.UIHotKeyControls.BtnSampleForLibrary, SampleForLibraryCallback);
        MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.SamplerEmpty, 0);
        base.Begin();
    }

    private void SampleForLibraryCallback(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerManager.Button.ButtonInputState state)
    {
        if (state == ControllerManager.Button.ButtonInputState.Down)
        {
            Back();
        }
    }

    public override void End()
    {
        // Passing true removes the callback added in Begin; the highlight is switched off before
        // the handle is cleared so the last sampled placeable does not stay lit.
        SubscribeButton(ControllerManager.UIHotKeyControls.BtnSampleForLibrary, SampleForLibraryCallback, true);
        _lastAsset?.ApplyHighlight(false);
        _lastAsset?.Clear();
        MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Default, 0);
        base.End();
    }

    private void OnDisable()
    {
        // Removing the callback here too keeps it from staying attached when the asset is disabled
        // without End running.
        SubscribeButton(ControllerManager.UIHotKeyControls.BtnSampleForLibrary, SampleForLibraryCallback, true);
    }

    public override void CallUpdate()
    {
        // While over UI, picking is skipped entirely and the icon and highlight keep their last
        // state.
        if (MouseManager.IsHoveringOverUI)
        {
            return;
        }
        var pick = PixelPickingManager.TryGetPicked(out _, out var placeableRef, out var creatureAsset, out _);
        if (pick == PixelPickingManager.PickedKind.Placeable || pick == PixelPickingManager.PickedKind.CreatureBoardAsset)
        {
            MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Sample, 0);
        }
        else
        {
            MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.SamplerEmpty, 0);
        }

        // Creatures get the sample icon but are never highlighted; any pick other than a placeable
        // drops the current highlight.
        if (pick != PixelPickingManager.PickedKind.Placeable)
        {
            _lastAsset.ApplyHighlight(false);
            _lastAsset.Clear();
            return;
        }

        // Only when ValidReplacement accepts the new ref does the highlight move: the old one goes
        // off, the handle is updated, then the new one lights.
        if (_lastAsset.ValidReplacement(placeableRef))
        {
            _lastAsset.ApplyHighlight(false);
            _lastAsset.SetValue(placeableRef);
            _lastAsset.ApplyHighlight(true);
        }
        base.CallUpdate();
    }

    public override bool ReceiveEventsOnUIHover() => false;
    public override void CallCameraClick(CameraController.CameraClickEvent click)
    {
        // Only a completed left click acts; the placeable branch uses the handle filled by
        // CallUpdate, not the ref just picked.
        if (click.buttonID == 0 && click.isClick)
        {
            var pick = PixelPickingManager.TryGetPicked(out _, out var placeableRef, out var creatureAsset, out _);
            if (pick == PixelPickingManager.PickedKind.Placeable)
            {
                if (_lastAsset.HasValue)
                {
                    GUIManager.AssetBrowser.FindAsset(_lastAsset.BoardAssetId);
                }
            }
            if (pick == PixelPickingManager.PickedKind.CreatureBoardAsset)
            {
                GUIManager.AssetBrowser.FindAsset(creatureAsset.BoardAssetId);
            }
        }
        base.CallCameraClick(click);
    }

    public override void Back()
    {
        SwitchToOwnDefaultTool();
        base.Back();
    }
}
