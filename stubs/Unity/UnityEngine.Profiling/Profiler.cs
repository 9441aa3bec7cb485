// Stand-in for UnityEngine.Profiling.Profiler (engine core): plain, samples are not recorded.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name) { }

        public static void EndSample() { }
    }
}
