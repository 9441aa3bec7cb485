// The first scene: the object holding Startup, which loads Systems and Login.
namespace Start
{
    public static class StartupScene
    {
        public static void Build() => SceneBuild.Object("Startup", null, typeof(Startup));
    }
}
