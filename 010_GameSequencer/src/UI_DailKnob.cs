/*
 * Dial control that turns the pointer position into a normalized value within an arc of
 * _effectAmount degrees, centred on the knob's up direction. Pointer down and drag update the
 * value and raise the change event. Click and drag end also raise the completion event.
 * SetValueWithoutNotify positions the rotator from a value without raising events. The filler
 * image is sized and rotated to match the arc.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Input = UnityEngine.Input;

public class UI_DailKnob : UIEventTriggersBase
{
    [SerializeField] private RectTransform _gizmo;
    [SerializeField] private RectTransform _rotator;
    [SerializeField] private Image _filler;
    [SerializeField] private float _value;
    [SerializeField] private float _effectAmount = 360;
    [SerializeField] private float offsetAngle;

    [SerializeField] private ValueEvent OnValueChanged;
    [SerializeField] private ValueEvent OnValueCompleted;

    [Serializable]
    public class ValueEvent : UnityEvent<float>
    {
    }

    protected override void OnHoverStart()
    {
        base.OnHoverStart();
        _gizmo.localScale = Vector3.one * 1.2f;
    }

    private void OnEnable()
    {
        ApplyFillAmount();
    }

    protected override void OnHoverEnd()
    {
        base.OnHoverEnd();
        _gizmo.localScale = Vector3.one * 1f;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        SetAngle(eventData.position);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        SetAngle(eventData.position);
        OnValueCompleted?.Invoke(_value);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        SetAngle(eventData.position);
        OnValueCompleted?.Invoke(_value);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        SetAngle(eventData.position);
    }

    private void SetAngle(Vector2 pos)
    {
        var halfEffectAmount = _effectAmount / 2;
        // Direction from the knob to the pointer, converted into local space so that a rotated
        // knob measures from its own up direction.
        var v2 = (pos - new Vector2(transform.position.x, transform.position.y)).normalized;
        v2 = transform.InverseTransformDirection(v2);
        var up = Vector2.up;
        var right = Vector2.right;
        var angle = Vector2.Angle(up, v2);
        // The angle from up is unsigned (0..180) and is clamped to half the arc. It is then signed
        // by side: left of up stays positive and right becomes negative.
        angle = Mathf.Clamp(angle, 0, halfEffectAmount);
        angle = Vector2.Dot(v2, right) < 0 ? angle : -angle;

        _rotator.localEulerAngles = new Vector3(0, 0, angle);
        // Negating maps the left side to low values. With a 360 arc, a pointer straight to the
        // left gives angle 90 and value InverseLerp(-180, 180, -90) = 0.25.
        _value = Mathf.InverseLerp(-halfEffectAmount, halfEffectAmount, -angle);
        OnValueChanged?.Invoke(_value);
    }

    private void SetAngle(float normalizeValue)
    {
        var halfEffectAmount = _effectAmount / 2;
        // Reverses the pointer mapping. With a 360 arc, a value of 0.25 lerps to -90, which is
        // negated to 90, the same rotation a drag to that value sets.
        var angle = Mathf.Lerp(-halfEffectAmount, halfEffectAmount, normalizeValue);
        _rotator.localEulerAngles = new Vector3(0, 0, -angle);
    }

    private void ApplyFillAmount()
    {
        // Fill is the arc's share of a full turn, so 270 degrees gives 0.75. The image's world
        // rotation is set to half the arc, 135 in that case.
        _filler.fillAmount = Mathf.InverseLerp(0, 360, _effectAmount);
        _filler.transform.eulerAngles = new Vector3(0, 0, _effectAmount * 0.5f);
    }

    public void SetValueWithoutNotify(float normalizedValue)
    {
        _value = normalizedValue;
        SetAngle(normalizedValue);
        ApplyFillAmount();
    }
}
