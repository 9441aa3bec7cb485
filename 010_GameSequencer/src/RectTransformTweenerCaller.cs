/*
 * Maps show and hide requests onto the RectTransformTweener on the same object. Hiding plays the
 * tween forward and showing plays it backward, so the tween's end state is the hidden layout. Each
 * request also raises OnShowChange, even when no tweener was found.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
#nullable disable
public class RectTransformTweenerCaller : MonoBehaviour, IHandleGUIDisplay
{
    [SerializeField]
    private RectTransformTweenerCaller.BoolEvent OnShowChange;
    private RectTransformTweener _tweener;

    private void Awake() => this._tweener = ( ( Component )( object )this ).GetComponent<RectTransformTweener>();

    public void GUIHide()
    {
        if ( this._tweener != null )
            this._tweener.TweenForward();
        RectTransformTweenerCaller.BoolEvent onShowChange = this.OnShowChange;
        if ( onShowChange == null )
            return;
        onShowChange.Invoke( false );
    }

    public void GUIShow()
    {
        if ( this._tweener != null )
            this._tweener.TweenBackwards();
        RectTransformTweenerCaller.BoolEvent onShowChange = this.OnShowChange;
        if ( onShowChange == null )
            return;
        onShowChange.Invoke( true );
    }

    /// <summary>
    /// Showing means a tweener exists and is running backward.
    /// </summary>
    public bool IsShowing() => this._tweener != null && !this._tweener.IsTweeningForward;

    [Serializable]
    public class BoolEvent : UnityEvent<bool>
    {
    }
}
