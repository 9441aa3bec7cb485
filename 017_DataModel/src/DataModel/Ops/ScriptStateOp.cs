/*
 * Turns an OutboundStateMessage into an immutable op: its Message is wrapped in a new StateMessage
 * and its ResetLocalTime flag is carried over.
 */
using Spaghet.Runtime;

namespace DataModel
{
    public readonly struct ScriptStateOp
    {
        public readonly StateMessage Message;
        public readonly bool ResetLocalTime;

        public ScriptStateOp(OutboundStateMessage message)
        {
            Message = new StateMessage(message.Message);
            ResetLocalTime = message.ResetLocalTime;
        }
    }
}
