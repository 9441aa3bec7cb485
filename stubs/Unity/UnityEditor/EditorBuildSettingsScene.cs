// Stand-in for EditorBuildSettingsScene (editor API): a scene listed in the build settings, plain.
namespace UnityEditor
{
    public class EditorBuildSettingsScene
    {
        public EditorBuildSettingsScene(string path, bool enabled)
        {
            this.path = path;
            this.enabled = enabled;
        }

        public string path { get; set; }

        public bool enabled { get; set; }
    }
}
