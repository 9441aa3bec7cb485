// Stand-in for the realtime relay's rooms (stubs/Backend): the rooms that the Photon stand-in (stubs/Plugins/Photon) of
// each program joins over a websocket at <server>/rooms, so that players of several programs share one room. It keeps the
// rooms by name with their players in join order (the first is the master client, the next in line when it leaves),
// their properties, and the events buffered for players who join later, and passes the events on as they come; what
// an event carries (RPCs, instantiations, view data) is the clients' and is not read here.
//
// Frames, binary, written with BinaryWriter (strings length-prefixed, byte arrays as an int32 length and the bytes):
//   to the service   [1 join][room][user id][nick name][properties]   [2 leave]
//                    [3 event][target: 0 others, 1 all, 2 master, 3 one player][actor][cache: 0 none, 1 add,
//                        2 drop the view's events][view id][content]   [4 properties][all][changed]
//   from it          [1 joined][actor][master][count]([actor][user id][nick name][properties])...   then the buffered
//                        events   [2 player joined][actor][user id][nick name][properties]   [3 player left][actor][master]
//                    [4 event][sender][content]   [5 properties][actor][changed]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace BackendStandIn
{
    public sealed class RoomService
    {
        sealed class Room
        {
            public string Name;
            public int NextActor = 1;
            public readonly List<Player> Players = new List<Player>();
            public readonly List<(int Sender, int ViewId, byte[] Frame)> Cache = new List<(int, int, byte[])>();
        }

        /// <summary>One websocket: the player it is in its room, and its frames going out in order.</summary>
        sealed class Player
        {
            public Room Room;
            public int Actor;
            public string UserId, NickName;
            public byte[] Properties;
            public readonly Channel<byte[]> Out = Channel.CreateUnbounded<byte[]>();
        }

        readonly object _lock = new object();
        readonly Dictionary<string, Room> _rooms = new Dictionary<string, Room>();

        public async Task Serve(WebSocket socket, CancellationToken ct)
        {
            var player = new Player();
            Task sending = Pump(socket, player);
            var buffer = new byte[64 * 1024];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open && !ct.IsCancellationRequested)
                {
                    var result = await socket.ReceiveAsync(buffer, ct);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    var reader = new BinaryReader(new MemoryStream(message.ToArray()), Encoding.UTF8);
                    message.SetLength(0);
                    lock (_lock) Handle(player, reader);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
            }
            lock (_lock) Leave(player);
            player.Out.Writer.TryComplete();
            await sending;
            if (socket.State == WebSocketState.CloseReceived)
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }

        static async Task Pump(WebSocket socket, Player player)
        {
            await foreach (var frame in player.Out.Reader.ReadAllAsync())
            {
                try { await socket.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None); }
                catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException) { }
            }
        }

        void Handle(Player player, BinaryReader r)
        {
            switch (r.ReadByte())
            {
                case 1:
                    Join(player, r.ReadString(), r.ReadString(), r.ReadString(), Bytes(r));
                    break;
                case 2:
                    Leave(player);
                    break;
                case 3:
                    if (player.Room != null)
                        Event(player, r.ReadByte(), r.ReadInt32(), r.ReadByte(), r.ReadInt32(), Bytes(r));
                    break;
                case 4:
                    player.Properties = Bytes(r);
                    var changed = Bytes(r);
                    if (player.Room != null)
                        ToOthers(player, Frame(5, w => { w.Write(player.Actor); Write(w, changed); }));
                    break;
            }
        }

        void Join(Player player, string roomName, string userId, string nickName, byte[] properties)
        {
            Leave(player);
            if (!_rooms.TryGetValue(roomName, out var room))
                _rooms.Add(roomName, room = new Room { Name = roomName });
            (player.Room, player.Actor, player.UserId, player.NickName, player.Properties) = (room, room.NextActor++, userId, nickName, properties);
            room.Players.Add(player);
            var others = room.Players.FindAll(p => p != player);
            player.Out.Writer.TryWrite(Frame(1, w =>
            {
                w.Write(player.Actor);
                w.Write(room.Players[0].Actor);
                w.Write(others.Count);
                foreach (var p in others)
                    WritePlayer(w, p);
            }));
            ToOthers(player, Frame(2, w => WritePlayer(w, player)));
            foreach (var cached in room.Cache)
                player.Out.Writer.TryWrite(cached.Frame);
            Log($"{nickName} joined room {roomName} as player {player.Actor} ({room.Players.Count} in it, master {room.Players[0].Actor})");
        }

        /// <summary>Out of the room: its buffered events go, and the next in line is master if it was.</summary>
        void Leave(Player player)
        {
            var room = player.Room;
            if (room == null)
                return;
            player.Room = null;
            room.Players.Remove(player);
            room.Cache.RemoveAll(c => c.Sender == player.Actor);
            Log($"{player.NickName} (player {player.Actor}) left room {room.Name}");
            if (room.Players.Count == 0)
            {
                _rooms.Remove(room.Name);
                return;
            }
            var frame = Frame(3, w => { w.Write(player.Actor); w.Write(room.Players[0].Actor); });
            foreach (var p in room.Players)
                p.Out.Writer.TryWrite(frame);
        }

        void Event(Player sender, byte target, int actor, byte cache, int viewId, byte[] content)
        {
            var room = sender.Room;
            var frame = Frame(4, w => { w.Write(sender.Actor); Write(w, content); });
            if (cache == 1)
                room.Cache.Add((sender.Actor, viewId, frame));
            else if (cache == 2)
                room.Cache.RemoveAll(c => c.ViewId == viewId);
            foreach (var p in room.Players)
            {
                bool to = target switch
                {
                    0 => p != sender,
                    1 => true,
                    2 => p == room.Players[0],
                    _ => p.Actor == actor,
                };
                if (to)
                    p.Out.Writer.TryWrite(frame);
            }
        }

        static void ToOthers(Player player, byte[] frame)
        {
            foreach (var p in player.Room.Players)
                if (p != player)
                    p.Out.Writer.TryWrite(frame);
        }

        static void WritePlayer(BinaryWriter w, Player p)
        {
            w.Write(p.Actor);
            w.Write(p.UserId);
            w.Write(p.NickName);
            Write(w, p.Properties);
        }

        static byte[] Frame(byte kind, Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                w.Write(kind);
                write(w);
            }
            return stream.ToArray();
        }

        static void Write(BinaryWriter w, byte[] bytes)
        {
            w.Write(bytes.Length);
            w.Write(bytes);
        }

        static byte[] Bytes(BinaryReader r) => r.ReadBytes(r.ReadInt32());

        static void Log(string s) => Console.WriteLine("[rooms] " + s);
    }
}
