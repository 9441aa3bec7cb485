// Stand-in for UnityEngine.UIVertex (engine core, UI): a vertex of UI geometry, kept as given.
namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;
    }
}
