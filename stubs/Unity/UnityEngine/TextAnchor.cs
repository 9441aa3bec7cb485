// Stand-in for UnityEngine.TextAnchor (IMGUI): plain enum.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
    }
}
