/*
 * Animates a toggle switch. Toggle tweens the knob between onPos and offPos with a 0.2 second
 * bounce and changes the track and knob colours at once, while ToggleSilent snaps both with no
 * animation. OnEnable snaps to the toggle's current state so the graphic matches it when shown.
 */
using Tweening;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class UI_ToggleSwitchGraphic : MonoBehaviour
{
    [SerializeField] private Toggle toggle;
    [SerializeField] private float2 onPos;
    [SerializeField] private float2 offPos;
    [SerializeField] private Color onColor;
    [SerializeField] private Color offColor;
    [SerializeField] private Color onKnobColor;
    [SerializeField] private Color offKnobColor;
    [SerializeField] private RectTransform switchTransform;
    [SerializeField] private UnityEngine.UI.Image backgroundImage;
    [SerializeField] private UnityEngine.UI.Image knobImage;

    private Tween tweener;
    
    public void OnEnable()
    {
        ToggleSilent(toggle.isOn);
    }

    public void Toggle(bool value)
    {
        if (value)
        {
            // Destroying the running tween first keeps an earlier one from still writing the knob
            // position.
            tweener?.Destroy();
            // The value runs from 1 to 0, and Lerp(onPos, offPos, t) gives onPos at 0, so the knob
            // ends at the on position.
            tweener = Tween.to(1f, 0f, .2f, Tween.EaseType.easeOutBounce, (tween) =>
            {
                switchTransform.anchoredPosition = Vector2.Lerp(onPos, offPos, (float)tween.Value);
            });
            backgroundImage.color = onColor;
            knobImage.color = onKnobColor;
        }
        else
        {
            tweener?.Destroy();
            // Runs from 0 to 1, so the knob ends at offPos.
            tweener = Tween.to(0f, 1f, .2f, Tween.EaseType.easeOutBounce, (tween) =>
            {
                switchTransform.anchoredPosition = Vector2.Lerp(onPos, offPos, (float)tween.Value);
            });
            backgroundImage.color = offColor;
            knobImage.color = offKnobColor;
        }
    }
    
    public void ToggleSilent(bool value)
    {
        if (value)
        {
            switchTransform.anchoredPosition = onPos;
            backgroundImage.color = onColor;
            knobImage.color = onKnobColor;
        }
        else
        {
            switchTransform.anchoredPosition =  offPos;
            backgroundImage.color = offColor;
            knobImage.color = offKnobColor;
        }
    }
}
