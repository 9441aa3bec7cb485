// Stand-in for TMP_Text (TextMeshPro package): base of the text components, plain; keeps its text, draws nothing.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [UnityEngine.SerializeField] protected string m_text = "";

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }
    }
}
