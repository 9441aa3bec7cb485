// Stand-in for UnityEditor.PreviewRenderUtility (editor): plain, renders nothing.
namespace UnityEditor
{
    public class PreviewRenderUtility
    {
        public void Cleanup() { }
    }
}
