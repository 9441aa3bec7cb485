// Stand-in for UnityEditor.SceneManagement.PrefabStage (editor API): plain, the scene a prefab is edited in.
using UnityEngine.SceneManagement;

namespace UnityEditor.SceneManagement
{
    public class PrefabStage
    {
        public Scene scene { get; set; }
    }
}
