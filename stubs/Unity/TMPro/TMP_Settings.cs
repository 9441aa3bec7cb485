// Stand-in for TMP_Settings (TextMeshPro package): the project-wide text settings, plain; no default style sheet is set.
using UnityEngine;

namespace TMPro
{
    public class TMP_Settings : ScriptableObject
    {
        [SerializeField] private TMP_StyleSheet m_defaultStyleSheet;

        private static TMP_Settings s_Instance;

        public static TMP_StyleSheet defaultStyleSheet => s_Instance != null ? s_Instance.m_defaultStyleSheet : null;
    }
}
