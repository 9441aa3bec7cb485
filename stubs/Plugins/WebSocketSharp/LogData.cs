// Stand-in for WebSocketSharp.LogData (websocket-sharp): one log message of the socket.
using System;

namespace WebSocketSharp
{
    public class LogData
    {
        internal LogData(LogLevel level, string caller, string message)
        {
            Level = level;
            Caller = caller;
            Message = message;
            Date = DateTime.Now;
        }

        public string Caller { get; }
        public DateTime Date { get; }
        public LogLevel Level { get; }
        public string Message { get; }
    }
}
