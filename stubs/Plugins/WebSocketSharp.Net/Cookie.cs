// Stand-in for WebSocketSharp.Net.Cookie (websocket-sharp): a cookie's name and value, sent with the connect request.
namespace WebSocketSharp.Net
{
    public sealed class Cookie
    {
        public Cookie(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
    }
}
