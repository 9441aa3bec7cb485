/*
 * Bridges GUI show and hide notifications to UnityEvents wired in the inspector. It never reports
 * itself as showing.
 */
using UnityEngine;
using UnityEngine.Events;

public class GUIDisplayEventCaller : MonoBehaviour, IHandleGUIDisplay
{
    [SerializeField]
    private UnityEvent OnOpen;

    [SerializeField]
    private UnityEvent OnClose;

    public void GUIHide()
    {
        OnClose?.Invoke();
    }

    public void GUIShow()
    {
        OnOpen?.Invoke();
    }

    /// <summary>
    /// Always returning false means this component never makes GUIDisplayItemBase.IsShowing return
    /// true.
    /// </summary>
    public bool IsShowing()
    {
        return false;
    }
}
