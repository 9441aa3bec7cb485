// Stand-in for WebSocketSharp.CloseEventArgs (websocket-sharp): the close code and reason of a connection that ended.
using System;

namespace WebSocketSharp
{
    public class CloseEventArgs : EventArgs
    {
        internal CloseEventArgs(ushort code, string reason, bool wasClean)
        {
            Code = code;
            Reason = reason;
            WasClean = wasClean;
        }

        public ushort Code { get; }
        public string Reason { get; }
        public bool WasClean { get; }
    }
}
