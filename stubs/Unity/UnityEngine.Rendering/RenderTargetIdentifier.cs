// Stand-in for UnityEngine.Rendering.RenderTargetIdentifier (engine rendering): plain; keeps which target it names (a built-in one, a property id or a texture).
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unlike Unity, this stub defines no == operator and keeps no mip level, cube face or depth
    /// slice.
    /// </summary>
    public struct RenderTargetIdentifier
    {
        readonly BuiltinRenderTextureType m_Type;
        readonly int m_NameID;
        readonly Texture m_Texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            m_Type = type;
            m_NameID = -1;
            m_Texture = null;
        }

        public RenderTargetIdentifier(int nameID)
        {
            m_Type = BuiltinRenderTextureType.CurrentActive;
            m_NameID = nameID;
            m_Texture = null;
        }

        public RenderTargetIdentifier(Texture tex)
        {
            m_Type = BuiltinRenderTextureType.CurrentActive;
            m_NameID = -1;
            m_Texture = tex;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
    }
}
