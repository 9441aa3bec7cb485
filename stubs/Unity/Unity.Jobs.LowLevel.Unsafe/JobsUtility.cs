// Stand-in for Unity.Jobs.LowLevel.Unsafe.JobsUtility (Unity engine): jobs run on the calling thread, so there are no worker threads; a set worker count is kept, nothing more.
namespace Unity.Jobs.LowLevel.Unsafe
{
    public static class JobsUtility
    {
        public static int JobWorkerMaximumCount => 0;

        public static int JobWorkerCount { get; set; }
    }
}
