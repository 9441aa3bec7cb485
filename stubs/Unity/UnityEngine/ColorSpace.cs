// Stand-in for UnityEngine.ColorSpace (engine): plain enum.
namespace UnityEngine
{
    public enum ColorSpace
    {
        Gamma = 0,
        Linear = 1,
    }
}
