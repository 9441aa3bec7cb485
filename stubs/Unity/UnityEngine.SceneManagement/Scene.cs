// Stand-in for UnityEngine.SceneManagement.Scene (engine scenes): a handle to a scene the SceneManager stand-in knows.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, bool loaded)
        {
            this.name = name;
            isLoaded = loaded;
        }

        public string name { get; }

        public bool isLoaded { get; internal set; }

        /// <summary>
        /// A default Scene (what GetSceneByName gives for an unknown name) is not valid.
        /// </summary>
        public bool IsValid() => name != null;
    }
}
