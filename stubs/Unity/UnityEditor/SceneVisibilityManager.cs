// Stand-in for UnityEditor.SceneVisibilityManager (editor API): plain; keeps which scene objects can't be picked in the scene view.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor
{
    public class SceneVisibilityManager
    {
        public static SceneVisibilityManager instance { get; } = new SceneVisibilityManager();

        readonly HashSet<GameObject> m_PickingDisabled = new HashSet<GameObject>();

        /// <summary>includeDescendants makes no difference, as only the object given is kept.</summary>
        public void DisablePicking(GameObject gameObject, bool includeDescendants) => m_PickingDisabled.Add(gameObject);
    }
}
