// Stand-in for PrefabUtility (editor API): prefab contents come from the stand-in asset database; a prefab asset is loaded as an editable copy, as the editor does; an object saved as a prefab stays connected to it, and its serialized values that differ from the prefab's are its modifications.
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityEditor
{
    public static class PrefabUtility
    {
        static readonly ConditionalWeakTable<GameObject, GameObject> s_PrefabOfInstance = new ConditionalWeakTable<GameObject, GameObject>();

        public static GameObject LoadPrefabContents(string assetPath)
        {
            var prefab = AssetDatabase.LoadAssetAtPath<GameObject>(assetPath);
            if (prefab == null)
                throw new System.ArgumentException("Path: " + assetPath + ", does not contain a prefab");
            return Object.Instantiate(prefab);
        }

        /// <summary>
        /// The nearest object (the object itself or a parent) that was saved as a prefab and stays connected
        /// to it; null when there is none.
        /// </summary>
        public static GameObject GetNearestPrefabInstanceRoot(Object componentOrGameObject)
        {
            GameObject go = componentOrGameObject as GameObject ?? (componentOrGameObject as Component)?.gameObject;
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                if (s_PrefabOfInstance.TryGetValue(t.gameObject, out _))
                    return t.gameObject;
            return null;
        }

        /// <summary>
        /// Plain: an instance's overrides are found by comparing it with its prefab when asked for, so there
        /// is nothing to record.
        /// </summary>
        public static void RecordPrefabInstancePropertyModifications(Object targetObject)
        {
        }

        public static void UnloadPrefabContents(GameObject contentsRoot)
        {
            Object.DestroyImmediate(contentsRoot);
        }

        /// <summary>Saves a copy of the object as the prefab asset at the path; the object becomes an instance of it.</summary>
        public static GameObject SaveAsPrefabAssetAndConnect(GameObject instanceRoot, string assetPath, InteractionMode action)
        {
            GameObject prefab = Object.Instantiate(instanceRoot);
            AssetDatabase.CreateAsset(prefab, assetPath);
            s_PrefabOfInstance.AddOrUpdate(instanceRoot, prefab);
            return prefab;
        }

        /// <summary>
        /// For an object of a prefab instance (the root or one of its components): its serialized values that differ
        /// from the same object in the prefab; null when the object belongs to no prefab instance.
        /// </summary>
        public static PropertyModification[] GetPropertyModifications(Object targetPrefab)
        {
            GameObject go = targetPrefab as GameObject ?? (targetPrefab as Component)?.gameObject;
            if (go == null || !s_PrefabOfInstance.TryGetValue(go, out GameObject prefab))
                return null;
            Object source = prefab;
            if (targetPrefab is Component component)
            {
                int index = System.Array.IndexOf(go.GetComponents<Component>(), component);
                Component[] prefabComponents = prefab.GetComponents<Component>();
                if (index < 0 || index >= prefabComponents.Length) return null;
                source = prefabComponents[index];
            }
            var modifications = new List<PropertyModification>();
            var instance = new SerializedObject(targetPrefab);
            var original = new SerializedObject(source);
            foreach (SerializedProperty property in SerializedProperty.Children(instance, null, false))
                Compare(targetPrefab, property, original.FindProperty(property.propertyPath), modifications);
            return modifications.ToArray();
        }

        static void Compare(Object target, SerializedProperty instance, SerializedProperty prefab, List<PropertyModification> modifications)
        {
            bool leaf = true;
            if (instance.isArray && prefab.arraySize == instance.arraySize)
            {
                leaf = false;
                for (int i = 0; i < instance.arraySize; i++)
                    Compare(target, instance.GetArrayElementAtIndex(i), prefab.GetArrayElementAtIndex(i), modifications);
            }
            else if (!instance.isArray)
            {
                foreach (SerializedProperty child in SerializedProperty.Children(instance.serializedObject, instance, false))
                {
                    leaf = false;
                    Compare(target, child, prefab.FindPropertyRelative(child.name), modifications);
                }
            }
            if (!leaf) return;
            object value = instance.Value;
            if (Equals(value, prefab.Value)) return;
            modifications.Add(new PropertyModification
            {
                propertyPath = instance.propertyPath,
                value = value is Object ? null : System.Convert.ToString(value, CultureInfo.InvariantCulture),
            });
        }
    }
}
