// Stand-in for UnityEngine.AsyncOperation (engine core): an operation the stand-ins finish when they
// start it, so isDone is true from the first look; a coroutine yielding it goes on at once.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        internal override bool KeepWaiting => !isDone;
    }
}
