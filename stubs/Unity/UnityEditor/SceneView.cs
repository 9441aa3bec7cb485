// Stand-in for UnityEditor.SceneView (editor API): plain; the scene window last used, its camera and the view settings it keeps (none is opened by the stand-in).
using UnityEngine;

namespace UnityEditor
{
    public class SceneView : EditorWindow
    {
        public static SceneView lastActiveSceneView { get; set; }

        public Camera camera { get; set; }

        /// <summary>The open scene views: the last one used, if any.</summary>
        public static System.Collections.ArrayList sceneViews => lastActiveSceneView == null ? new System.Collections.ArrayList() : new System.Collections.ArrayList { lastActiveSceneView };

        public Vector3 pivot { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public float size { get; set; } = 10f;
        public bool drawGizmos { get; set; } = true;
        public bool showGrid { get; set; } = true;
        public bool orthographic { get; set; }
        public bool sceneLighting { get; set; } = true;
        public bool in2DMode { get; set; }
        public SceneViewState sceneViewState { get; set; } = new SceneViewState();

        /// <summary>Which scene effects (fog, skybox, ...) the view shows; one switch for all of them.</summary>
        public class SceneViewState
        {
            public bool allEnabled { get; private set; }

            public void SetAllEnabled(bool value) => allEnabled = value;
        }
    }
}
