// Stand-in for Unity.Jobs.JobHandle (Unity engine): jobs run on the calling thread when they are scheduled, so every handle is already complete.
using Unity.Collections;

namespace Unity.Jobs
{
    public struct JobHandle
    {
        public bool IsCompleted => true;

        public void Complete()
        {
        }

        public static void CompleteAll(NativeArray<JobHandle> jobs)
        {
        }

        public static void ScheduleBatchedJobs()
        {
        }

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1) => default;

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1, JobHandle job2) => default;

        public static JobHandle CombineDependencies(NativeArray<JobHandle> jobs) => default;
    }
}
