// Stand-in for TMP_InputField (TextMeshPro package): a text entry control, plain; keeps its text, content type and focus (ActivateInputField focuses it; turned off, it lets go of it), and calls onValueChanged when the text changes (not from SetTextWithoutNotify) and onEndEdit with the text when a focused field is deactivated (editing ends).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected ContentType m_ContentType;
        [SerializeField] protected bool m_OnFocusSelectAll = true;

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit = new SubmitEvent();

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set => m_ContentType = value;
        }

        public bool onFocusSelectAll
        {
            get => m_OnFocusSelectAll;
            set => m_OnFocusSelectAll = value;
        }

        public bool isFocused { get; private set; }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (m_Text == value) return;
            m_Text = value;
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        public void ActivateInputField()
        {
            isFocused = true;
            Select();
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        void OnDisable() => DeactivateInputField();

        public void MoveTextEnd(bool shift)
        {
        }

        public void ForceLabelUpdate()
        {
        }
    }
}
