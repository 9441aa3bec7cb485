// Stand-in for the game's server (stubs/Backend): the websocket that BackendSocketClient opens at /api/redeem_session, answering the GarteTro requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace BackendStandIn
{
    /// <summary>
    /// One connection of a signed-in user. Requests are answered in the order they come.
    /// </summary>
    public sealed class SocketApi
    {
        /// <summary>
        /// Campaigns and boards made here are current; CampaignUpgrader takes version 0 as a board
        /// from before early access that still needs upgrading.
        /// </summary>
        const int CURRENT_VERSION = 1;

        readonly Store _store;
        readonly WebSocket _socket;
        readonly User _user;

        public SocketApi(Store store, WebSocket socket, User user)
        {
            _store = store;
            _socket = socket;
            _user = user;
        }

        public async Task RunAsync(CancellationToken ct)
        {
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
                    await _socket.SendAsync(reply, WebSocketMessageType.Binary, true, ct);
            }
            Log($"{_user.Alias}: connection closed");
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
                    case (3, 5): RemoveMember(r, w); break;
                    case (3, 11): MarkCampaignDeleted(r, w); break;
                    case (3, 12): UpdateLastPlayed(r, w); break;
                    case (3, 46): // subscribe to campaign events
                    case (3, 47): // unsubscribe from campaign events
                    case (3, 48): // subscribe to board events
                    case (3, 49): // unsubscribe from board events
                        r.Guid();
                        break;
                    case (3, 130): CampaignList(r, w); break;
                    case (4, 32): UpdateOwnAlias(r, w); break;
                    default:
                        Log($"{_user.Alias}: no answer for api {api} message {msg} (request {requestId}); the client's request times out");
                        return null;
                }
            }
            return w.ToArray();
        }

        /// <summary>
        /// Api3CreateCampaignRequest: Name, Region, SessionId. Api3CreateCampaignResponse:
        /// CampaignGuid, ResCode (0 is ok). The campaign gets its default board.
        /// </summary>
        void CreateCampaign(WireReader r, WireWriter w)
        {
            var name = r.String();
            var region = r.String();
            r.Guid();
            var campaign = _store.CreateCampaign(_user, name, region);
            Log($"{_user.Alias}: created campaign \"{name}\" {campaign.Id}");
            w.Guid(campaign.Id).Int(0);
        }

        /// <summary>
        /// Api3CampaignRemoveMemberRequest: CampaignId, SessionId, UserId. Response: ResCode (0 ok,
        /// 1 no such campaign or member).
        /// </summary>
        void RemoveMember(WireReader r, WireWriter w)
        {
            var campaignId = r.Guid();
            r.Guid();
            var userId = r.Guid();
            var ok = _store.Campaigns.TryGetValue(campaignId, out var c) && c.Members.Remove(userId);
            w.Int(ok ? 0 : 1);
        }

        /// <summary>
        /// Api3CampaignMarkDeletedRequest: CampaignId, SessionId. Response: ResCode (0 ok, 1 no such
        /// campaign or not its owner).
        /// </summary>
        void MarkCampaignDeleted(WireReader r, WireWriter w)
        {
            var campaignId = r.Guid();
            r.Guid();
            var ok = _store.Campaigns.TryGetValue(campaignId, out var c) && c.OwnerId == _user.Id;
            if (ok)
            {
                _store.Campaigns.Remove(campaignId);
                Log($"{_user.Alias}: deleted campaign \"{c.Alias}\"");
            }
            w.Int(ok ? 0 : 1);
        }

        /// <summary>
        /// Api3CampaignUpdateLastPlayedRequest: CampaignId, SessionId. Response: Reason, Success.
        /// </summary>
        void UpdateLastPlayed(WireReader r, WireWriter w)
        {
            var campaignId = r.Guid();
            r.Guid();
            var ok = _store.Campaigns.TryGetValue(campaignId, out var c);
            if (ok)
                c.LastPlayed = DateTime.UtcNow;
            w.String(ok ? "" : "No such campaign").Bool(ok);
        }

        /// <summary>
        /// Api4UpdateOwnUserAliasRequest: NewAlias. Response: ResCode.
        /// </summary>
        void UpdateOwnAlias(WireReader r, WireWriter w)
        {
            _user.Alias = r.String();
            w.Int(0);
        }

        /// <summary>
        /// Api3CampaignList3Request: SessionId. Api3CampaignList3Response: the user's campaigns as
        /// Api3CampaignInfo2 records, then ResCode.
        /// </summary>
        void CampaignList(WireReader r, WireWriter w)
        {
            r.Guid();
            var campaigns = new List<Campaign>();
            foreach (var c in _store.Campaigns.Values)
                if (c.Members.Contains(_user.Id))
                    campaigns.Add(c);
            w.Records(campaigns, WriteCampaignInfo2).Int(0);
        }

        /// <summary>
        /// Api3CampaignInfo2, in its field order.
        /// </summary>
        void WriteCampaignInfo2(WireWriter w, Campaign c)
        {
            var isOwner = c.OwnerId == _user.Id;
            var defaultBoard = c.Boards.Find(b => b.Id == c.DefaultBoardId);
            var owners = new List<string> { c.OwnerId.ToString("D") };
            w.String(c.Alias)
             .Guid(c.Id)
             .Bool(isOwner)              // CanGm
             .Bool(isOwner)              // CanInvite
             .Bool(isOwner)              // CanPromote
             .Bool(false)                // CreatedBeforeEarlyAccess
             .String(defaultBoard?.Alias)
             .String(defaultBoard?.Description)
             .Guid(c.DefaultBoardId)
             .String(c.Description)
             .Bool(isOwner)
             .String(c.LastPlayed.ToString("O"))
             .Strings(owners)
             .String(c.Region)
             .Int(CURRENT_VERSION);
        }

        static void Log(string s) => Console.WriteLine("[ws] " + s);
    }
}
