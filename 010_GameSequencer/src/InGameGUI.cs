/*
 * Relays pointer interactions on an in-game GUI object to UnityEvents assigned in the inspector,
 * passing the button ID through unchanged, and forces the object onto layer 16 during Awake.
 */
using UnityEngine;
using UnityEngine.Events;

public class InGameGUI : MonoBehaviour
{
    [System.Serializable]
    public class InGameGUIEvent : UnityEvent<int> { }

    [SerializeField]
    private InGameGUIEvent OnClick;
    [SerializeField]
    private InGameGUIEvent OnDrag;
    [SerializeField]
    private InGameGUIEvent OnCursorUp;
    [SerializeField]
    private InGameGUIEvent OnCursorDown;
    [SerializeField]
    private InGameGUIEvent OnHoverEnter;
    [SerializeField]
    private InGameGUIEvent OnHoverExit;
    [SerializeField]
    private InGameGUIEvent OnCancel;

    private void Awake() {
        // A wrong layer is corrected rather than rejected, with a warning logged against the
        // object so it can be found in the editor.
        if(gameObject.layer != 16) {
            Debug.LogWarning("This InGameGUI needs to be layer 16, switching to that now", gameObject);
            gameObject.layer = 16;
        }
    }

    public void Click(int buttonID)
    {
        // The null-conditional invoke tolerates an event that was never assigned; every relay
        // method below follows the same pattern, and only Click also logs.
        OnClick?.Invoke(buttonID);
        Debug.Log("Clicked");
    }
    public void Drag(int buttonID)
    {
        OnDrag?.Invoke(buttonID);
    }
    public void CursorUp(int buttonID)
    {
        OnCursorUp?.Invoke(buttonID);
    }
    public void CursorDown(int buttonID)
    {
        OnCursorDown?.Invoke(buttonID);
    }
    public void HoverEnter(int buttonID)
    {
        OnHoverEnter?.Invoke(buttonID);
    }
    public void HoverExit(int buttonID)
    {
        OnHoverExit?.Invoke(buttonID);
    }
    public void Cancel(int buttonID)
    {
        OnCancel?.Invoke(buttonID);
    }
   
}
