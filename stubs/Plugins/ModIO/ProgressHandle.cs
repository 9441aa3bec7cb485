// Stand-in for ModIO.ProgressHandle (mod.io plug-in): the progress (0 to 1) of an upload, and whether it completed or failed.
namespace ModIO
{
    public class ProgressHandle
    {
        public float Progress { get; internal set; }
        public bool Completed { get; internal set; }
        public bool Failed { get; internal set; }
    }
}
