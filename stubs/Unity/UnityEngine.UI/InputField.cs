// Stand-in for InputField (Unity UI package): a legacy text entry control, plain; keeps its text and its text component.
using UnityEngine;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [SerializeField] private Text m_TextComponent;
        [SerializeField] protected string m_Text = "";

        public Text textComponent
        {
            get => m_TextComponent;
            set => m_TextComponent = value;
        }

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}
