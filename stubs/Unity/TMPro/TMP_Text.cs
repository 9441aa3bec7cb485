// Stand-in for TMP_Text (TextMeshPro package): base of the text components, plain; keeps its text and settings, draws nothing. Its preferred and rendered sizes are measured as if each character were half the font size wide and each line 1.2 font sizes high.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [UnityEngine.SerializeField] protected string m_text = "";
        [UnityEngine.SerializeField] protected float m_fontSize = 36f;
        [UnityEngine.SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [UnityEngine.SerializeField] protected bool m_enableAutoSizing;
        [UnityEngine.SerializeField] protected int m_maxVisibleCharacters = 99999;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => m_textAlignment = value;
        }

        public bool enableAutoSizing
        {
            get => m_enableAutoSizing;
            set => m_enableAutoSizing = value;
        }

        public int maxVisibleCharacters
        {
            get => m_maxVisibleCharacters;
            set => m_maxVisibleCharacters = value;
        }

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        /// <summary>When set, the text's rectangle takes its preferred size.</summary>
        public bool autoSizeTextContainer { get; set; }

        public float preferredWidth => Measure(m_text).x;

        public float preferredHeight => Measure(m_text).y;

        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;

        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            if (autoSizeTextContainer && transform is RectTransform rt)
                rt.sizeDelta = Measure(m_text);
        }

        /// <summary>The size of the text as shown: the visible characters only (maxVisibleCharacters), unless ignoreInactive is false.</summary>
        public Vector2 GetRenderedValues(bool ignoreInactive = true)
        {
            string shown = m_text ?? "";
            if (ignoreInactive && shown.Length > m_maxVisibleCharacters)
                shown = shown.Substring(0, m_maxVisibleCharacters);
            return Measure(shown);
        }

        private Vector2 Measure(string s)
        {
            if (string.IsNullOrEmpty(s)) return Vector2.zero;
            string[] lines = s.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Mathf.Max(longest, line.Length);
            return new Vector2(longest * m_fontSize * 0.5f, lines.Length * m_fontSize * 1.2f);
        }
    }
}
