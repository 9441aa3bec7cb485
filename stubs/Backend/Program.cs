// Stand-in for the game's server (stubs/Backend): a plain server on 127.0.0.1 that answers the client's HTTP and websocket requests and keeps users, sessions, campaigns and boards in memory.
//
// Run: dotnet run --project stubs/Backend [-- --url http://127.0.0.1:5080/]
// The client reaches it through its own setting: BackendOptions.Server = "http://127.0.0.1:5080"
// with BackendOptions.UseProduction = false (then ServerScanner takes that server as the only
// active one and pings nothing, and no certificate pinning is installed).
//
// Protocol, as the client's code forms it:
//
// HTTP (BackendHttpsRequests): PUT <server>/api/<method>, body JSON of the request class (field
//   names as declared, JsonUtility), answer JSON of the response class; a non-2xx status is an error.
//   signin_via_steam {Alias, SessionTicket} -> {Alias, ResCode, SessionId (string), UserIdNoncrit}
//       ResCode 0 ok, 2 steam ownership not confirmed. SessionTicket is the Steamworks stand-in's
//       ticket in upper-case hex: "STK1", SteamID64 (LE u64), ticket handle (LE u32).
//   signin {Password, SignInName} -> {Alias, ResCode, SessionId (NGuid: {"Data":{x,y,z,w}}), UserIdNoncrit}
//       ResCode 0 ok, 3 name or password not recognised.
//   signout {SessionId} -> {Reason, Success}
//   email_taken {Email} / signin_name_taken {SignInName} -> {Reason, Success, Taken}
//   signup {Email, Password, SignInName} -> {Reason, Success}
//   check_client {Sha, Version} -> {Success}
//   GET <server>/api/ping -> 200 (ServerScanner, production only).
//   Session and user ids go as Guid "D" strings (NGuid.ToString / NGuid(string)).
//
// Websocket (BackendSocketClient): <server with "http" replaced by "ws">/api/redeem_session, cookie
//   "session" = the session id from sign-in. Binary frames only, all values little-endian:
//   request   [209][msg id: byte][api: byte][request id: int32][fields of the GarteTro request]
//   heartbeat [209][255][255] (every 30 s, no answer)
//   response  [209][request id: int32][fields of the GarteTro response]
//   broadcast [209][-((api - 3) * 1000 + msg): int32][fields of the GarteTro message]
//   Fields (GarteTro.Wrangle): bool 1 byte (0/1); integers and floats raw; NGuid 16 bytes in
//   System.Guid byte order; string ushort UTF-8 byte count then the bytes, 0xFFFF for null;
//   arrays of plain values ushort count (0xFFFF null) then the raw elements; a record (IWsData)
//   a presence byte (0 null, 1) then its fields; arrays and lists of records ushort count then
//   each record with its presence byte.
//   Answered: api 3 msg 2 create campaign, 5 remove member, 11 mark campaign deleted, 12 update
//   last played, 46-49 campaign/board event (un)subscription, 130 campaign list; api 4 msg 32
//   update own alias. Any other request is logged and left unanswered (the client's request
//   times out and goes to its exception callback).
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace BackendStandIn
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var url = "http://127.0.0.1:5080/";
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--url")
                    url = args[i + 1].EndsWith("/") ? args[i + 1] : args[i + 1] + "/";

            var store = new Store();
            var http = new HttpApi(store);
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine($"Backend stand-in listening on {url}");

            using var cts = new CancellationTokenSource();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; cts.Cancel(); listener.Stop(); };

            while (!cts.IsCancellationRequested)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) when (cts.IsCancellationRequested) { break; }
                _ = Task.Run(() => Serve(ctx, store, http, cts.Token));
            }
            return 0;
        }

        static async Task Serve(HttpListenerContext ctx, Store store, HttpApi http, CancellationToken ct)
        {
            var req = ctx.Request;
            var path = req.Url.AbsolutePath;
            try
            {
                if (path == "/api/redeem_session" && req.IsWebSocketRequest)
                {
                    User user = null;
                    var cookie = req.Cookies["session"];
                    if (cookie != null && Guid.TryParse(cookie.Value, out var sessionId))
                        lock (store.Lock)
                            store.Sessions.TryGetValue(sessionId, out user);
                    if (user == null)
                    {
                        Console.WriteLine("[ws] refused: no known session");
                        ctx.Response.StatusCode = 401;
                        ctx.Response.Close();
                        return;
                    }
                    var wsCtx = await ctx.AcceptWebSocketAsync(null);
                    Console.WriteLine($"[ws] {user.Alias}: connected");
                    await new SocketApi(store, wsCtx.WebSocket, user).RunAsync(ct);
                    return;
                }

                if (path == "/api/ping")
                {
                    Reply(ctx, 200, "pong");
                    return;
                }

                if (path.StartsWith("/api/") && req.HttpMethod == "PUT")
                {
                    string body;
                    using (var reader = new System.IO.StreamReader(req.InputStream, req.ContentEncoding))
                        body = await reader.ReadToEndAsync();
                    var answer = http.Handle(path.Substring("/api/".Length), body);
                    if (answer == null)
                        Reply(ctx, 404, "unknown method");
                    else
                        Reply(ctx, 200, answer, "application/json");
                    return;
                }

                Reply(ctx, 404, "not found");
            }
            catch (Exception e)
            {
                Console.WriteLine($"[server] {req.HttpMethod} {path}: {e}");
                try { Reply(ctx, 500, e.Message); } catch (Exception) { }
            }
        }

        static void Reply(HttpListenerContext ctx, int status, string text, string contentType = "text/plain")
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
