// Stand-in for WebSocketSharp.ErrorEventArgs (websocket-sharp): what went wrong, with the exception behind it.
using System;

namespace WebSocketSharp
{
    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }
        public Exception Exception { get; }
    }
}
