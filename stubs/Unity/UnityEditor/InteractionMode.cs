// Stand-in for UnityEditor.InteractionMode (editor API): plain enum.
namespace UnityEditor
{
    public enum InteractionMode
    {
        AutomatedAction,
    }
}
