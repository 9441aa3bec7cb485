/*
 * Input field that evaluates typed text as an arithmetic expression with NCalc and reports the
 * parsed float. Text that starts with an operator is appended to the previous value, so "+5" after
 * "10" gives 15. A failed evaluation restores the previous value. PreviousValue also serves as the
 * preview text, and Update shows that preview only while the field differs from it. A changed
 * result restarts a curve-driven scale animation in Update.
 */
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

public class UINumberInput : MonoBehaviour
{
    [SerializeField] private TMP_InputField input;
    [SerializeField] private bool _useInts = true;
    [SerializeField] private bool _usePreviewText = true;
    [SerializeField] private TextMeshProUGUI _previewText;
    [SerializeField] private RectTransform _effectTransform;
    [SerializeField] private AnimationCurve _applyValueAnim;
    private string _previousValue = "";
    /// <summary>
    /// Starts at 4, the point where Update stops animating. Setting it to 0 replays the curve for
    /// four seconds of frame time.
    /// </summary>
    private float _animTime = 4f;

    private string PreviousValue
    {
        get => _previousValue;
        set
        {
            // Every write also updates the preview text, so the preview shows the last committed
            // value.
            _previewText.text = value;
            _previousValue = value;
        }
    }

    public float Value { get; private set; }
    [SerializeField] public FloatEvent OnSetFinalValue;

    [Serializable]
    public class FloatEvent : UnityEvent<float>
    {
    }

    public void OnEndEdit(string s)
    {
        // Text containing none of these characters (digits, listed operators, space, brackets,
        // dot, comma) is rejected and the field reverts. A single matching character is enough to
        // pass.
        if (!Regex.Match(s, @"[0-9*+ ().,-]").Success)
        {
            input.text = PreviousValue;
            return;
        }

        if (s.Length > 0)
        {
            if (s[0] == '+' || s[0] == '-' || s[0] == '*' || s[0] == '/')
            {
                // Operator-led input continues the previous value. For example, PreviousValue "10"
                // with s "*3" evaluates "10*3" to 30.
                var expression = new NCalc.Expression(PreviousValue + s);
                try
                {
                    input.text = expression.Evaluate().ToString();
                }
                catch
                {
                    input.text = PreviousValue;
                }
            }
            else
            {
                var expression = new NCalc.Expression(s);

                // A parse error logs a warning and returns without reverting the text or raising
                // the event.
                if (expression.Error != null)
                {
                    Debug.LogWarning(expression.Error);
                    return;
                }

                try
                {
                    input.text = expression.Evaluate().ToString();
                }
                catch
                {
                    input.text = PreviousValue;
                }
            }

            // Only a changed result restarts the animation and becomes the new previous value.
            if (input.text != PreviousValue)
            {
                _animTime = 0;
                PreviousValue = input.text;
            }
        }

        // The event fires for any parsable text, including text restored after a failed
        // evaluation.
        if (float.TryParse(input.text, out var result))
        {
            Value = result;
            OnSetFinalValue?.Invoke(result);
        }
    }

    public void OnSelect(string s)
    {
        PreviousValue = input.text;
    }

    public void Awake()
    {
        if (!_usePreviewText) _previewText.gameObject.SetActive(false);
    }

    public void SetAddedTempValue(float value)
    {
        // Truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
        if (_useInts) value = (int) value;

        // The current text is saved as the base only if it is not already a signed delta. Repeated
        // temporary deltas therefore stay relative to the same number.
        if (input.text.Length > 0 && input.text[0] != '+' && input.text[0] != '-')
            PreviousValue = input.text;

        if (value < 0)
            input.text = value.ToString();
        else
            input.text = "+" + value;
        // Maps a delta of -10..10 to a scale of 0.9..1.1. For example, +5 gives 0.75 and a scale
        // of 1.05; values outside the range clamp.
        var normalized = Mathf.InverseLerp(-10, 10, value);
        _effectTransform.localScale = Vector3.one * Mathf.Lerp(.9f, 1.1f, normalized);
    }

    public void SetAddedValue(float value)
    {
        if (_useInts) value = (int) value;

        // Sending a signed string through OnEndEdit applies the delta to the previous value: -3
        // becomes "-3" and 3 becomes "+3".
        if (value < 0)
            OnEndEdit(value.ToString());
        else
            OnEndEdit("+" + value);
    }

    public void SetValue(float value)
    {
        // The brackets keep a negative value from being read as a leading operator, so the value
        // replaces the previous one instead of being added to it.
        OnEndEdit("(" + value.ToString() + ")");
    }

    public void SetValueSilentNoEval(float value)
    {
        // Sets the text and value directly, with no evaluation, animation or event.
        PreviousValue = value.ToString();
        Value = value;
        input.text = PreviousValue;
    }

    public void Update()
    {
        if (_animTime < 4)
        {
            _effectTransform.localScale = Vector3.one * Mathf.Lerp(.9f, 1.1f, _applyValueAnim.Evaluate(_animTime));
            _animTime += Time.deltaTime;
        }

        if (_usePreviewText)
        {
            if (input.text != _previewText.text)
            {
                _previewText.gameObject.SetActive(true);
            }
            else
            {
                _previewText.gameObject.SetActive(false);
            }
        }
    }
}
