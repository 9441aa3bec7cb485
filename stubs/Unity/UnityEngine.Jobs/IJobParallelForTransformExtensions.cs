// Stand-in for IJobParallelForTransformExtensions (engine): runs the job for each transform in order, on the calling thread, when scheduled.
using Unity.Jobs;

namespace UnityEngine.Jobs
{
    public static class IJobParallelForTransformExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, JobHandle dependsOn = default)
            where T : struct, IJobParallelForTransform
        {
            dependsOn.Complete();
            for (int i = 0; i < transforms.length; i++)
                jobData.Execute(i, new TransformAccess(transforms[i]));
            return default;
        }
    }
}
