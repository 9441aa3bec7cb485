// Stand-in for UnityEditor.PreviewRenderUtility (editor): plain, renders nothing; keeps its camera and light.
using UnityEngine;

namespace UnityEditor
{
    public class PreviewRenderUtility
    {
        public Camera camera { get; } = new GameObject("PreviewCamera").AddComponent<Camera>();

        public Light[] lights { get; } = { new GameObject("PreviewLight").AddComponent<Light>() };

        public void BeginPreview(Rect r, GUIStyle previewBackground)
        {
        }

        public void DrawMesh(Mesh mesh, Vector3 pos, Quaternion rot, Material mat, int subMeshIndex)
        {
        }

        /// <summary>
        /// BeginPreview, DrawMesh and Render do nothing, while Unity draws the meshes with the
        /// preview camera.
        /// </summary>
        public void Render(bool allowScriptableRenderPipeline = false, bool updatefov = true)
        {
        }

        public void EndAndDrawPreview(Rect r) => GUIDriver.Show("Preview");

        public void Cleanup() { }
    }
}
