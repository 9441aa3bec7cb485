/*
 * Mirrors the board mat color index onto a switch-button group and passes button choices back to
 * the board mat manager, so the UI and the manager stay in step whichever side changes.
 */
using UnityEngine;

public class UI_BoardMatColor : MonoBehaviour
{
    [SerializeField] private UI_SwitchButtonGroup _group;

    private void OnEnable()
    {
        // Removing the handler before adding it keeps repeated enables from subscribing it twice.
        BoardMatManager.OnChangeMattColorIndex -= BoardMatt_OnChangeMattColorIndex;
        BoardMatManager.OnChangeMattColorIndex += BoardMatt_OnChangeMattColorIndex;

        _group.SetIndexWithoutNotify(BoardMatManager.CurrentIndex);
    }

    void OnDisable()
    {
        BoardMatManager.OnChangeMattColorIndex -= BoardMatt_OnChangeMattColorIndex;
    }

    private void BoardMatt_OnChangeMattColorIndex(int obj)
    {
        _group.SetIndexWithoutNotify(obj);
    }

    public void SetBoardColorIndex(int index)
    {
        // The manager takes a byte, so indices above 255 are ignored, as are calls made while no
        // manager instance exists.
        if(index <= byte.MaxValue && BoardMatManager.HasInstance)
        {
            BoardMatManager.Instance.SetBoardColorIndex((byte)index);
        }
    }
}
