using Unity.Collections;

namespace Spaghet.Runtime
{
    /// <summary>
    /// Implementation to deal with messages being sent from the Spaghet VM.
    /// TaleSpire manages messaging between animation rigs and Spaghet,
    /// so most implementors are essentially handling the receiver side for
    /// animation rigs that are using Spaghet through the legacy designator
    /// system.
    /// </summary>
    public interface ISpaghetMessageHandler
    {
        /// <summary>
        /// Called when the animation rig emits Spaghet state messages.
        /// 
        /// The messages will not be persisted into `NativeArray` after this
        /// method returns, so if this method is async and the received
        /// messages don't contain all the data you need, you need to copy
        /// the array into your own allocations.
        /// </summary>
        void SendMail(NativeArray<OutboundStateMessage> messages);
    }
}
