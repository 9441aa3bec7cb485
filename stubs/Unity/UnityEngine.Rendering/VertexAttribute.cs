// Stand-in for UnityEngine.Rendering.VertexAttribute (engine): plain enum; its order is the order attributes lie in within a vertex stream.
namespace UnityEngine.Rendering
{
    public enum VertexAttribute
    {
        Position = 0,
        Normal,
        Tangent,
        Color,
        TexCoord0,
        TexCoord1,
        TexCoord2,
        TexCoord3,
        TexCoord4,
        TexCoord5,
        TexCoord6,
        TexCoord7,
        BlendWeight,
        BlendIndices,
    }
}
