/*
 * Holds a font, a style sheet and a text style, with setters that raise a changed flag. The style
 * is stored by hash code and resolved on every read, first against this style sheet, then against
 * the TextMeshPro default style sheet, and finally falling back to the normal style.
 */
using System;
using TMPro;
using UnityEngine;

namespace JalreLor
{
    [Serializable]
    public class TextScriptParameters
    {
        protected bool m_havePropertiesChanged = false;

        [SerializeField]
        protected TMP_FontAsset m_fontAsset;
        [SerializeField]
        protected TMP_StyleSheet m_StyleSheet;

        /// <summary>
        /// Cache of the last resolved style; it is not serialized, so only the hash code persists.
        /// </summary>
        internal TMP_Style m_TextStyle;
        [SerializeField]
        protected int m_TextStyleHashCode;
        
        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set
            {
                // Assigning the same font again leaves the changed flag alone, whereas the style
                // sheet and style setters raise it on every assignment.
                if (m_fontAsset == value)
                    return;

                m_fontAsset = value;
                m_havePropertiesChanged = true;
            }
        }

        public TMP_StyleSheet styleSheet
        {
            get => m_StyleSheet;
            set
            {
                m_StyleSheet = value;
                m_havePropertiesChanged = true;
            }
        }
        
        public TMP_Style textStyle
        {
            get
            {
                // Resolved on each read so a swapped style sheet takes effect; an unknown hash
                // resets both the cached style and the stored hash to the normal style, so reading
                // can alter serialized state.
                m_TextStyle = GetStyle(m_TextStyleHashCode);

                if (m_TextStyle == null)
                {
                    m_TextStyle = TMP_Style.NormalStyle;
                    m_TextStyleHashCode = m_TextStyle.hashCode;
                }

                return m_TextStyle;
            }
            set
            {
                m_TextStyle = value;
                m_TextStyleHashCode = m_TextStyle.hashCode;
                m_havePropertiesChanged = true;
            }
        }

        private TMP_Style GetStyle(int hashCode)
        {
            TMP_Style style = null;
            // A style found in this style sheet takes priority; the default style sheet is
            // consulted only when it is absent or has no match.
            if (m_StyleSheet != null)
            {
                style = m_StyleSheet.GetStyle(hashCode);
                if (style != null)
                    return style;
            }

            if (TMP_Settings.defaultStyleSheet != null)
                style = TMP_Settings.defaultStyleSheet.GetStyle(hashCode);

            return style;
        }
    }
}
