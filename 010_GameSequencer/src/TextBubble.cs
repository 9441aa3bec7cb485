/*
 * A pooled speech bubble that places itself near a world target, types out its line, then fades
 * and returns itself to the pool. Setup registers it with TextBubbleManager, positions it above
 * the target's canvas point and starts FadeInBubble, which asks the manager to move it clear of
 * other bubbles. The coroutines only change alpha values; LateUpdate applies them, sizes the
 * bubble to its text, advances the typing index and calls Retire past a length-based limit.
 * _isFadingOut blocks Setup and a second Retire until FadeOutBubble has handed the object back.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextBubble : FactoryItemBehaviour
{
    [SerializeField] private string _dialogLine = "";
    private string _cachedLine = "";
    public Color color;
    public Color textColor;
    private bool _isFadingOut;
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private TextBubbleTail _tail;
    private Transform _target;
    private Vector2 _targetOFfset;
    private float _alphaValue = 0f;
    private float _tailAlphaValue = 0f;
    /// <summary>
    /// Countdown to the next revealed character; it resets to 0.01 s, so at frame times above that
    /// one character appears every second frame.
    /// </summary>
    private float _typeTimer = 0.1f;
    private int _typeIndex = 0;

    private float _randomRange;

    public void Retire()
    {
        if (_isFadingOut) return;

        StartCoroutine(FadeOutBubble());
    }

    private IEnumerator FadeInBubble()
    {
        // After this wait at least one LateUpdate has sized the bubble to its text, so the manager
        // measures the fitted rect.
        yield return new WaitForSeconds(0.01f);

        SingletonBehaviour<TextBubbleManager>.Instance.FindLegalPositionForBubble(this);
        
        // The body gains 5 alpha per second and the tail 2.5, so the body is opaque after about
        // 0.2 s and the loop ends with the tail at about 0.4 s; a fade-out started meanwhile stops
        // it.
        while (_tailAlphaValue < 1)
        {
            _alphaValue = Mathf.Clamp01(_alphaValue + (Time.deltaTime * 5));
            _tailAlphaValue = Mathf.Clamp01(_tailAlphaValue + (Time.deltaTime * 2.5f));

            if (_isFadingOut)
            {
                break;
            }

            yield return null;
        }
    }

    private IEnumerator FadeOutBubble()
    {
        _isFadingOut = true;

        // The tail loses 8 per second against 5 for the body, so it vanishes first; the loop ends
        // when the body reaches 0.
        while (_alphaValue > 0)
        {
            _alphaValue = Mathf.Clamp01(_alphaValue - (Time.deltaTime * 5));
            _tailAlphaValue = Mathf.Clamp01(_tailAlphaValue - (Time.deltaTime * 8));

            yield return null;
        }

        // Clearing the target stops the tail's Update from rebuilding its mesh, and removing the
        // bubble from the manager means later placements no longer avoid it.
        _tail.SetTarget(null);

        SingletonBehaviour<TextBubbleManager>.Instance.RemoveBubbleFromManager(this);
        ReturnToFactory();

        // Reset only after returning to the factory, so the reused bubble accepts Setup again.
        _isFadingOut = false;

        yield return null;
    }

    public void Setup(Transform target, string line, Color textColor, Color bubble)
    {
        if (_isFadingOut) return;
        _typeIndex = 0;
        SingletonBehaviour<TextBubbleManager>.Instance.AddBubbleToManager(this);

        color = bubble;
        this.textColor = textColor;

        _target = target;
        _tail.SetTarget(target);

        _randomRange = Random.Range(-50f, 50f);

        // Projects the target with the main camera, then into the manager canvas's local space;
        // only on success is the bubble moved there, shifted by the random x offset and 120 to 150
        // units up.
        if (_target != null && 
            RectTransformUtility.ScreenPointToLocalPointInRectangle( SingletonBehaviour<TextBubbleManager>.Instance.GetComponent<RectTransform>(), RectTransformUtility.WorldToScreenPoint(Camera.main, _target.position), TextBubbleManager.camera, out Vector2 localPoint))
        {
            _targetOFfset = localPoint;

            transform.localPosition = _targetOFfset + new Vector2(_randomRange, (Random.Range(120f, 150f)));
        }

        _dialogLine = line;
        _text.text = line;

        // Forces a mesh rebuild so preferredWidth and preferredHeight reflect the new line before
        // anything is sized from them.
        _text.ForceMeshUpdate();

        _text.GetComponent<RectTransform>().sizeDelta = new Vector2(_text.preferredWidth, _text.preferredHeight);
        // The tail root moves to a random x within 30% of the text width either side of centre,
        // keeping its y.
        _tail.GetComponent<RectTransform>().localPosition = new Vector2(Random.Range(-_text.preferredWidth * 0.3f, _text.preferredWidth * 0.3f), _tail.GetComponent<RectTransform>().localPosition.y);

        gameObject.SetActive(true);
        transform.SetAsLastSibling();
        StartCoroutine(FadeInBubble());
    }

    protected override void OnHire()
    {
    }

    private void LateUpdate()
    {
        color.a = _alphaValue;
        textColor.a = _alphaValue;
        var tailColor = color;
        tailColor.a = _tailAlphaValue;
        _tail.color = tailColor;
        GetComponent<Image>().color = color;
        _text.color = textColor;

        _text.text = _dialogLine;
        _text.maxVisibleCharacters = _typeIndex;

        _text.GetComponent<RectTransform>().sizeDelta = new Vector2(_text.preferredWidth, _text.preferredHeight);
        
        // The background gets 80 units of horizontal and 60 of vertical padding around the text.
        GetComponent<RectTransform>().sizeDelta = new Vector2(_text.preferredWidth + 80, _text.preferredHeight + 60);

        if (_typeTimer < 0)
        {
            _typeIndex++;
            _typeTimer = 0.01f;
        }
        else
        {
            _typeTimer -= Time.deltaTime;
        }

        // The limit is 4n + 10 steps for an n-character line; steps past n keep the full line on
        // screen. A 20-character line retires after 90 steps.
        if(_typeIndex >= (_dialogLine.Length + (10) + (_dialogLine.Length * 3)))
        {
            Retire();
        }
    }
}
