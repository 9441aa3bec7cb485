// Stand-in for Unity.Jobs.IJob (Unity engine): a job with one Execute.
namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }
}
