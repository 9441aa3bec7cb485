// Stand-in for TMP_StyleSheet (TextMeshPro package): a list of text styles looked up by hash code, plain.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TMP_StyleSheet : ScriptableObject
    {
        [SerializeField] private List<TMP_Style> m_StyleList = new List<TMP_Style>();

        public TMP_Style GetStyle(int hashCode)
        {
            foreach (var style in m_StyleList)
            {
                if (style.hashCode == hashCode)
                    return style;
            }

            return null;
        }
    }
}
