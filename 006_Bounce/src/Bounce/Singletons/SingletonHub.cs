using System;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;

namespace Bounce.Singletons
{
    public class SingletonHub : MonoBehaviour
    {
        public bool LogInitialization;
        readonly List<ISimpleSingletonBehaviour> _found = new List<ISimpleSingletonBehaviour>();

        private void Awake()
        {
            // Removing first keeps the handler registered only once, even if Awake runs more than
            // once.
#if UNITY_EDITOR
            EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
            EditorApplication.playModeStateChanged += OnPlayModeStateChanged;
#endif
            
            transform.position = Vector3.zero;
            // Every child must carry at least one singleton. A bare child throws here, before any
            // Setup call has run.
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                var singletons = child.GetComponents<ISimpleSingletonBehaviour>();
                bool found = false;
                if (singletons != null)
                {
                    foreach (var singleton in singletons)
                    {
                        if (singleton != null)
                        {
                            singleton.SetInstance();
                            _found.Add(singleton);
                            found = true;
                        }
                    }
                }
                if (!found)
                {
                    throw new Exception("SingletonHub: No singletons found on object " + child.name);
                }
            }
            
            // All instances are registered before any Setup runs, so one Setup may read another
            // singleton's Instance. A failing Setup is logged and the rest still run.
            foreach (var singleton in _found)
            {
                try
                {
                    singleton.Setup();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }

        private void Start()
        {
            // Init runs in child order. A throwing Init is logged and does not stop later ones.
            foreach (var singleton in _found)
            {
                if (LogInitialization)
                {
                    Debug.Log("SingletonHub: Initializing " + singleton);
                }

                try
                {
                    singleton.Init();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }

        private void OnDestroy()
        {
            try
            {
                foreach (var singleton in _found)
                {
                    try
                    {
                        singleton.DeInit();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(string.Format("Exception during shutdown of {0}. \n", singleton) + e);
                    }
                }
            }
            finally
            {
                // This runs even if the DeInit loop throws, so the statics never keep pointing at
                // destroyed components.
                foreach (var singleton in _found)
                {
                    singleton.ClearInstance();
                }

                // With the list empty, the Unity OnDestroy that follows Destroy calls DeInit on
                // nothing.
                _found.Clear();
#if UNITY_EDITOR
                EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
#endif
            }
        }

#if UNITY_EDITOR
        private void OnPlayModeStateChanged(PlayModeStateChange stateChange)
        {
            if (stateChange == PlayModeStateChange.ExitingPlayMode)
            {
                // Shutdown runs before the object goes away. The OnDestroy that Destroy triggers
                // then finds an empty list.
                OnDestroy();
                Destroy(gameObject);
            }
        }
#endif
    }
}
