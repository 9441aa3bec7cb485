// Stand-in for UnityEngine.Object (engine core): names, instance ids, real Destroy/Instantiate, and
// equality where a destroyed object equals null.
using System;
using System.Collections.Generic;
using UnityEngine.LowLevel;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceId;

        int m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextInstanceId);
        string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            if (other is Object o) return CompareBaseObjects(this, o);
            // A destroyed object equals null.
            if (other == null) return m_Destroyed;
            return false;
        }

        public override string ToString() => $"{name} ({GetType().FullName})";

        static bool IsNullOrDestroyed(Object o) => (object)o == null || o.m_Destroyed;

        static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null;
            bool rhsNull = (object)rhs == null;
            if (lhsNull && rhsNull) return true;
            if (rhsNull) return lhs.m_Destroyed;
            if (lhsNull) return rhs.m_Destroyed;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);

        public static implicit operator bool(Object exists) => !IsNullOrDestroyed(exists);

        /// <summary>Destroys the object at the end of the frame (or t seconds later).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNullOrDestroyed(obj)) return;
            PlayerLoop.QueueDestroy(obj, t);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub; Unity refuses to destroy an asset with
        /// DestroyImmediate unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNullOrDestroyed(obj)) return;
            obj.DestroyNow();
        }

        /// <summary>Runs the object's teardown; each type adds its own (components, children, callbacks).</summary>
        internal virtual void DestroyNow() => m_Destroyed = true;

        /// <summary>Keeps the object's root alive across scene loads: it moves to the DontDestroyOnLoad scene.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // Here a child object moves its whole root hierarchy to the DontDestroyOnLoad scene;
            // Unity applies DontDestroyOnLoad only to a root GameObject or to a component on one,
            // and warns otherwise.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_SceneHandle = UnityEngine.SceneManagement.SceneManager.DontDestroyOnLoadHandle;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        /// <summary>
        /// Private in this stub, unlike Unity, where FindObjectOfType(Type) is public.
        /// </summary>
        static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));

        /// <summary>Scene objects of the type (GameObjects or components), as an array of that type.</summary>
        public static Object[] FindObjectsOfType(Type type, bool includeInactive = false)
        {
            var found = new List<Object>();
            foreach (GameObject go in PlayerLoop.SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_Components)
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) found.Add(c);
            }
            var result = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(result);
            return result;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiate((Object)original, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Instantiate((Object)original, position, rotation, parent);

        public static Object Instantiate(Object original) => Clone(original, null, null, true);

        public static Object Instantiate(Object original, Transform parent) => Clone(original, null, parent, false);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
            => Clone(original, null, parent, instantiateInWorldSpace);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Clone(original, (position, rotation), null, true);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
            => Clone(original, (position, rotation), parent, true);

        static Object Clone(Object original, (Vector3 position, Quaternion rotation)? pose, Transform parent, bool worldPositionStays)
        {
            if (IsNullOrDestroyed(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject clone = ObjectCloner.CloneHierarchy(source, pose, parent, worldPositionStays, out var map);
            return original is GameObject ? clone : map[original];
        }

        /// <summary>Copy of a non-scene object (asset); a type holding unshared state makes its own copy.</summary>
        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.NewIdentity();
            return copy;
        }

        /// <summary>A memberwise copy gets its own id and is alive.</summary>
        internal void NewIdentity()
        {
            m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextInstanceId);
            m_Destroyed = false;
        }
    }
}
