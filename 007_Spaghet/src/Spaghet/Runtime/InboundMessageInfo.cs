namespace Spaghet.Runtime
{
    /// <summary>
    /// Where a script's queued messages begin in the inbound list and how many were queued for it.
    /// </summary>
    public struct InboundMessageInfo
    {
        public UniqueScriptId ScriptId;
        public int FirstMessageIndex;
        public int MessageCount;

        public InboundMessageInfo(UniqueScriptId scriptId, int firstMessageIndex, int messageCount)
        {
            ScriptId = scriptId;
            FirstMessageIndex = firstMessageIndex;
            MessageCount = messageCount;
        }
    }
}
