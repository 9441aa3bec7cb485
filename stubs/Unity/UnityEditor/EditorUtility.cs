// Stand-in for UnityEditor.EditorUtility (editor API): plain; nothing is saved, so marking an object dirty does nothing.
namespace UnityEditor
{
    public static class EditorUtility
    {
        public static void SetDirty(UnityEngine.Object target)
        {
        }
    }
}
