/*
 * Animates a RectTransform between serialized start and end states, all driven by one timer.
 * LateUpdate raises the timer while playing forward and lowers it while playing backward. Each
 * part reads the clamped timer through its curve: anchored position, size delta, canvas opacity,
 * and an extra 0–1 value sent to an event. TweenForward, TweenBackwards and SetTimer steer the
 * timer, and _forceSet guarantees one application even when the timer is far outside 0–1.
 */
using System;
using Bounce.Unmanaged;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
#nullable disable
public class RectTransformTweener : MonoBehaviour
{
    [HeaderAttribute("Tween Animation")]
    [SerializeField]
    private AnimationCurve _animationCurve = new AnimationCurve();
    [SerializeField]
    private float _duration = 0.4f;
    [SerializeField]
    private AnimationCurve _opacityCurve = new AnimationCurve();
    [SerializeField]
    private bool _loadAtEndOfTween = true;
    private bool _tweenForward = true;
    private bool _forceSet = true;
    [SerializeField]
    private RectTransformTweener.TweenUpdate OnTweenPositionUpdate;
    [SerializeField]
    private RectTransformTweener.TweenUpdate OnTweenAdditionalValue;
    [SerializeField]
    private RectTransformTweener.TweenBool OnCanvasVisibiltyChange;
    [HeaderAttribute("Tween Position")]
    [SerializeField]
    private bool _tweenPositionX;
    [SerializeField]
    private bool _tweenPositionY;
    [SerializeField]
    private Vector2 _position_Start;
    [SerializeField]
    private Vector2 _position_End;
    [TooltipAttribute("This will add the screen height to the calculation. use +1 or -1")]
    [SerializeField]
    private float _addScreenHeight;
    [TooltipAttribute("This will add the screen width to the calculation. -1 will push it left, +1 will push it right")]
    [SerializeField]
    private float _addScreenWidth;
    [SerializeField]
    private Vector2 _posOffset;
    [HeaderAttribute("Tween Size")]
    [SerializeField]
    private bool _tweenSizeDeltaX;
    [SerializeField]
    private bool _tweenSizeDeltaY;
    [SerializeField]
    private Vector2 SizeDelta_Start;
    [SerializeField]
    private Vector2 SizeDelta_End;
    [HeaderAttribute("Tween Offset MIN")]
    [SerializeField]
    private bool _tweenOffsetMinX;
    [SerializeField]
    private bool _tweenOffsetMinY;
    [SerializeField]
    private Vector2 _offsetMin_Start;
    [SerializeField]
    private Vector2 _offsetMin_End;
    [HeaderAttribute("Tween Offset MAX")]
    [SerializeField]
    private bool _tweenOffsetMaxX;
    [SerializeField]
    private bool _tweenOffsetMaxY;
    [SerializeField]
    private Vector2 _offsetMax_Start;
    [SerializeField]
    private Vector2 _offsetMax_End;
    [HeaderAttribute("Tween Opacity (Requires Canvas Group + Canvas)")]
    [SerializeField]
    private CanvasGroup _canvasGroup;
    [SerializeField]
    private Canvas _canvas;
    [SerializeField]
    private bool _tweenOpacity;
    [SerializeField]
    private float _opacityStart;
    [SerializeField]
    private float _opacityEnd;
    private RectTransform _rect;
    private float _timer;
    private float _additionalTweenValue;

    public bool IsTweeningForward => this._tweenForward;

    /// <summary>
    /// With _loadAtEndOfTween set, the timer is forced to 1 and LateUpdate runs once right away, so
    /// the rect starts in its end state. That call adds one frame's step and pushes the timer
    /// slightly past 1, which the Clamp01 in each tween absorbs.
    /// </summary>
    private void Awake()
    {
        this._rect = ( ( Component )( object )this ).GetComponent<RectTransform>();
        if ( !this._loadAtEndOfTween )
            return;
        this.TweenForward();
        this._timer = 1f;
        this.LateUpdate();
    }

    /// <summary>
    /// A timer inside 0–1 is kept, so a reversed tween resumes from where it is. A finished forward
    /// tween has run past 1, so calling this again restarts it from 0.
    /// </summary>
    public void TweenForward()
    {
        if ( this._timer < 0.0 || this._timer > 1.0 )
            this._timer = 0.0f;
        this._tweenForward = true;
        this._forceSet = true;
    }

    /// <summary>
    /// Mirrors TweenForward: an out-of-range timer restarts from 1, for example one left at -3
    /// after a finished backward run.
    /// </summary>
    public void TweenBackwards()
    {
        if ( this._timer < 0.0 || this._timer > 1.0 )
            this._timer = 1f;
        this._tweenForward = false;
        this._forceSet = true;
    }

    /// <summary>
    /// _forceSet makes LateUpdate apply this timer at least once, even when it lies outside the -10
    /// to 10 band.
    /// </summary>
    public void SetTimer( float t )
    {
        this._timer = t;
        this._forceSet = true;
    }

    /// <summary>
    /// Applies the offset at once instead of waiting for LateUpdate. The offset is added only on
    /// the axes that are tweened.
    /// </summary>
    public void SetPositionOffset( Vector2 offset )
    {
        this._posOffset = offset;
        this.TweenPosition();
    }

    public void Reset()
    {
    }

    private void TweenPosition()
    {
        // The end point is shifted by whole screens: with _addScreenWidth at -1 on a 1920-wide
        // screen, it ends 1920 units further left. LerpUnclamped lets a curve that leaves 0–1
        // overshoot the endpoints.
        Vector2 position = Vector2.LerpUnclamped( this._position_Start, this._position_End + new Vector2( Screen.width * this._addScreenWidth, Screen.height * this._addScreenHeight ), this._animationCurve.Evaluate( Mathf.Clamp01( this._timer ) ) );
        Vector2 anchoredPosition = this._rect.anchoredPosition;
        position.x = this._tweenPositionX ? position.x + this._posOffset.x : anchoredPosition.x;
        position.y = this._tweenPositionY ? position.y + this._posOffset.y : anchoredPosition.y;
        // Returning when nothing moved keeps the update event from firing every frame once the
        // rect is at rest.
        if ( anchoredPosition == position )
            return;
        this._rect.anchoredPosition = position;
        RectTransformTweener.TweenUpdate positionUpdate = this.OnTweenPositionUpdate;
        if ( positionUpdate == null )
            return;
        // The event receives the curve evaluated at 1 - timer, the reverse of the progress used
        // for the position.
        positionUpdate.Invoke( this._animationCurve.Evaluate( 1f - this._timer ) );
    }

    private void TweenSize()
    {
        Vector2 size = Vector2.LerpUnclamped( this.SizeDelta_Start, this.SizeDelta_End, this._animationCurve.Evaluate( Mathf.Clamp01( this._timer ) ) );
        Vector2 sizeDelta = this._rect.sizeDelta;
        size.x = this._tweenSizeDeltaX ? size.x : sizeDelta.x;
        size.y = this._tweenSizeDeltaY ? size.y : sizeDelta.y;
        if ( sizeDelta == size )
            return;
        this._rect.sizeDelta = size;
    }

    private void TweenAdditional()
    {
        float easedProgress = Mathf.LerpUnclamped( 0.0f, 1f, this._animationCurve.Evaluate( Mathf.Clamp01( this._timer ) ) );
        // The event fires only when the eased value changes.
        if ( ( double )easedProgress == this._additionalTweenValue )
            return;
        this._additionalTweenValue = easedProgress;
        RectTransformTweener.TweenUpdate additionalValue = this.OnTweenAdditionalValue;
        if ( additionalValue == null )
            return;
        additionalValue.Invoke( this._additionalTweenValue );
    }

    private void TweenOpacity()
    {
        if ( this._canvas != null && this._canvasGroup != null )
        {
            // Mathf.Lerp clamps, so alpha stays between the start and end opacity even when the
            // opacity curve leaves 0–1.
            float alpha = Mathf.Lerp( this._opacityStart, this._opacityEnd, this._opacityCurve.Evaluate( Mathf.Clamp01( this._timer ) ) );
            this._canvasGroup.alpha = alpha;
            if ( ( double )alpha <= 0.0 )
            {
                // A fully transparent canvas is disabled as well. The visibility event is raised
                // on every call, not only on a change.
                this._canvas.enabled = false;
                RectTransformTweener.TweenBool canvasVisibiltyChange = this.OnCanvasVisibiltyChange;
                if ( canvasVisibiltyChange == null )
                    return;
                canvasVisibiltyChange.Invoke( false );
            }
            else
            {
                this._canvas.enabled = true;
                RectTransformTweener.TweenBool canvasVisibiltyChange = this.OnCanvasVisibiltyChange;
                if ( canvasVisibiltyChange == null )
                    return;
                canvasVisibiltyChange.Invoke( true );
            }
        }
        else
            Debug.Log( "Missing Canvas or Canvas Group" );
    }

    private void LateUpdate()
    {
        // The timer moves one unit per _duration seconds of unscaled time, so setting timeScale to
        // zero does not stop it.
        this._timer += this._tweenForward ? Time.unscaledDeltaTime / this._duration : (float)-((double)Time.unscaledDeltaTime / this._duration);
        // Tweens keep being applied until the timer is 10 units past either end, for example 3.6 s
        // after finishing with a 0.4 s duration. Beyond that they run once per _forceSet and then
        // stay idle.
        if ( this._timer >= -10.0 && this._timer <= 10.0 )
        {
            if ( this._tweenPositionX || this._tweenPositionY )
                this.TweenPosition();
            if ( this._tweenOpacity )
                this.TweenOpacity();
            if ( this._tweenSizeDeltaX || this._tweenSizeDeltaY )
                this.TweenSize();
            this.TweenAdditional();
        }
        else
        {
            if ( !this._forceSet )
                return;
            this._forceSet = false;
            if ( this._tweenPositionX || this._tweenPositionY )
                this.TweenPosition();
            if ( this._tweenOpacity )
                this.TweenOpacity();
            if ( this._tweenSizeDeltaX || this._tweenSizeDeltaY )
                this.TweenSize();
            this.TweenAdditional();
        }
    }

    [Serializable]
    public class TweenUpdate : UnityEvent<float>
    {
    }

    [Serializable]
    public class TweenBool : UnityEvent<bool>
    {
    }
}
