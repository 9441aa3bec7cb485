/*
 * Turns a prop on the board into a creature. Each update highlights the prop under the cursor and
 * keeps it in the shared handle. A left tap then creates a creature from that prop's asset at its
 * origin, records it in build history and deletes the prop. End removes the highlight and clears
 * the handle.
 */
using Bounce.TaleSpire.AssetManagement;
using UnityEngine;

public class PropToCreatureBoardTool : BoardTool
{
    private readonly PlaceableHandle _lastAsset = new PlaceableHandle();

    public override void CallUpdate()
    {
        base.CallUpdate();

        // Over UI, the handle and highlight are kept and only the cursor resets.
        if (MouseManager.IsHoveringOverUI)
        {
            MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Default);
            return;
        }

        DataModel.PlaceableRef hitProp;
        Unity.Mathematics.float3 location;
        CreatureBoardAsset asset;
        Component picked;
        PixelPickingManager.PickedKind hitKind = PixelPickingManager.TryGetPicked(out location, out hitProp, out asset, out picked);
        // Anything other than a placeable drops the current highlight and selection and resets the
        // priority 6 cursor icon and help slot 1.
        if (hitKind != PixelPickingManager.PickedKind.Placeable)
        {
            _lastAsset.ApplyHighlight(false);
            _lastAsset.Clear();
            MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.SelectProp);
            UI_HelpBar.ClearPrioritySlot(1);
            MouseManager.CursorIcon.ClearIconAtPriority(6);
            return;
        }

        // On a new placeable, the old highlight is removed first. Non-prop kinds are stored but
        // not highlighted, and a click ignores them.
        if (_lastAsset.ValidReplacement(hitProp))
        {
            _lastAsset.ApplyHighlight(false);
            _lastAsset.SetValue(hitProp);

            if (_lastAsset.Kind == PlaceableKind.Prop)
            {
                MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.PropToCreature, 6);
                _lastAsset.ApplyHighlight(true);
            }
            else
            {
                MouseManager.CursorIcon.ClearIconAtPriority(6);
            }
        }
    }

    public override void CallCameraClick(CameraController.CameraClickEvent click)
    {
        if (click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.TAP)
        {
            if (_lastAsset.HasValue && _lastAsset.Kind == PlaceableKind.Prop)
            {
                CreatureDataV2 creature = new CreatureDataV2(_lastAsset.BoardAssetId);
                // The new creature gets a Y rotation of the placeable's Y angle plus 90. For
                // example, a yaw of 30 gives Euler(0, 120, 0).
                Vector3 currentRotation = _lastAsset.Rotation.eulerAngles;
                Quaternion changedRotation = Quaternion.Euler(new Vector3(0, currentRotation.y + 90, 0));

                // The creature is built from the handle's origin and rotation before the prop is
                // deleted and the handle cleared.
                CreatureManager.CreateAndAddNewCreature(creature, _lastAsset.Origin, changedRotation);
                BuildingBoardTool.RecordInBuildHistory(creature.GetActiveBoardAssetId());

                BoardBuilder.DeletePlaceableAsset(_lastAsset);
                _lastAsset.Clear();
                MouseManager.CursorIcon.ClearIconAtPriority(6);
            }
        }
    }

    public override void Back()
    {
        SwitchToOwnDefaultTool();
    }

    public override void End()
    {
        base.End();
        _lastAsset?.ApplyHighlight(false);
        _lastAsset?.Clear();
        MouseManager.CursorIcon.ClearIconAtPriority(6);
    }
}
