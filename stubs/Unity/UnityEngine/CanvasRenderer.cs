// Stand-in for UnityEngine.CanvasRenderer (engine core, UI): hands UI geometry to the renderer, plain; keeps the vertices and material it was given, draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        Material m_Material;
        Texture m_Texture;

        public void Clear() => m_Vertices.Clear();

        public void SetVertices(List<UIVertex> vertices)
        {
            m_Vertices.Clear();
            m_Vertices.AddRange(vertices);
        }

        public void SetMaterial(Material material, Texture texture)
        {
            m_Material = material;
            m_Texture = texture;
        }
    }
}
