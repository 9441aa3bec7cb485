// Stand-in for WebSocketSharp.MessageEventArgs (websocket-sharp): one whole message received. Pings are answered by
// the socket itself and never reach the handler.
using System;
using System.Text;

namespace WebSocketSharp
{
    public class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(bool isBinary, byte[] rawData)
        {
            IsBinary = isBinary;
            RawData = rawData;
        }

        public bool IsBinary { get; }
        public bool IsText => !IsBinary;
        public bool IsPing => false;
        public byte[] RawData { get; }
        public string Data => Encoding.UTF8.GetString(RawData);
    }
}
