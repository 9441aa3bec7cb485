// Stand-in for WebSocketSharp.WebSocket (websocket-sharp): a websocket client over System.Net.WebSockets.ClientWebSocket.
// (The served package, WebSocketSharp-netstandard 1.0.1, runs ConnectAsync/SendAsync/CloseAsync through delegate
// BeginInvoke, which .NET does not support.) As the library does, it raises its events on its own threads: OnOpen once
// connected, OnMessage per whole message, OnError then OnClose (code 1006) when the connection fails or drops, OnClose
// with the server's code when the server closes; sends go out one at a time in the order given.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
    public class WebSocket
    {
        readonly Uri m_Url;
        readonly ClientWebSocket m_Socket = new ClientWebSocket();
        readonly SemaphoreSlim m_SendLock = new SemaphoreSlim(1, 1);
        int m_Closed;

        public WebSocket(string url, params string[] protocols)
        {
            m_Url = new Uri(url);
            foreach (string protocol in protocols) m_Socket.Options.AddSubProtocol(protocol);
        }

        public event EventHandler OnOpen;
        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler<CloseEventArgs> OnClose;

        /// <summary>How long connecting may take.</summary>
        public TimeSpan WaitTime { get; set; } = TimeSpan.FromSeconds(5);

        public Net.ClientSslConfiguration SslConfiguration { get; } = new Net.ClientSslConfiguration();

        public Logger Log { get; } = new Logger();

        public void SetCookie(Net.Cookie cookie) => m_Socket.Options.SetRequestHeader("Cookie", cookie.Name + "=" + cookie.Value);

        public void ConnectAsync() => Task.Run(Connect);

        async Task Connect()
        {
            try
            {
                if (SslConfiguration.ServerCertificateValidationCallback != null)
                    m_Socket.Options.RemoteCertificateValidationCallback = SslConfiguration.ServerCertificateValidationCallback;
                using (var timeout = new CancellationTokenSource(WaitTime))
                    await m_Socket.ConnectAsync(m_Url, timeout.Token);
            }
            catch (Exception e)
            {
                Fail("An error has occurred during a connect.", e);
                return;
            }
            OnOpen?.Invoke(this, EventArgs.Empty);
            await Receive();
        }

        async Task Receive()
        {
            var buffer = new byte[64 * 1024];
            var message = new MemoryStream();
            try
            {
                while (m_Socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await m_Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        Closed((ushort)(result.CloseStatus ?? WebSocketCloseStatus.Empty), result.CloseStatusDescription ?? "", true);
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    byte[] data = message.ToArray();
                    message.SetLength(0);
                    OnMessage?.Invoke(this, new MessageEventArgs(result.MessageType == WebSocketMessageType.Binary, data));
                }
            }
            catch (Exception e)
            {
                if (Volatile.Read(ref m_Closed) == 0) Fail("An exception has occurred while receiving.", e);
            }
        }

        /// <summary>Sends the data as one binary message; completed gets whether it went out.</summary>
        public void SendAsync(byte[] data, Action<bool> completed) => Send(data, WebSocketMessageType.Binary, completed);

        /// <summary>Sends the text as one text message; completed gets whether it went out.</summary>
        public void SendAsync(string data, Action<bool> completed) => Send(System.Text.Encoding.UTF8.GetBytes(data), WebSocketMessageType.Text, completed);

        void Send(byte[] data, WebSocketMessageType type, Action<bool> completed) => Task.Run(async () =>
        {
            bool sent = false;
            await m_SendLock.WaitAsync();
            try
            {
                if (m_Socket.State == WebSocketState.Open)
                {
                    await m_Socket.SendAsync(new ArraySegment<byte>(data), type, true, CancellationToken.None);
                    sent = true;
                }
            }
            catch (Exception e)
            {
                Log.Write(LogLevel.Error, "An exception has occurred while sending data: " + e.Message);
            }
            finally
            {
                m_SendLock.Release();
            }
            completed?.Invoke(sent);
        });

        /// <summary>Closes the connection (normal closure) and raises OnClose.</summary>
        public void Close()
        {
            try
            {
                if (m_Socket.State == WebSocketState.Open)
                    m_Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(WaitTime);
            }
            catch (Exception)
            {
                // The connection is dropped either way.
            }
            Closed((ushort)WebSocketCloseStatus.NormalClosure, "", true);
            m_Socket.Abort();
        }

        public void CloseAsync() => Task.Run(Close);

        void Fail(string message, Exception e)
        {
            Log.Write(LogLevel.Error, message + " " + e.Message);
            OnError?.Invoke(this, new ErrorEventArgs(message, e));
            Closed(1006, "", false);
        }

        void Closed(ushort code, string reason, bool wasClean)
        {
            if (Interlocked.Exchange(ref m_Closed, 1) != 0) return;
            OnClose?.Invoke(this, new CloseEventArgs(code, reason, wasClean));
        }
    }
}
