/*
 * Animates this element's height on pointer events: toward the hover height on enter (0.05
 * seconds), the normal height on exit (0.25 seconds) and the click height on press (0.1 seconds).
 * Each event destroys the running tween and starts the new one from _currentHeight, so an
 * interrupted move continues from where it stopped. Only the height of sizeDelta changes.
 */
using Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_btnSizeOnHover : UIMonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    [SerializeField] float normalHeight;
    [SerializeField] float hoverHeight;
    [SerializeField] float clickHeight;

    private Tween _transitionTween;
    private float _currentHeight;

    private void Awake()
    {
        // This only sets the tracked start value. The rect is not resized until the first pointer
        // event.
        _currentHeight = normalHeight;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _transitionTween?.Destroy();
        _transitionTween = Tween.to(_currentHeight, hoverHeight, 0.05f, Tween.EaseType.easeOutCubic, tween =>
        {
            _currentHeight = (float)tween.Value;
            SetHeight(_currentHeight);
        });
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _transitionTween?.Destroy();
        _transitionTween = Tween.to(_currentHeight, normalHeight, 0.25f, Tween.EaseType.easeInOutCubic, tween =>
        {
            _currentHeight = (float)tween.Value;
            SetHeight(_currentHeight);
        });
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        _transitionTween?.Destroy();
        _transitionTween = Tween.to(_currentHeight, clickHeight, 0.1f, Tween.EaseType.easeOutCubic, tween =>
        {
            _currentHeight = (float)tween.Value;
            SetHeight(_currentHeight);

        });
    }

    private void SetHeight(float value)
    {
        // Copies sizeDelta and replaces only y, so the width is kept.
        var current = Rect.sizeDelta;
        current.y = value;
        Rect.sizeDelta = current;
    }
}
