// Stand-in for UnityEditor.PlayModeStateChange (editor API): plain enum of the editor's play mode changes.
namespace UnityEditor
{
    public enum PlayModeStateChange
    {
        EnteredEditMode,
        ExitingEditMode,
        EnteredPlayMode,
        ExitingPlayMode,
    }
}
