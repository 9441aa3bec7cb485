// Stand-in for UnityWebRequestAsyncOperation (engine core): a coroutine waits on it until its request is done.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : CustomYieldInstruction
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) => webRequest = request;

        public UnityWebRequest webRequest { get; }

        public override bool keepWaiting => !webRequest.isDone;
    }
}
