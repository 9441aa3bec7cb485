/*
 * Shows a single pooled on-screen message. Setup fills in the text, plays its tween backwards over
 * one second and restarts the timer. Update returns the item to the factory once the timer passes
 * the time on screen, then asks the parent to rearrange the remaining messages.
 */
using UnityEngine;

public class GUIOnScreenMessageItem : FactoryItemBehaviour
{
    [SerializeField] private TMPro.TextMeshProUGUI _TXT;

    RectTransformTweener _tweener;
    OnScreenMessage _parent;

    float _timeOnScreen;
    float _timer;

    private void Awake()
    {
        _tweener = GetComponent<RectTransformTweener>();
    }

    public void Setup(string text, float timeOnScreen, OnScreenMessage parent)
    {
        _parent = parent;
        _TXT.text = text;
        _tweener.SetTimer(1f);
        _tweener.TweenBackwards();

        _timer = 0f;
        _timeOnScreen = timeOnScreen;
    }

    void Update()
    {
        _timer += Time.deltaTime;

        if (_timer > _timeOnScreen)
        {
            ReturnToFactory();
            _timer = 0f;
            _parent.Arrange();
        }
    }


}
