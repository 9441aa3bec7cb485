// Stand-in for Text (Unity UI package): legacy UI text, plain; keeps its text, draws nothing.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        [SerializeField] protected string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}
