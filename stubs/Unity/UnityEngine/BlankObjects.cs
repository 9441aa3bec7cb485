// Stand-in helper (engine core): builds the blank objects that stand in for assets that are not written
// (scenes, prefabs, resources), and gives a new object's null serialized fields what the engine gives them:
// engine-object fields a blank object of their type (one level deep), arrays and lists an empty one, serializable
// classes (UnityEvent, ..., and the project's own) a new one, filled the same way, as are the project's serializable
// items of an array or list that has some.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class BlankObjects
    {
        /// <summary>A blank asset of the type: a prefab-like GameObject (outside the scene) for GameObject
        /// and component types, a new instance for other object types; null for abstract types.</summary>
        internal static Object Create(Type type, string name, bool fillFields)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
                return new GameObject(name, true);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                var go = new GameObject(name, true);
                Component component = go.AddComponentUnactivated(type, true);
                if (fillFields) FillSerializedFields(component);
                return component;
            }
            if (type.IsAbstract || type.IsInterface) return null;
            Object obj;
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                obj = (Object)Activator.CreateInstance(type, true);
            else
            {
                // An asset type built only from arguments (e.g. a texture's size) gets all its fields zero.
                obj = (Object)RuntimeHelpers.GetUninitializedObject(type);
                obj.NewIdentity();
            }
            obj.name = name;
            if (fillFields) FillSerializedFields(obj);
            if (obj is ScriptableObject so)
            {
                so.Send("Awake");
                so.Send("OnEnable");
            }
            return obj;
        }

        /// <summary>
        /// Each serialized field that is null and that the engine never leaves null gets a value: an engine-object type a
        /// blank object of its type, an array or list an empty one, a serializable stand-in class (UnityEvent,
        /// LocalizedString, ...) a new one, and a [Serializable] class of the project's a new one (made without its
        /// constructor when it has none without parameters), whose fields are filled the same way, as are the
        /// project's [Serializable] items of an array or list.
        /// </summary>
        internal static void FillSerializedFields(Object target) => Fill(target, 0);

        /// <summary>depth: how far inside serializable classes, as deep as the engine's serializer goes.</summary>
        static void Fill(object target, int depth)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || !ObjectCloner.IsSerialized(f)) continue;
                    Type type = f.FieldType;
                    object current = f.GetValue(target);
                    // The project's serializable items of an array or list are filled the same way.
                    if (current is System.Collections.IList items && depth < 10 && IsProjectSerializable(type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object)))
                        foreach (object item in items) if (item != null) Fill(item, depth + 1);
                    if (current != null && !(current is Object o && o == null)) continue;
                    if (IsSerializableStandIn(type))
                        f.SetValue(target, Activator.CreateInstance(type, true));
                    else if (typeof(Object).IsAssignableFrom(type))
                    {
                        Object blank = Create(type, f.Name, false);
                        if (blank != null) f.SetValue(target, blank);
                    }
                    else if (type.IsArray && type.GetArrayRank() == 1)
                        f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                        f.SetValue(target, Activator.CreateInstance(type));
                    else if (depth < 10 && IsProjectSerializable(type))
                    {
                        object value = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                            ? Activator.CreateInstance(type, true)
                            : RuntimeHelpers.GetUninitializedObject(type);
                        Fill(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>A [Serializable] class of the stand-ins (or one derived from it, like a project's UnityEvent subclass) that can be made without arguments.</summary>
        static bool IsSerializableStandIn(Type type)
        {
            if (!type.IsClass || type.IsAbstract || typeof(Object).IsAssignableFrom(type) || !type.IsDefined(typeof(SerializableAttribute), false)) return false;
            for (Type t = type; t != null; t = t.BaseType)
                if (t.Assembly == typeof(Object).Assembly && t != typeof(object))
                    return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            return false;
        }

        /// <summary>A [Serializable] class of the project's (or a plug-in's), not of .NET's own.</summary>
        static bool IsProjectSerializable(Type type) =>
            type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && !typeof(Delegate).IsAssignableFrom(type)
            && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(Object).Assembly
            && type.Assembly != typeof(object).Assembly && !(type.Namespace ?? "").StartsWith("System");
    }
}
