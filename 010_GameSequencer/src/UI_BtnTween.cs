/*
 * Base class for buttons that tween a Vector4 as pointer and selection events change a NORMAL,
 * HOVER, DOWN or SELECTED state. Unity event handlers forward to private entry methods that set
 * the tweener's state. LateUpdate advances the tween each frame and calls the subclass's
 * OnValueUpdate only when the value changed. Subclasses configure the tweener in OnSetup, which
 * Awake calls.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public abstract class UI_btnTween : MonoBehaviour,
    IPointerEnterHandler,
    IPointerExitHandler,
    IPointerDownHandler,
    ISelectHandler,
    IDeselectHandler
{
    [SerializeField]
    protected float duration = 0.2f;
    [SerializeField]
    protected AnimationCurve _curve;

    protected Vector4ButtonTweener _tweener = new Vector4ButtonTweener();

    public abstract void OnSetup();

    public abstract void OnValueUpdate();

    void Awake()
    {
        OnSetup();
    }

    #region events
    void OnPointerExitEntry()
    {
        // Pointer exit leaves a selected button selected and skips setting NORMAL again.
        if (_tweener.CurrentState != Vector4ButtonTweener.State.NORMAL &&
            _tweener.CurrentState != Vector4ButtonTweener.State.SELECTED)
            _tweener.SetState(Vector4ButtonTweener.State.NORMAL);
    }

    void OnPointerEnterEntry()
    {
        if (_tweener.CurrentState != Vector4ButtonTweener.State.HOVER &&
            _tweener.CurrentState != Vector4ButtonTweener.State.SELECTED)
            _tweener.SetState(Vector4ButtonTweener.State.HOVER);
    }

    void OnPointerDown()
    {
        // DOWN is set even while SELECTED, so a press overrides selection until another event
        // changes the state.
        if (_tweener.CurrentState != Vector4ButtonTweener.State.DOWN)
            _tweener.SetState(Vector4ButtonTweener.State.DOWN);
    }

    void OnSelect()
    {
        _tweener.SetState(Vector4ButtonTweener.State.SELECTED);
    }

    void OnDeselect()
    {
        _tweener.SetState(Vector4ButtonTweener.State.NORMAL);
    }
    #endregion

    void LateUpdate()
    {
        if (_tweener.CheckUpdate())
            OnValueUpdate();
    }

    /// <summary>
    /// Lets code outside the event system select or deselect; deselecting always returns to NORMAL,
    /// even with the pointer still over the button.
    /// </summary>
    public void Select(bool value)
    {
        if (value)
            OnSelect();
        else
            OnDeselect();
    }


    #region IPointerEnterHandler
    public void OnPointerEnter(PointerEventData eventData)
    {
        OnPointerEnterEntry();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnPointerExitEntry();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OnPointerDown();
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnSelect();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        OnDeselect();
    }
    #endregion
}
