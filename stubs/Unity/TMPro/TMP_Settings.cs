// Stand-in for TMP_Settings (TextMeshPro package): the project-wide text settings, loaded from Resources as the package does, plain; a blank settings asset names no default style sheet.
using UnityEngine;

namespace TMPro
{
    public class TMP_Settings : ScriptableObject
    {
        [SerializeField] private TMP_StyleSheet m_defaultStyleSheet;

        private static TMP_Settings s_Instance;

        private static TMP_Settings instance => s_Instance ??= Resources.Load<TMP_Settings>("TMP Settings");

        public static TMP_StyleSheet defaultStyleSheet => instance.m_defaultStyleSheet;
    }
}
