/*
 * Gives the inherited tweener four colours for the normal, hover, click and selected states. Each
 * value update casts the tweener's current vector to a colour on the target image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_btnColorTween : UI_btnTween
{
    [SerializeField] Image _target;
    [SerializeField] Color _normalColor;
    [SerializeField] Color _hoverColor;
    [SerializeField] Color _clickColor;
    [SerializeField] Color _selectedColor;

    public override void OnSetup()
    {
        _tweener.Setup(_normalColor, _hoverColor, _clickColor, _selectedColor, _curve, duration);
    }

    public override void OnValueUpdate()
    {
        _target.color = (Color)_tweener.CurrentVector;
    }
}
