// Stand-in for Unity.Jobs.IJobParallelForExtensions (Unity engine): Schedule and Run execute every index at once, in order, on the calling thread.
namespace Unity.Jobs
{
    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            dependsOn.Complete();
            jobData.Run(arrayLength);
            return default;
        }

        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
                jobData.Execute(i);
            JobDeallocation.AfterRun(ref jobData);
        }
    }
}
