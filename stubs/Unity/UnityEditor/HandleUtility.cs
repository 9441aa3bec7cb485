// Stand-in for UnityEditor.HandleUtility (editor API): plain; keeps the scene view's default control.
namespace UnityEditor
{
    public sealed class HandleUtility
    {
        internal static int s_DefaultControl;

        public static void AddDefaultControl(int controlId) => s_DefaultControl = controlId;
    }
}
