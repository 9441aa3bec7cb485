// Stand-in for UnityEngine.FocusType (IMGUI): plain enum.
namespace UnityEngine
{
    public enum FocusType
    {
        Keyboard = 1,
        Passive = 2,
    }
}
