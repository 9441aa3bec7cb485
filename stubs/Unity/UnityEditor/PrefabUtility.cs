// Stand-in for PrefabUtility (editor API): prefab contents come from the stand-in asset database; a prefab asset is loaded as an editable copy, as the editor does.
using UnityEngine;

namespace UnityEditor
{
    public static class PrefabUtility
    {
        public static GameObject LoadPrefabContents(string assetPath)
        {
            var prefab = AssetDatabase.LoadAssetAtPath<GameObject>(assetPath);
            if (prefab == null)
                throw new System.ArgumentException("Path: " + assetPath + ", does not contain a prefab");
            return Object.Instantiate(prefab);
        }

        /// <summary>
        /// Objects are never prefab instances here, so there is no instance root.
        /// </summary>
        public static GameObject GetNearestPrefabInstanceRoot(Object componentOrGameObject) => null;

        /// <summary>
        /// Plain: there are no prefab instances whose overrides could be recorded.
        /// </summary>
        public static void RecordPrefabInstancePropertyModifications(Object targetObject)
        {
        }

        public static void UnloadPrefabContents(GameObject contentsRoot)
        {
            Object.DestroyImmediate(contentsRoot);
        }
    }
}
