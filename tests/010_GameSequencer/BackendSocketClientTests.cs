using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bounce.Unmanaged;
using GarteTro;
using Lansarex.TaleSpire.Runtime;
using Unity.Collections;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.GameSequencer010
{
    public class BackendSocketClientTests
    {
        /// <summary>A websocket server on the loopback address that keeps the frames the client sends.</summary>
        internal sealed class LoopbackServer : IDisposable
        {
            readonly HttpListener _listener = new HttpListener();
            public readonly ConcurrentQueue<byte[]> Received = new ConcurrentQueue<byte[]>();
            public readonly string Url;
            public string Cookie;
            /// <summary>Connections asked for; with Refuse set each is answered 401.</summary>
            public int Connections;
            public bool Refuse;
            System.Net.WebSockets.WebSocket _socket;
            HttpListenerContext _context;

            public LoopbackServer()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://127.0.0.1:{port}";
                _listener.Prefixes.Add(Url + "/");
                _listener.Start();
                Task.Run(Serve);
            }

            async Task Serve()
            {
                while (true)
                {
                    HttpListenerContext ctx = _context = await _listener.GetContextAsync();
                    Connections++;
                    if (Refuse) { ctx.Response.StatusCode = 401; ctx.Response.Close(); continue; }
                    Cookie = ctx.Request.Headers["Cookie"] + " " + ctx.Request.Url.AbsolutePath;
                    _ = Receive(_socket = (await ctx.AcceptWebSocketAsync(null)).WebSocket);
                }
            }

            async Task Receive(System.Net.WebSockets.WebSocket socket)
            {
                var buffer = new byte[4096];
                var frame = new MemoryStream();
                try
                {
                    while (socket.State == WebSocketState.Open)
                    {
                        WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close) break;
                        frame.Write(buffer, 0, result.Count);
                        if (!result.EndOfMessage) continue;
                        Received.Enqueue(frame.ToArray());
                        frame.SetLength(0);
                    }
                }
                catch (Exception)
                {
                    // Dropped.
                }
            }

            /// <summary>Drops the connection, as a server that goes away does.</summary>
            public void Drop() { _socket.Abort(); _context.Response.Abort(); }

            public void Send(byte[] frame) =>
                _socket.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();

            public void Dispose() => _listener.Close();
        }

        class NameListener : IBroadcastListener<Api5BookmarkNameUpdated>
        {
            public string Name;
            public NGuid Id;
            public void OnBroadcastMessage(Api5BookmarkNameUpdated msg) { Name = msg.Name; Id = msg.BookmarkId; }
        }

        internal static void RunFramesUntil(Func<bool> done)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                PlayerLoop.RunFrame();
                Thread.Sleep(5);
            }
        }

        static byte[] Frame(Action<NativeList<byte>> body)
        {
            using var data = new NativeList<byte>(64, Allocator.Persistent);
            Wrangle.WriteHeader(data);
            body(data);
            return data.AsArray().ToArray();
        }

        /// <summary>The backend manager and its socket client (made once), connected to the server.</summary>
        internal static void Connect(LoopbackServer server)
        {
            if (!BackendSocketClient.HasInstance)
            {
                // With development settings the client first warns through the system message dialog, which its
                // prefab wires to the panel.
                var dialog = Object.Instantiate(Resources.Load<SystemMessageNormal>("SystemMessageNormal"));
                typeof(SystemMessage).GetField("_normalMessage", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(SystemMessage.Instance, dialog);
                var backend = new GameObject("backend").AddComponent<BackendManager>();
                backend.Options = ScriptableObject.CreateInstance<BackendOptions>();
                backend.Setup();
                new GameObject("socket").AddComponent<BackendSocketClient>().Setup();
            }
            BackendManager.SessionId = new NGuid("5e551011-0000-4000-8000-000000000001");

            bool open = false;
            BackendSocketClient.RequestSwitchServer(server.Url, () => open = true);
            RunFramesUntil(() => open);
        }

        /// <summary>Does what closes the client's connection and runs frames until the client reports it closed.</summary>
        static void RunFramesUntilClosed(Action close)
        {
            bool closed = false;
            Action onClose = () => closed = true;
            BackendSocketClient.OnClose += onClose;
            close();
            RunFramesUntil(() => closed);
            BackendSocketClient.OnClose -= onClose;
        }

        /// <summary>Answers each request the server has kept with a reply that has no fields.</summary>
        static void AnswerAll(LoopbackServer server)
        {
            foreach (byte[] f in server.Received.Where(f => f[0] == 209 && f.Length > 6).ToArray())
                server.Send(Frame(d => Wrangle.Write(d, BitConverter.ToInt32(f, 3))));
        }

        [Fact]
        public void RequestsRepliesAndBroadcastsTravelFramedOverTheSocket()
        {
            using var server = new LoopbackServer();
            Connect(server);
            Assert.Equal("session=5e551011-0000-4000-8000-000000000001 /api/redeem_session", server.Cookie);

            var listener = new NameListener();
            BackendSocketClient.RegisterForBroadcast(listener);
            var bookmark = new NGuid("0d3e5f71-8a92-4bc4-b6d7-e8f9a0b1c2d3");
            int resCode = -1;
            Api5.BookmarkUpdateName(bookmark, "Lighthouse", r => resCode = r.ResCode, e => throw e);

            // The request goes out as header, message id and api, request id, then its fields.
            byte[] sent = null;
            RunFramesUntil(() =>
            {
                while (server.Received.TryDequeue(out var f))
                    if (f.Length > 2 && f[1] == 7 && f[2] == 5) sent = f;
                return sent != null;
            });
            int requestId;
            unsafe
            {
                fixed (byte* p = sent)
                {
                    var view = new NativeRefView<byte>(p, sent.Length);
                    int at = 0;
                    Assert.True(Wrangle.EnsureHeader(view, ref at));
                    at += 2;
                    Wrangle.Read(view, ref at, out requestId);
                    Wrangle.Read(view, ref at, out NGuid id);
                    Wrangle.Read(view, ref at, out string name);
                    Assert.Equal(bookmark, id);
                    Assert.Equal("Lighthouse", name);
                    Assert.Equal(sent.Length, at);
                }
            }

            // The reply names the request by its id; a broadcast's id is negative: api 5's block of ids, message 8.
            server.Send(Frame(d => { Wrangle.Write(d, requestId); Wrangle.Write(d, 3); }));
            server.Send(Frame(d => { Wrangle.Write(d, -(2 * 1000 + 8)); Wrangle.Write(d, bookmark); Wrangle.Write(d, "Old Lighthouse"); }));
            RunFramesUntil(() => resCode != -1 && listener.Name != null);

            Assert.Equal(3, resCode);
            Assert.Equal("Old Lighthouse", listener.Name);
            Assert.Equal(bookmark, listener.Id);
            BackendSocketClient.UnregisterFromBroadcast(listener);

            // Disconnecting closes the socket and stays disconnected.
            bool closed = false;
            BackendSocketClient.OnClose += () => closed = true;
            Assert.False(BackendSocketClient.Disconnect());
            RunFramesUntil(() => closed);
            Assert.True(BackendSocketClient.Disconnect());
        }

        /// <summary>
        /// The server drops the connection while a request waits for its reply: the client connects to it again and sends
        /// the request again, whose reply then reaches it; a broadcast written before the first connection goes out once.
        /// </summary>
        [Fact]
        public void ARequestWaitingWhenTheServerDropsIsSentAgainOnReconnect()
        {
            using var server = new LoopbackServer();
            Connect(server);
            RunFramesUntilClosed(() => BackendSocketClient.Disconnect());
            BackendSocketClient.Broadcast(new Api5BookmarkNameUpdated { Name = "Harbour" });
            Connect(server);
            // The subscriptions sent on connecting are answered, which frees their places for later requests.
            RunFramesUntil(() => server.Received.Count(f => f[0] == 209 && f[2] == 3) == 4);
            AnswerAll(server);

            int resCode = -1;
            Api5.BookmarkUpdateName(new NGuid("0d3e5f71-8a92-4bc4-b6d7-e8f9a0b1c2d3"), "Lighthouse", r => resCode = r.ResCode, e => throw e);
            Func<byte[][]> sent = () => server.Received.Where(f => f.Length > 2 && f[1] == 7 && f[2] == 5).ToArray();
            RunFramesUntil(() => sent().Length == 1);
            int before = server.Received.Count;
            server.Drop();
            RunFramesUntil(() => sent().Length == 2);
            server.Send(Frame(d => { Wrangle.Write(d, BitConverter.ToInt32(sent()[1], 3)); Wrangle.Write(d, 3); }));
            RunFramesUntil(() => resCode != -1);

            Assert.Equal(3, resCode);
            Assert.Equal(3, server.Connections);
            byte[] harbour = Encoding.UTF8.GetBytes("Harbour");
            Assert.Single(server.Received, f => f.AsSpan().IndexOf(harbour) >= 0);
            // On the new connection each request goes out once.
            var ids = server.Received.Skip(before).Where(f => f.Length > 6).Select(f => BitConverter.ToInt32(f, 3)).ToArray();
            Assert.Equal(ids.Distinct().Count(), ids.Length);
        }

        /// <summary>
        /// The server drops the connection and refuses the client's next, with no other server known: the client ends
        /// disconnected and opens no further socket.
        /// </summary>
        [Fact]
        public void AReconnectTheServerRefusesEndsDisconnectedWithNoFurtherSocket()
        {
            using var server = new LoopbackServer();
            Connect(server);
            RunFramesUntilClosed(() => { server.Refuse = true; server.Drop(); });
            var until = DateTime.UtcNow.AddSeconds(1);
            RunFramesUntil(() => DateTime.UtcNow > until);

            Assert.Equal(2, server.Connections);
            Assert.True(BackendSocketClient.Disconnect());
        }

        /// <summary>The same with the standalone client: it too ends disconnected and opens no further socket.</summary>
        [Fact]
        public void AReconnectTheServerRefusesEndsTheStandaloneClientDisconnected()
        {
            using var server = new LoopbackServer();
            Connect(server);
            var client = new GameObject("standalone").AddComponent<StandaloneBackendSocketClient>();
            bool open = false, closed = false;
            client.OnOpen += () => open = true;
            client.OnClose += () => closed = true;
            client.RequestSwitchServer(server.Url);
            RunFramesUntil(() => open);
            server.Refuse = true;
            server.Drop();
            RunFramesUntil(() => closed);
            var until = DateTime.UtcNow.AddSeconds(1);
            RunFramesUntil(() => DateTime.UtcNow > until);
            Object.Destroy(client.gameObject);

            Assert.Equal(3, server.Connections);
            Assert.True(client.Disconnect());
        }

        /// <summary>Answers each request the server has kept, then disconnects the client, as the other cases leave it.</summary>
        static void AnswerAndDisconnect(LoopbackServer server)
        {
            AnswerAll(server);
            RunFramesUntilClosed(() => BackendSocketClient.Disconnect());
        }

        /// <summary>Leaving a campaign (the empty id) unsubscribes from the campaign subscribed to: 3/46, then 3/47 with its id.</summary>
        [Fact]
        public void LeavingACampaignUnsubscribesFromTheCampaignLeft()
        {
            using var server = new LoopbackServer();
            Connect(server);
            RunFramesUntil(() => server.Received.Count(f => f[0] == 209 && f[2] == 3) == 2);
            int before = server.Received.Count;
            BackendSocketClient.SetCampaignSubscription(new CampaignGuid("c4a1d2e3-0000-4000-8000-00000000002a"));
            BackendSocketClient.SetCampaignSubscription(CampaignGuid.Empty);
            Func<byte, byte[]> sent = id => server.Received.Skip(before).FirstOrDefault(f => f[0] == 209 && f[1] == id && f[2] == 3);
            RunFramesUntil(() => sent(46) != null && sent(47) != null);
            AnswerAndDisconnect(server);

            Assert.Equal(sent(46).Skip(7), sent(47).Skip(7));
        }

        /// <summary>
        /// The same with the standalone client, whose requests go out on the client above (at backend); once disconnected,
        /// it connects again when asked for the same server.
        /// </summary>
        [Fact]
        public void TheStandaloneClientUnsubscribesFromTheCampaignLeftAndConnectsAgainOnceDisconnected()
        {
            using var backend = new LoopbackServer();
            using var server = new LoopbackServer();
            Connect(backend);
            var client = new GameObject("standalone").AddComponent<StandaloneBackendSocketClient>();
            int opens = 0;
            bool closed = false;
            client.OnOpen += () => opens++;
            client.OnClose += () => closed = true;
            client.RequestSwitchServer(server.Url);
            RunFramesUntil(() => opens == 1 && backend.Received.Count(f => f[0] == 209 && f[2] == 3) == 4);
            int before = backend.Received.Count;
            client.SetCampaignSubscription(new NGuid("c4a1d2e3-0000-4000-8000-00000000002b"));
            client.SetCampaignSubscription(NGuid.Empty);
            Func<byte, byte[]> sent = id => backend.Received.Skip(before).FirstOrDefault(f => f[0] == 209 && f[1] == id && f[2] == 3);
            RunFramesUntil(() => sent(46) != null && sent(47) != null);
            client.Disconnect();
            RunFramesUntil(() => closed);
            closed = false;
            client.RequestSwitchServer(server.Url);
            RunFramesUntil(() => opens == 2);
            client.Disconnect();
            RunFramesUntil(() => closed);
            Object.Destroy(client.gameObject);
            AnswerAndDisconnect(backend);

            Assert.Equal(sent(46).Skip(7), sent(47).Skip(7));
            Assert.Equal(2, server.Connections);
        }

        /// <summary>A board file the server answers with 404: the download ends as failed, so the fetch waiting on it goes on.</summary>
        [Fact]
        public void ADownloadTheServerRefusesEndsAsFailed()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using var http = new HttpListener();
            http.Prefixes.Add(url);
            http.Start();
            Task.Run(async () => { var ctx = await http.GetContextAsync(); ctx.Response.StatusCode = 404; ctx.Response.Close(); });

            var request = DumberDownloader.S3(url + "board", Path.GetTempFileName());
            Assert.True(SpinWait.SpinUntil(() => request.HasCompleted, 10000), "the download ends");
            Assert.False(request.CompletedSuccessfully);
        }
    }
}
