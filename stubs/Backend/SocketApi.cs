// Stand-in for the game's server (stubs/Backend): the websocket that BackendSocketClient opens at /api/redeem_session, answering the GarteTro requests and sending their events.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace BackendStandIn
{
    /// <summary>
    /// One connection of a signed-in user. Requests are answered in the order they come; requests
    /// without a campaign or board id act on the campaign and board the connection subscribed to.
    /// The handlers are in CampaignRequests.cs and BoardRequests.cs.
    /// </summary>
    public sealed partial class SocketApi
    {
        readonly Store _store;
        readonly WebSocket _socket;
        readonly User _user;
        readonly SemaphoreSlim _sending = new SemaphoreSlim(1);
        Campaign _campaign;
        Board _board;

        public SocketApi(Store store, WebSocket socket, User user)
        {
            _store = store;
            _socket = socket;
            _user = user;
        }

        public async Task RunAsync(CancellationToken ct)
        {
            lock (_store.Lock)
                _store.Sockets.Add(this);
            var buffer = new byte[64 * 1024];
            var frame = new MemoryStream();
            while (_socket.State == WebSocketState.Open && !ct.IsCancellationRequested)
            {
                WebSocketReceiveResult result;
                try { result = await _socket.ReceiveAsync(buffer, ct); }
                catch (Exception e) when (e is WebSocketException || e is OperationCanceledException) { break; }

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
                }
                frame.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                var data = frame.ToArray();
                frame.SetLength(0);
                if (result.MessageType != WebSocketMessageType.Binary)
                    continue;

                var reply = Handle(data);
                if (reply != null)
                    await Send(reply);
            }
            lock (_store.Lock)
                _store.Sockets.Remove(this);
            Log($"{_user.Alias}: connection closed");
        }

        /// <summary>
        /// One send at a time on the socket: answers and events from other connections share it.
        /// </summary>
        async Task Send(byte[] frame)
        {
            await _sending.WaitAsync();
            try { await _socket.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None); }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException) { }
            finally { _sending.Release(); }
        }

        /// <summary>
        /// A request frame is [209][msg id byte][api byte][int request id][fields]; the heartbeat is
        /// [209][255][255] and gets no answer. The answer is [209][int request id][response fields].
        /// </summary>
        byte[] Handle(byte[] data)
        {
            var r = new WireReader(data);
            if (data.Length < 3 || r.Byte() != WireWriter.HEADER)
            {
                Log("frame without the header byte dropped");
                return null;
            }
            var msg = r.Byte();
            var api = r.Byte();
            if (msg == 255 && api == 255)
                return null;
            var requestId = r.Int();

            var w = new WireWriter().Byte(WireWriter.HEADER).Int(requestId);
            lock (_store.Lock)
            {
                switch (api, msg)
                {
                    case (3, 2): CreateCampaign(r, w); break;
                    case (3, 3): SetDefaultBoard(r, w); break;
                    case (3, 5): RemoveMember(r, w); break;
                    case (3, 6): UpdateMemberRights(r, w); break;
                    case (3, 7): ListMembers(r, w); break;
                    case (3, 11): MarkCampaignDeleted(r, w); break;
                    case (3, 12): UpdateLastPlayed(r, w); break;
                    case (3, 13): CreateInvite(r, w); break;
                    case (3, 15): RevokeInvite(r, w); break;
                    case (3, 17): BoardsSummaries(r, w); break;
                    case (3, 20): MarkBoardDeleted(r, w); break;
                    case (3, 24): BoardGetInfo(r, w); break;
                    case (3, 34): GetInventory(r, w); break;
                    case (3, 35): SetInventory(r, w); break;
                    case (3, 36): SyncUploadUrl(r, w); break;
                    case (3, 37): SyncDownloadUrl(r, w); break;
                    case (3, 46): SubscribeCampaign(r); break;
                    case (3, 47): r.Guid(); _campaign = null; break;
                    case (3, 48): SubscribeBoard(r); break;
                    case (3, 49): r.Guid(); _board = null; break;
                    case (3, 65): RedeemInvite(r, w); break;
                    case (3, 68): ListInvites(r, w); break;
                    case (3, 84): SummonAll(r, w); break;
                    case (3, 86): SetStatNames(r, w); break;
                    case (3, 89): LegacyCreatures(r, w); break;
                    case (3, 94): GetSettings(w); break;
                    case (3, 95): SetLengthUnits(r, w); break;
                    case (3, 100): AddBoard(r, w); break;
                    case (3, 101): UpdateBoardInfo(r, w); break;
                    case (3, 102): SendChat(r, w); break;
                    case (3, 106): SectorUploadUrl(r, w); break;
                    case (3, 107): CommitSector(r, w); break;
                    case (3, 108): SetAtmosphere(r, w); break;
                    case (3, 109): SetBoardMat(r, w); break;
                    case (3, 110): SetWater(r, w); break;
                    case (3, 111): SetNorth(r, w); break;
                    case (3, 113): SectorMasks(r, w); break;
                    case (3, 114): SectorSummaries(r, w); break;
                    case (3, 115): CreaturesUploadUrl(r, w); break;
                    case (3, 116): CommitCreatures(r, w); break;
                    case (3, 117): MarkBoardUpgraded(w); break;
                    case (3, 118): MarkCampaignUpgraded(w); break;
                    case (3, 120): PublishBoard(r, w); break;
                    case (3, 121): ListPublished(w); break;
                    case (3, 122): DeletePublished(r, w); break;
                    case (3, 123): SetPublishedState(r, w); break;
                    case (3, 126): ImportPublished(r, w); break;
                    case (3, 127): SetBookmarks(r, w); break;
                    case (3, 128): RollbackUpgrade(r, w); break;
                    case (3, 130): CampaignList(r, w); break;
                    case (4, 32): UpdateOwnAlias(r, w); break;
                    case (4, 34): UpdateCampaignAlias(r, w); break;
                    case (5, 0): ListUniqueCreatures(w); break;
                    case (5, 1): AddUniqueCreature(r, w); break;
                    case (3, 72): RemoveUniqueCreature(r, w); break;
                    case (3, 26):
                    case (4, 8):
                    case (4, 10):
                    case (4, 12):
                    case (4, 14):
                    case (4, 16):
                    case (4, 18):
                    case (4, 20):
                    case (4, 24):
                    case (4, 30):
                    case (5, 3):
                    case (5, 13):
                    case (5, 15): UpdateUniqueCreature(api, msg, r, w); break;
                    case (3, 80): DeleteBookmark(r, w); break;
                    case (5, 5): SetBookmark(r, w); break;
                    case (5, 7): UpdateBookmark(r, w, true); break;
                    case (5, 9): UpdateBookmark(r, w, false); break;
                    case (5, 11): ListBookmarks(w); break;
                    case (5, 17): GetBookmark(r, w); break;
                    case (5, 12): GetBoardState(r, w); break;
                    default:
                        Log($"{_user.Alias}: no answer for api {api} message {msg} (request {requestId}); the client's request times out");
                        return null;
                }
            }
            return w.ToArray();
        }

        /// <summary>
        /// An event frame: [209][-((api - 3) * 1000 + msg)][fields], as UnpackBroadcastMsgId takes
        /// it apart.
        /// </summary>
        static WireWriter Event(int api, int msg) => new WireWriter().Byte(WireWriter.HEADER).Int(-((api - 3) * 1000 + msg));

        /// <summary>
        /// Sends the event to every connection that matches, this one included.
        /// </summary>
        void Broadcast(WireWriter e, Func<SocketApi, bool> to)
        {
            var frame = e.ToArray();
            foreach (var s in _store.Sockets)
                if (to(s))
                    _ = s.Send(frame);
        }

        void ToCampaign(Campaign c, WireWriter e) => Broadcast(e, s => s._campaign == c);
        void ToBoard(Board b, WireWriter e) => Broadcast(e, s => s._board == b);

        /// <summary>
        /// To the connections of the campaign's members, whether in it or not (their campaign lists).
        /// </summary>
        void ToMembers(Campaign c, WireWriter e) => Broadcast(e, s => c.Member(s._user.Id) != null);

        static void Log(string s) => Console.WriteLine("[ws] " + s);
    }
}
