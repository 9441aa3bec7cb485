// Stand-in for IJobParallelForTransform (engine): a job run once for each transform of a TransformAccessArray.
namespace UnityEngine.Jobs
{
    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }
}
