// Stand-in for EditorBuildSettings (editor API): the scenes in the build, plain; none are listed until set.
namespace UnityEditor
{
    public static class EditorBuildSettings
    {
        public static EditorBuildSettingsScene[] scenes { get; set; } = new EditorBuildSettingsScene[0];
    }
}
