using Spaghet.Runtime;

namespace DataModel
{
    public readonly struct ScriptStateOp
    {
        public readonly StateMessageV6 Message;
        public readonly bool ResetLocalTime;

        public ScriptStateOp(OutboundStateMessage message)
        {
            Message = message.Message;
            ResetLocalTime = message.ResetLocalTime;
        }
    }
}
