// Stand-in helper (engine core): builds the blank objects that stand in for assets that are not written
// (scenes, prefabs, resources), and gives a new object's null serialized engine-object fields a blank
// object of their type, one level deep, and their null serialized stand-in classes (UnityEvent, ...) a new one; lists and arrays stay empty.
using System;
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

        /// <summary>Each serialized field of an engine-object type that is null gets a blank object of its type, and each of a serializable stand-in class (UnityEvent, LocalizedString, ...) a new one.</summary>
        internal static void FillSerializedFields(Object target)
        {
            for (Type t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || !ObjectCloner.IsSerialized(f)) continue;
                    if (IsSerializableStandIn(f.FieldType))
                    {
                        // A serialized UnityEvent, LocalizedString, ... is never null in the engine.
                        if (f.GetValue(target) == null) f.SetValue(target, Activator.CreateInstance(f.FieldType, true));
                        continue;
                    }
                    if (!typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    if (f.GetValue(target) is Object current && current != null) continue;
                    Object blank = Create(f.FieldType, f.Name, false);
                    if (blank != null) f.SetValue(target, blank);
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
    }
}
