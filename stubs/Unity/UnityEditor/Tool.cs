// Stand-in for UnityEditor.Tool (editor API): plain enum of the scene view's tools.
namespace UnityEditor
{
    public enum Tool
    {
        View = 0,
        Move = 1,
        Rotate = 2,
        Scale = 3,
        Rect = 4,
        Transform = 5,
    }
}
