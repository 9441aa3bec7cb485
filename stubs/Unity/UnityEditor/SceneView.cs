// Stand-in for UnityEditor.SceneView (editor API): plain; the scene window last used and its camera (none is opened by the stand-in).
using UnityEngine;

namespace UnityEditor
{
    public class SceneView : EditorWindow
    {
        public static SceneView lastActiveSceneView { get; set; }

        public Camera camera { get; set; }
    }
}
