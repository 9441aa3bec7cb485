// Stand-in helper for UnityEngine.Object.Instantiate (engine core): copies a GameObject hierarchy with its
// components, copying serialized fields and pointing references inside the hierarchy at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Builds the copy inactive, copies serialized fields with references remapped through the map,
    /// then parents, places and activates it; it differs from Unity's Instantiate as the notes
    /// below say.
    /// </summary>
    internal static class ObjectCloner
    {
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject CloneHierarchy(GameObject source, (Vector3 position, Quaternion rotation)? pose,
            Transform parent, bool worldPositionStays, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            // The copy is built inactive so that no Awake runs before every field is in place.
            GameObject clone = CreateCopies(source, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, map);

            bool active = source.activeSelf;
            clone.m_ActiveSelf = false;
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            if (pose.HasValue) clone.transform.SetPositionAndRotation(pose.Value.position, pose.Value.rotation);
            clone.SetActive(active);
            return clone;
        }

        static GameObject CreateCopies(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag, hideFlags = source.hideFlags };
            copy.m_ActiveSelf = source.activeSelf;
            map[source] = copy;
            foreach (Component c in source.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component cc;
                if (c is Transform t)
                {
                    cc = copy.AddComponentUnactivated(t.GetType(), false);
                    ((Transform)cc).localPosition = t.localPosition;
                    ((Transform)cc).localRotation = t.localRotation;
                    ((Transform)cc).localScale = t.localScale;
                }
                else
                {
                    cc = copy.AddComponentUnactivated(c.GetType(), false);
                }
                map[c] = cc;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childCopy = CreateCopies(child.gameObject, map);
                childCopy.transform.SetParentInternal(copy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Copies what the engine serializes: public or [SerializeField] fields of scripts, every field of
        /// engine component types. Other fields keep the values the new object was built with.
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    if (!engineType && t.Assembly != typeof(Object).Assembly && !IsSerialized(f)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f)
            => !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                // A curve is copied whole, its keys and wrap modes, as the engine serializes it.
                case AnimationCurve curve:
                    return new AnimationCurve(curve.keys) { preWrapMode = curve.preWrapMode, postWrapMode = curve.postWrapMode };
                case Array array when depth < 8:
                {
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                    return copy;
                }
            }
            Type type = value.GetType();
            if (depth >= 8 || type.IsPrimitive || type.IsEnum) return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            // Serializable structs skip this branch and come back unchanged from the final return,
            // so an Object reference inside one still points into the source hierarchy and a list
            // inside one is shared, whereas Unity points such references at the copies.
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsValueType && !typeof(Delegate).IsAssignableFrom(type))
            {
                object copy = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(InstanceFields))
                        if (!f.IsLiteral && !f.IsInitOnly && IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                return copy;
            }
            // Values that Unity does not serialize, such as instances of classes without
            // [Serializable] and delegates, are shared with the source here, whereas in Unity the
            // clone keeps the value its own initializer gave.
            return value;
        }
    }
}
