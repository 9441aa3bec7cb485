// Stand-in only: the panel an editor window's root element is shown in.
using UnityEngine.UIElements;

namespace UnityEditor
{
    internal sealed class EditorPanel : IPanel
    {
        public VisualElement visualTree { get; }

        public EditorPanel(VisualElement root)
        {
            visualTree = root;
            root.m_Panel = this;
        }
    }
}
