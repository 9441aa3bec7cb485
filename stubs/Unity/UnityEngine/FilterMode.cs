// Stand-in for UnityEngine.FilterMode (engine): plain enum.
namespace UnityEngine
{
    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear,
    }
}
