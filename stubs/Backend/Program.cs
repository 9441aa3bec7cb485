// Stand-in for the game's server (stubs/Backend): a plain server on 127.0.0.1 that answers the client's HTTP and websocket requests and keeps users, sessions, campaigns, members, invites, boards, sectors, creature files, unique creatures, bookmarks and published boards in memory; with it runs the room service of the Photon stand-in.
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
//   Requests without a campaign or board id act on the campaign and board the connection
//   subscribed to (3/46, 3/48). Events go to the connections subscribed to the campaign or board.
//   Answered (api/msg, as the GarteTro request and response types lay them out):
//   campaigns: 3/2 create (with its default board), 3/130 list, 3/11 delete, 3/12 last played,
//       4/34 rename (event 4/35), 3/118 and 3/128 early-access upgrade/rollback (events 3/119, 3/129)
//   members: 3/7 list, 3/6 rights (event 3/66), 3/5 remove or leave (event 3/60), 4/32 own alias
//   invites: 3/13 create (event 3/57), 3/68 list, 3/15 revoke (event 3/58), 3/65 redeem (event 3/59)
//   subscriptions: 3/46-3/49 campaign and board events (answers without fields)
//   settings: 3/94 get, 3/86 stat names (event 3/87), 3/95 length units (event 3/96),
//       3/34 and 3/35 GM inventory
//   boards: 3/17 list with default, 3/3 set default, 3/100 add and subscribe, 3/101 rename
//       (event 3/61 for both), 3/20 delete (event 3/62), 3/24 the board's file from
//       before early access (kept for a board its campaign's rollback took back: ResCode 1 for others)
//   board state: 5/12 get; 3/108 atmosphere, 3/109 mat, 3/110 water, 3/111 north; 3/117 upgraded
//   sectors: 3/106 upload url, 3/107 commit (persist or additive file), 3/113 masks, 3/114 summaries
//   creatures: 3/115 upload url and 3/116 commit of the board's creature file; 3/89 legacy
//       creatures (those of the creature file when a rollback took the board back)
//   unique creatures: 5/1 make unique (event 5/2), 5/0 list, 3/72 delete (event 3/55); updates
//       with their events to the campaign: 4/8 location, 4/10 name, 4/12 stats, 4/14 colours,
//       4/16 hidden, 4/18 torch, 4/20 flying, 4/24 scales, 4/30 emotes (events 4/9 ... 4/31),
//       5/3 link (5/4), 5/13 and 5/15 control given and taken (5/14, 5/16), 3/26 off its board (4/9)
//   bookmarks: 3/127 set a board's, 5/11 list the campaign's, 5/5 set one (event 5/6), 5/7 name
//       and 5/9 link (events 5/8, 5/10), 3/80 delete (event 3/83), 5/17 get one with its campaign
//   published boards: 3/120 publish, 3/121 list own, 3/123 enable, 3/122 delete (events 3/124,
//       3/125 to the publisher), 3/126 import into the campaign (event 3/61)
//   sync: 3/36 upload url, 3/37 download url; chat: 3/102 (event 3/104 to the board);
//       summon: 3/84 (event 3/85 to the campaign)
//   Any other request is logged and left unanswered (the client's request times out and goes to
//   its exception callback); the client calls none of the others.
//
// Rooms: the Photon stand-in's rooms, shared between the programs that reach this server, are a websocket at
//   <server>/rooms (RoomService.cs).
//
// Files: the upload urls handed out are <server>/files/<key>; PUT stores the body (DumberUploader),
//   GET answers it with its Content-Length (DumberDownloader). The MD5 the client gives is kept
//   as the file's checksum.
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

            var store = new Store(url);
            var http = new HttpApi(store);
            var rooms = new RoomService();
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
                _ = Task.Run(() => Serve(ctx, store, http, rooms, cts.Token));
            }
            return 0;
        }

        static async Task Serve(HttpListenerContext ctx, Store store, HttpApi http, RoomService rooms, CancellationToken ct)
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

                if (path == "/rooms" && req.IsWebSocketRequest)
                {
                    await rooms.Serve((await ctx.AcceptWebSocketAsync(null)).WebSocket, ct);
                    return;
                }

                if (path == "/api/ping")
                {
                    Reply(ctx, 200, "pong");
                    return;
                }

                if (path.StartsWith("/files/"))
                {
                    ServeFile(ctx, store, path.Substring("/files/".Length));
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

        /// <summary>
        /// The upload and download urls handed out over the websocket: PUT stores the body under
        /// the key (DumberUploader.S3), GET answers it with its length (DumberDownloader.S3).
        /// </summary>
        static void ServeFile(HttpListenerContext ctx, Store store, string key)
        {
            byte[] data;
            if (ctx.Request.HttpMethod == "PUT")
            {
                var body = new System.IO.MemoryStream();
                ctx.Request.InputStream.CopyTo(body);
                lock (store.Lock)
                    store.Files[key] = body.ToArray();
                Console.WriteLine($"[files] stored {key} ({body.Length} bytes)");
                Reply(ctx, 200, "");
                return;
            }
            lock (store.Lock)
                store.Files.TryGetValue(key, out data);
            if (data == null)
                Reply(ctx, 404, "no such file");
            else
                Reply(ctx, 200, data, "application/octet-stream");
        }

        static void Reply(HttpListenerContext ctx, int status, string text, string contentType = "text/plain") =>
            Reply(ctx, status, System.Text.Encoding.UTF8.GetBytes(text), contentType);

        static void Reply(HttpListenerContext ctx, int status, byte[] bytes, string contentType)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
