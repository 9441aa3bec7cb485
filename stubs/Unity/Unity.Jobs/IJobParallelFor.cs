// Stand-in for Unity.Jobs.IJobParallelFor (Unity engine): a job executed once per index.
namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }
}
