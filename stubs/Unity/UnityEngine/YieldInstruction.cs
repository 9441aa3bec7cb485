// Stand-in for UnityEngine.YieldInstruction (engine core): base of what a coroutine can wait on;
// the player loop asks it whether the wait is over.
namespace UnityEngine
{
    public class YieldInstruction
    {
        /// <summary>Called once when a coroutine yields this; lets a timed wait note its start.</summary>
        internal virtual void BeginWait() { }

        /// <summary>True while the coroutine must keep waiting.</summary>
        internal virtual bool KeepWaiting => false;
    }
}
