/*
 * Stores a picked placeable and its pick point through SetSelection. On Begin it lets the
 * placeable interact with the current board, but only for a GM or a client with a creature
 * selected. End clears the handle.
 */
using DataModel;
using Unity.Mathematics;
using UnityEngine;

// Opens menu for placable thing.
[CreateAssetMenu(fileName = "InteractiveMenu", menuName = "Menu", order = 999)]
public class InteractivePlaceableMenuBoardTool : MenuBoardTool
{
    private readonly PlaceableHandle _selected = new PlaceableHandle();
    private float3 _lastPickPosition;

    public void SetSelection(PlaceableRef placeableRef, float3 pickPosition)
    {
        _lastPickPosition = pickPosition;
        _selected.SetValue(placeableRef);
    }

    public override void Begin()
    {
        var board = BoardSessionManager.Board;
        // A SelectedCreatureId equal to default counts as no creature selected, so in that case
        // and outside GM mode Begin does nothing.
        if (LocalClient.IsInGmMode || LocalClient.SelectedCreatureId != default)
        {
            _selected.Interact(board, _lastPickPosition);
            return;
        }
    }

    public override void End()
    {
        base.End();
        _selected.Clear();
    }
}
