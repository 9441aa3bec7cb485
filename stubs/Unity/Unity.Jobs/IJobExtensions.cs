// Stand-in for Unity.Jobs.IJobExtensions (Unity engine): Schedule and Run execute the job at once on the calling thread.
namespace Unity.Jobs
{
    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            dependsOn.Complete();
            jobData.Run();
            return default;
        }

        public static void Run<T>(this T jobData) where T : struct, IJob
        {
            jobData.Execute();
            JobDeallocation.AfterRun(ref jobData);
        }
    }
}
