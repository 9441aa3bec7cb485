// Stand-in for TMP_Style (TextMeshPro package): a named text style, plain; keeps its name and a hash code of the name.
namespace TMPro
{
    public class TMP_Style
    {
        private static TMP_Style k_NormalStyle;

        [UnityEngine.SerializeField] private string m_Name;
        [UnityEngine.SerializeField] private int m_HashCode;

        public static TMP_Style NormalStyle => k_NormalStyle ??= new TMP_Style("Normal");

        public int hashCode => m_HashCode;

        internal TMP_Style(string name)
        {
            m_Name = name;
            int hash = 0;
            foreach (char c in name)
                hash = hash * 31 + c;
            m_HashCode = hash;
        }
    }
}
