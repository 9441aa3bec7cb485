/*
 * Gives the inherited tweener four scale vectors for the normal, hover, click and selected states.
 * Each value update writes the current vector to the target's local scale.
 */
using UnityEngine;

public class UI_btnRectScaleTween : UI_btnTween
{
    [SerializeField] RectTransform _target;
    [SerializeField] Vector3 _normal;
    [SerializeField] Vector3 _hover;
    [SerializeField] Vector3 _click;
    [SerializeField] Vector3 _selected;

    public override void OnSetup()
    {
        _tweener.Setup(_normal, _hover, _click, _selected, _curve, duration);
    }

    public override void OnValueUpdate()
    {
        _target.localScale = (Vector3)_tweener.CurrentVector;
    }
}
