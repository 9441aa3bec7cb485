// Stand-in for UnityEngine.SceneManagement.SceneManager (engine scenes): the scenes it holds, looked up by name or index.
// Scene files are not written: the Start program registers, per scene name, a builder that creates the scene's objects
// (PlayerLoop.RegisterSceneBuilder). LoadScene adds the scene at once, not loaded; the player loop builds it at the start
// of the next frame, then wakes its objects (Awake, OnEnable), so every field a builder sets is in place before any
// Awake; a field it leaves unset stays null, as in a scene (a builder may fill them: PlayerLoop.FillSerializedReferences). UnloadSceneAsync destroys the scene's root objects (not those
// kept by DontDestroyOnLoad) at the start of the next frame and is done then. It starts with one loaded, unnamed scene.
using System;
using System.Collections.Generic;
using UnityEngine.LowLevel;

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
            public string Path = "";
            public bool Loaded;
        }

        static int s_NextHandle;
        internal static readonly List<SceneData> _scenes = new List<SceneData> { new SceneData { Handle = ++s_NextHandle, Name = "", Loaded = true } };
        static readonly SceneData s_DontDestroyOnLoad = new SceneData { Handle = ++s_NextHandle, Name = "DontDestroyOnLoad", Loaded = true };
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<Action> s_Pending = new List<Action>();
        static int s_ActiveHandle = _scenes[0].Handle;
        /// <summary>The scene being built: objects created now belong to it and wait to be woken until it is built.</summary>
        static SceneData s_Loading;
        static List<GameObject> s_Created;

        /// <summary>True while a scene's builder runs: what it sets is the scene's, as a scene file holds it.</summary>
        internal static bool BuildingScene => s_Created != null;

        internal static void RegisterBuilder(string sceneName, Action build) => s_Builders[sceneName] = build;

        internal static int DontDestroyOnLoadHandle => s_DontDestroyOnLoad.Handle;

        internal static SceneData Find(int handle)
        {
            if (handle == s_DontDestroyOnLoad.Handle) return s_DontDestroyOnLoad;
            return _scenes.Find(s => s.Handle == handle);
        }

        /// <summary>A new scene object belongs to the scene being built, else to the active scene.</summary>
        internal static void OnGameObjectCreated(GameObject go)
        {
            if (s_Loading != null)
            {
                go.m_SceneHandle = s_Loading.Handle;
                if (s_Created != null)
                {
                    go.m_Loading = true;
                    s_Created.Add(go);
                }
            }
            else go.m_SceneHandle = s_ActiveHandle;
        }

        public static int sceneCount => _scenes.Count;

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= _scenes.Count)
                throw new ArgumentException("Invalid scene index " + index);
            return new Scene(_scenes[index].Handle);
        }

        /// <summary>
        /// Gives an invalid Scene when no scene of that name is held.
        /// </summary>
        public static Scene GetSceneByName(string name)
        {
            SceneData found = _scenes.Find(s => s.Name == name);
            return found != null ? new Scene(found.Handle) : default;
        }

        public static Scene GetActiveScene() => Find(s_ActiveHandle) != null ? new Scene(s_ActiveHandle) : default;

        /// <summary>False for a scene not held or not loaded.</summary>
        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = Find(scene.m_Handle);
            if (data == null || !data.Loaded || data == s_DontDestroyOnLoad) return false;
            s_ActiveHandle = data.Handle;
            return true;
        }

        /// <summary>
        /// The scene is held at once, not loaded; it is built at the start of the next frame (Single unloads the
        /// others first). A name without a builder is an error, as a scene missing from the build is.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!s_Builders.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            var data = new SceneData { Handle = ++s_NextHandle, Name = sceneName };
            _scenes.Add(data);
            s_Pending.Add(() =>
            {
                if (mode == LoadSceneMode.Single)
                    foreach (SceneData other in _scenes.ToArray())
                        if (other != data) Unload(other);
                Build(data, build);
                if (mode == LoadSceneMode.Single || Find(s_ActiveHandle) == null) s_ActiveHandle = data.Handle;
            });
        }

        /// <summary>Null for a scene not held; the operation is done once the scene's objects are destroyed, next frame.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = Find(scene.m_Handle);
            if (data == null || data == s_DontDestroyOnLoad) return null;
            var operation = new AsyncOperation();
            s_Pending.Add(() =>
            {
                Unload(data);
                operation.isDone = true;
            });
            return operation;
        }

        /// <summary>Called by the player loop at the start of a frame: runs the loads and unloads asked for since.</summary>
        internal static void RunPending()
        {
            Action[] pending = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (Action operation in pending) operation();
        }

        static void Build(SceneData data, Action build)
        {
            SceneData outerLoading = s_Loading;
            List<GameObject> outerCreated = s_Created;
            var created = new List<GameObject>();
            s_Loading = data;
            s_Created = created;
            try
            {
                try
                {
                    build();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                s_Created = null;
                foreach (GameObject go in created) go.m_Loading = false;
                data.Loaded = true;
                // Objects made by Awake while the scene wakes belong to it too.
                foreach (GameObject go in created)
                    if (go.transform.parent == null && go.IsLive) go.ActivateHierarchy();
            }
            finally
            {
                s_Loading = outerLoading;
                s_Created = outerCreated;
            }
        }

        internal static void Unload(SceneData data)
        {
            if (!_scenes.Remove(data)) return;
            data.Loaded = false;
            foreach (GameObject go in PlayerLoop.SceneObjects())
                if (!go.m_Destroyed && go.transform.parent == null && go.m_SceneHandle == data.Handle)
                    go.DestroyNow();
            if (s_ActiveHandle == data.Handle)
            {
                SceneData next = _scenes.Find(s => s.Loaded);
                s_ActiveHandle = next?.Handle ?? 0;
            }
        }
    }
}
