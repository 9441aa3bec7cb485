/*
 * Animates a lid over hidden content. Open(true) shows the content and tweens the lid's left
 * offset from the closed margin to the open margin over 0.25 seconds. Open(false) tweens back over
 * 0.15 seconds with a bounce and hides the content at the end. _currentTransition holds progress
 * from 0 to 1, so a reversal starts from wherever the lid is. Disabling can snap the lid shut.
 */
using Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UI_LockBox : UIMonoBehaviour
{
    [SerializeField] float closedLeftMargin = -4f;
    [SerializeField] float openLeftMargin = -4f;
    [SerializeField] bool closeOnDisable = true;
    [SerializeField] RectTransform lidTransform;
    [SerializeField] GameObject content;
    [SerializeField] Toggle toggle;

    private float _currentTransition;
    private Tween _openTween;

    private void Awake()
    {
        content.SetActive(false);
        var offsetMin = lidTransform.offsetMin;
        offsetMin.x = closedLeftMargin;
        lidTransform.offsetMin = offsetMin;
    }

    public void Open(bool value)
    {
        // The running tween is destroyed so only one tween moves the lid at a time.
        _openTween?.Destroy();

        if (value)
        {
            content.SetActive(true);
            _openTween = Tween.to(_currentTransition, 1f, 0.25f, Tween.EaseType.easeInOutQuad, tween =>
            {
                _currentTransition = (float)tween.Value;
                var offsetMin = lidTransform.offsetMin;
                // For example, with a closed margin of -4, an open margin of 20 and progress 0.5,
                // the offset is 8. Both margins default to -4, which leaves the lid still.
                offsetMin.x = Mathf.Lerp(closedLeftMargin,openLeftMargin,_currentTransition);
                lidTransform.offsetMin = offsetMin;
            });
        }
        else
        {
            _openTween = Tween.to(_currentTransition, 0f, 0.15f, Tween.EaseType.easeOutBounce, tween =>
            {
                _currentTransition = (float)tween.Value;
                var offsetMin = lidTransform.offsetMin;
                offsetMin.x = Mathf.Lerp(closedLeftMargin, openLeftMargin ,_currentTransition);
                lidTransform.offsetMin = offsetMin;
            }, tweet => content.SetActive(false));
        }
    }

    private void OnDisable()
    {
        if (closeOnDisable)
        {
            content.SetActive(false);
            var offsetMin = lidTransform.offsetMin;
            offsetMin.x = closedLeftMargin;
            lidTransform.offsetMin = offsetMin;
            // Unticks the toggle without notify, and progress is reset so the next Open starts
            // from fully closed.
            toggle.SetIsOnWithoutNotify(false);
            _currentTransition = 0;
        }
    }
}
