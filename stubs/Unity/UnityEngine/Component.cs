// Stand-in for UnityEngine.Component (engine core): a part of a GameObject; lookups go to its GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set
            {
                if (m_GameObject != null) m_GameObject.name = value;
                else base.name = value;
            }
        }

        public string tag => m_GameObject.tag;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(false, results);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

        /// <summary>Removes the component from its GameObject; a behaviour gets OnDisable and OnDestroy.</summary>
        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            OnComponentDestroy();
            m_GameObject?.m_Components.Remove(this);
            base.DestroyNow();
        }

        /// <summary>Teardown callbacks of the component type before it leaves its GameObject.</summary>
        internal virtual void OnComponentDestroy() { }

        /// <summary>Called when the GameObject becomes active in the hierarchy (or the component is added to one).</summary>
        internal virtual void OnHierarchyActivated() { }

        /// <summary>Called when the GameObject stops being active in the hierarchy.</summary>
        internal virtual void OnHierarchyDeactivated() { }
    }
}
