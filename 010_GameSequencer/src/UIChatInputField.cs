/*
 * Chat text entry panel that starts hidden: Awake deactivates the object, Open shows it and gives
 * the input field keyboard focus, and Close drops focus and hides it again. Submitting passes the
 * typed text to OnTextSubmit subscribers and then empties the field.
 */
using System;
using UnityEngine;
using TMPro;
using Tweening;
using UnityEngine.UI;

public class UIChatInputField : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private TMP_InputField input;
    [SerializeField] private TextMeshProUGUI speakerText;

    [Header("Movement")]
    [SerializeField] private AnimationCurve revealCurve;
    [SerializeField] private AnimationCurve opacityCurve;

    private Tween _revealTween;
    private float _currentOpacity;
    private float _positionOpacityOffset;
    
    public event Action<string> OnTextSubmit;

    public TMP_InputField Input => input;

    public void Awake()
    {
        gameObject.SetActive(false);
        IsOpen = false;
    }

    public bool IsOpen { get; private set; }

    public void Open()
    {
        IsOpen = true;
        _revealTween?.Destroy();
        gameObject.SetActive(true);
        input.ActivateInputField();
        input.Select();
    }

    public void Close()
    {
        IsOpen = false;
        input.DeactivateInputField(true);
        gameObject.SetActive(false);
    }

    public void OnSubmitButton()
    {
        Submit();
    }
    
    private void Submit()
    {
        // Subscribers are invoked before the field is cleared, so they receive the typed text.
        // With no subscriber the text is still cleared.
        OnTextSubmit?.Invoke(input.text);

        input.SetTextWithoutNotify("");
        input.ForceLabelUpdate();
    }

    public void UpdateSpeaker(string speaker)
    {
        speakerText.SetText($"<color=grey>Speak as</color> {speaker}");
    }

    public void CancelText()
    {
        input.SetTextWithoutNotify("");
        input.ForceLabelUpdate();
    }
}
