// Stand-in for UnityEngine.GameObject (engine core): real components, activation with life-cycle calls,
// hierarchy lookups, Find by name, tag and layer.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.LowLevel;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        Transform m_Transform;
        internal bool m_ActiveSelf = true;
        string m_Tag = "Untagged";
        /// <summary>An asset (a loaded resource or a blank serialized reference): not in the scene, no life cycle.</summary>
        internal bool m_IsAsset;
        /// <summary>The scene of this object as a root (a child is in its root's scene).</summary>
        internal int m_SceneHandle;
        /// <summary>Made by a scene being built: it wakes when the whole scene is built.</summary>
        internal bool m_Loading;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            // What a prefab builder makes is the prefab's content: an asset too.
            m_IsAsset = isAsset || Resources.BuildingPrefab;
            m_Transform = new Transform { m_GameObject = this };
            m_Components.Add(m_Transform);
            if (m_IsAsset) return;
            SceneManager.OnGameObjectCreated(this);
            PlayerLoop.RegisterGameObject(this);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        /// <summary>The scene its root is in; none for an asset.</summary>
        public Scene scene => m_IsAsset ? default : new Scene(m_Transform.root.gameObject.m_SceneHandle);

        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            set => m_Tag = value;
        }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        /// <summary>True when the object takes part in the life cycle now: in the scene, alive and active.</summary>
        internal bool IsLive => !m_IsAsset && !m_Destroyed && !m_Loading && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool wasLive = IsLive;
            m_ActiveSelf = value;
            bool isLive = IsLive;
            if (!wasLive && isLive) ActivateHierarchy();
            else if (wasLive && !isLive) DeactivateHierarchy();
        }

        /// <summary>Awake/OnEnable on the components of this object and of its active children.</summary>
        internal void ActivateHierarchy()
        {
            foreach (Component c in m_Components.ToArray())
            {
                if (!IsLive) return;
                if (!c.m_Destroyed) c.OnHierarchyActivated();
            }
            foreach (Transform child in m_Transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) child.gameObject.ActivateHierarchy();
        }

        /// <summary>OnDisable on the components of this object and of its active children.</summary>
        internal void DeactivateHierarchy()
        {
            foreach (Component c in m_Components.ToArray())
                if (!c.m_Destroyed) c.OnHierarchyDeactivated();
            foreach (Transform child in m_Transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) child.gameObject.DeactivateHierarchy();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = AddComponentUnactivated(componentType, true);
            if (IsLive) component.OnHierarchyActivated();
            return component;
        }

        /// <summary>Adds the component (and those it requires) without life-cycle calls.</summary>
        internal Component AddComponentUnactivated(Type componentType, bool addRequired)
        {
            if (addRequired)
                foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
                    foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                        if (required != null && GetComponent(required) == null) AddComponent(required);

            if (typeof(Transform).IsAssignableFrom(componentType))
                return ReplaceTransform(componentType);

            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            if (component is MonoBehaviour behaviour && !m_IsAsset) PlayerLoop.RegisterBehaviour(behaviour);
            return component;
        }

        /// <summary>A Transform subtype (e.g. RectTransform) takes the place of the plain Transform.</summary>
        Component ReplaceTransform(Type transformType)
        {
            if (transformType.IsInstanceOfType(m_Transform)) return m_Transform;
            var replacement = (Transform)Activator.CreateInstance(transformType, true);
            replacement.m_GameObject = this;
            replacement.TakeHierarchyFrom(m_Transform);
            m_Components[m_Components.IndexOf(m_Transform)] = replacement;
            m_Transform.m_Destroyed = true;
            m_Transform = replacement;
            return replacement;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var results = new List<T>();
            GetComponents(results);
            return results.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed) results.Add(t);
        }

        /// <summary>This object first, then its children depth first; inactive objects only when asked.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (includeInactive || activeInHierarchy)
            {
                T own = GetComponent<T>();
                if (own != null) return own;
            }
            foreach (Transform child in m_Transform.m_Children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var results = new List<T>();
            GetComponentsInChildren(includeInactive, results);
            return results.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (includeInactive || activeInHierarchy)
                foreach (Component c in m_Components)
                    if (c is T t && !c.m_Destroyed) results.Add(t);
            foreach (Transform child in m_Transform.m_Children)
                child.gameObject.CollectInChildren(includeInactive, results);
        }

        /// <summary>This object first, then its parents up to the root.</summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                GameObject go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                T found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>A scene object named after the shape, with a MeshFilter holding a (blank) mesh of that
        /// name and a MeshRenderer; the stand-in writes no shape data.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            return go;
        }

        /// <summary>An active scene object by name, or by a path of names from a root ("a/b/c").</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in PlayerLoop.SceneObjects())
                {
                    if (go.transform.parent != null || go.name != rootName || !go.activeInHierarchy) continue;
                    Transform found = slash < 0 ? go.transform : go.transform.Find(path.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            foreach (GameObject go in PlayerLoop.SceneObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>
        /// OnDisable, then OnDestroy, on every component here and below (this object's before its children's, all still
        /// alive while OnDestroy runs, so a parent may still reach its children); then the objects are gone.
        /// </summary>
        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (IsLive) DeactivateHierarchy();
            var tree = new List<GameObject>();
            CollectTree(tree);
            foreach (GameObject go in tree)
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed) c.OnComponentDestroy();
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
                go.m_Destroyed = true;
                PlayerLoop.UnregisterGameObject(go);
            }
            m_Transform.SetParentInternal(null);
        }

        void CollectTree(List<GameObject> tree)
        {
            tree.Add(this);
            foreach (Transform child in m_Transform.m_Children.ToArray())
                child.gameObject.CollectTree(tree);
        }
    }
}
