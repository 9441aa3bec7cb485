// Stand-in for UnityEngine.CubemapFace (engine): plain enum.
namespace UnityEngine
{
    public enum CubemapFace
    {
        Unknown = -1,
        PositiveX,
        NegativeX,
        PositiveY,
        NegativeY,
        PositiveZ,
        NegativeZ,
    }
}
