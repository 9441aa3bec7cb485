/*
 * Gives the inherited tweener four size vectors for the normal, hover, click and selected states.
 * Each value update writes the current vector to the target's sizeDelta.
 */
using UnityEngine;

public class UI_btnRectSizeTween : UI_btnTween
{
    [SerializeField] RectTransform _target;
    [SerializeField] Vector2 _normal;
    [SerializeField] Vector2 _hover;
    [SerializeField] Vector2 _click;
    [SerializeField] Vector2 _selected;

    public override void OnSetup()
    {
        _tweener.Setup(_normal, _hover, _click, _selected, _curve, duration);
    }

    public override void OnValueUpdate()
    {
        _target.sizeDelta = (Vector2)_tweener.CurrentVector;
    }
}
