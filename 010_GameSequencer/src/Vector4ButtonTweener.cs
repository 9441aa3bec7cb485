/*
 * Animates a Vector4 toward the value tied to one of four button states. SetState restarts the
 * tween from the current value. CheckUpdate, called each frame, lerps using the curve sampled at a
 * timer normalised by duration, and reports whether the value changed. Setup must be called first,
 * because CheckUpdate evaluates _curve.
 */
using UnityEngine;

public class Vector4ButtonTweener
{
    public enum State
    {
        NORMAL,
        HOVER,
        DOWN,
        SELECTED,
    }
    
    public Vector4 CurrentVector { get; private set; }
    public State CurrentState { get; private set; }

    private Vector4 _normalValue, _hoverValue, _clickValue, _selectedValue;
    private Vector4 _startVector;
    private float _duration = 0.2f;
    private AnimationCurve _curve;
    private float _timer;

    public void Setup(Vector4 normal, Vector4 hover, Vector4 click, Vector4 selected, AnimationCurve curve, float duration = 0.2f)
    {
        _normalValue = normal;
        _hoverValue = hover;
        _clickValue = click;
        _selectedValue = selected;
        _duration = duration;
        _curve = curve;
    }

    public void SetState(State state)
    {
        if (state != CurrentState)
        {
            CurrentState = state;

            _startVector = CurrentVector;
            _timer = 0.0f;
        }
    }

    public bool CheckUpdate()
    {
        Vector4 endVector = Vector4.zero;
        switch (CurrentState)
        {
            case State.NORMAL:
                endVector = _normalValue;
                break;
            case State.HOVER:
                endVector = _hoverValue;
                break;
            case State.DOWN:
                endVector = _clickValue;
                break;
            case State.SELECTED:
                endVector = _selectedValue;
                break;
        }
        // The timer is clamped to 1 when sampled and advanced afterwards. For example, with a
        // duration of 0.2 at 60 fps it gains about 0.083 per frame, so the end value is reached
        // after about 12 frames.
        Vector4 vec = Vector4.Lerp(_startVector, endVector, _curve.Evaluate(Mathf.Clamp01(_timer)));
        _timer += Time.deltaTime / _duration;

        if (vec != CurrentVector)
        {
            CurrentVector = vec;
            return true;
        }

        return false;
    }
}
