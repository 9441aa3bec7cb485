// Stand-in for UnityEngine.UIElements.IPanel (UIElements): the panel a tree of elements is shown in; an editor window's root element has one.
namespace UnityEngine.UIElements
{
    public interface IPanel
    {
        VisualElement visualTree { get; }
    }
}
