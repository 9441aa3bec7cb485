// Stand-in for UnityEngine.Rendering.IndexFormat (engine): plain enum; the width of a mesh's indices.
namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1,
    }
}
