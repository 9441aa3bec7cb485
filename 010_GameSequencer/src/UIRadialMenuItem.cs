/*
 * Eases an item's uniform scale toward 1.2 when it is selected and back to 1.0 when it is
 * deselected. Select and Deselect act only on a change of state and restart the lerp, and Update
 * advances it by elapsed seconds through the matching curve.
 */
using UnityEngine;
using Unity.Mathematics;

public class UIRadialMenuItem : MonoBehaviour
{
    [SerializeField] private AnimationCurve _selectCurve;
    [SerializeField] private AnimationCurve _deselectCurve;

    private float _startScale = 1f;
    private float _lerpAmount = 1f;
    private bool _isSelected = false;

    public void Select()
    {
        if (_isSelected) return;
        _isSelected = true;
        _lerpAmount = 0;
        // Because it starts from the current scale, a reversal in the middle of the animation
        // continues from wherever the item is.
        _startScale = transform.localScale.x;
    }

    public void Deselect()
    {
        if (!_isSelected) return;
        _isSelected = false;
        _lerpAmount = 0;
        _startScale = transform.localScale.x;
    }

    private void Update()
    {
        float targetScale = Mathf.Lerp(_startScale, _isSelected ? 1.2f : 1.0f, _isSelected ? _selectCurve.Evaluate(_lerpAmount) :
            _deselectCurve.Evaluate(_lerpAmount));
        transform.localScale = new Vector3(targetScale, targetScale, targetScale);
        if (_lerpAmount < 1) _lerpAmount += Time.deltaTime;
    }
}
