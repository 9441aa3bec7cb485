// Stand-in for WebSocketSharp.Logger (websocket-sharp): hands the socket's messages at or above Level to Output.
using System;

namespace WebSocketSharp
{
    public class Logger
    {
        public LogLevel Level { get; set; } = LogLevel.Error;

        public Action<LogData, string> Output { get; set; }

        internal void Write(LogLevel level, string message)
        {
            if (level < Level) return;
            Output?.Invoke(new LogData(level, Environment.StackTrace, message), null);
        }
    }
}
