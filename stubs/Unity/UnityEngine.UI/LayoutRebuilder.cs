// Stand-in for LayoutRebuilder (Unity UI package): rebuilds layouts, plain; nothing is laid out, so a rebuild asked for does nothing.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
