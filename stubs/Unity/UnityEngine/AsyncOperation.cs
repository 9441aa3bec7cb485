// Stand-in for UnityEngine.AsyncOperation (engine core): an operation of the stand-ins; the asset loads finish
// when they start, a scene unload at the start of the next frame. A coroutine yielding it waits until it is done.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        internal override bool KeepWaiting => !isDone;
    }
}
