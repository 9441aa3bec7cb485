/*
 * Cycles keyboard focus through a fixed list of selectables with Tab and Shift+Tab, wrapping at
 * both ends, and clears focus on Escape or Return. It acts only when the current selection is one
 * of its own, so focus elsewhere in the UI is left alone.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_TabHandler : MonoBehaviour
{
    [SerializeField] private Selectable[] _selectables = null;

    private static bool ShiftHeld => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

    private static Selectable CurrentSelectable
    {
        get
        {
            var selected = EventSystem.current.currentSelectedGameObject;
            return selected == null ? null : selected.GetComponent<Selectable>();
        }
    }

    private bool CurrentSelectedIsOurs => SelectableIndex(CurrentSelectable) != -1;

    private int SelectableIndex(Selectable selectable)
    {
        // Gives -1 for null or for any selectable not in the list.
        return selectable == null ? -1 : System.Array.IndexOf(_selectables, selectable);
    }

    private void Awake()
    {
        var len = _selectables.Length;
    }

    private void Update()
    {        
        if (Input.GetKeyUp(KeyCode.Tab))
        {
            HandleHotkeySelect(ShiftHeld);
        }
        else if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Return))
        {            
            if (CurrentSelectedIsOurs) 
                Deselect();
        }
    }

    private void HandleHotkeySelect(bool isNavigateBackward)
    {
        var curr = CurrentSelectable;
        var idx = SelectableIndex(curr);

        // Tab is ignored when focus is outside this list or on an inactive object.
        if (idx == -1 || curr.gameObject.activeInHierarchy == false)
            return;

        if (_selectables.Length == 0)
        {
            Deselect();
            return;
        }

        var increment = isNavigateBackward ? -1 : 1;
        // The index is taken modulo the count, so Tab wraps past the end: with 3 selectables,
        // forward from index 2 gives 3 mod 3 = 0.
        var nextIdx = Mathfx.TrueMod(idx + increment, _selectables.Length);

        _selectables[nextIdx].Select();
    }

    private static void Deselect()
    {
        EventSystem.current.SetSelectedGameObject(null);
    }
}
