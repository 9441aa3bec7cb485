/*
 * Holds an interactable and the board point where it was picked, then hands both to its Interact
 * call when the tool begins. SetSelection must run before Begin, and End drops the selection.
 */
using Bounce.Unmanaged;
using DataModel;
using Unity.Mathematics;
using UnityEngine;

// Opens menu for premade thing.
[CreateAssetMenu(fileName = "InteractiveGameObjectMenu", menuName = "Menu", order = 999)]
public class InteractiveGameObjectMenuBoardTool : MenuBoardTool
{
    private IInteractable _selected;
    private float3 _lastPickPosition;
    public void SetSelection(IInteractable go, float3 pickPosition)
    {
        _lastPickPosition = pickPosition;
        _selected = go;
    }

    public override void Begin()
    {
        var board = BoardSessionManager.Board;
        _selected.Interact(board, _lastPickPosition);
    }

    public override void End()
    {
        base.End();
        _selected = null;
    }
}
