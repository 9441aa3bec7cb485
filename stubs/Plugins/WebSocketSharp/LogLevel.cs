// Stand-in for WebSocketSharp.LogLevel (websocket-sharp): plain enum.
namespace WebSocketSharp
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
    }
}
