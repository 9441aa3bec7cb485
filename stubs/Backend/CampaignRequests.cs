// Stand-in for the game's server (stubs/Backend): the campaign requests of the websocket (campaigns, members, invites, settings, bookmarks), fields in the order of the GarteTro types.
using System;
using System.Collections.Generic;

namespace BackendStandIn
{
    public sealed partial class SocketApi
    {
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
        /// The campaign if it exists and the user is a member (with GM rights when gm is set).
        /// </summary>
        Campaign Find(Guid campaignId, bool gm = false)
        {
            if (!_store.Campaigns.TryGetValue(campaignId, out var c))
                return null;
            var m = c.Member(_user.Id);
            return m != null && (m.CanGm || !gm) ? c : null;
        }

        /// <summary>
        /// Api3CampaignSetDefaultBoardRequest: BoardId, CampaignId, SessionId. Response: ResCode.
        /// </summary>
        void SetDefaultBoard(WireReader r, WireWriter w)
        {
            var boardId = r.Guid();
            var c = Find(r.Guid(), true);
            r.Guid();
            var ok = c != null && c.Boards.Exists(b => b.Id == boardId);
            if (ok)
                c.DefaultBoardId = boardId;
            w.Int(ok ? 0 : 1);
        }

        /// <summary>
        /// Api3CampaignRemoveMemberRequest: CampaignId, SessionId, UserId. Response: ResCode (0 ok,
        /// 1 not allowed). A member may leave; a GM may remove others, never the owner.
        /// Event Api3CampaignMemberRemoved (3/60): UserId.
        /// </summary>
        void RemoveMember(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            r.Guid();
            var userId = r.Guid();
            var m = c?.Member(userId);
            var ok = m != null && userId != c.OwnerId && (userId == _user.Id || c.Member(_user.Id).CanGm);
            w.Int(ok ? 0 : 1);
            if (!ok)
                return;
            ToCampaign(c, Event(3, 60).Guid(userId));
            c.Members.Remove(m);
        }

        /// <summary>
        /// Api3CampaignUpdateMemberRightsRequest: CampaignId, CanGm, CanInvite, CanPlay, CanPromote,
        /// SessionId, UserId. Response: ResCode (1 the user may not change rights, 2 not a member
        /// or the owner, as RightsFailureReason reads them).
        /// Event Api3MemberRightsUpdated2 (3/66): CanGm, CanInvite, CanPlay, CanPromote, IsOwner, UserId.
        /// </summary>
        void UpdateMemberRights(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid(), true);
            var rights = new Member { CanGm = r.Bool(), CanInvite = r.Bool(), CanPlay = r.Bool(), CanPromote = r.Bool() };
            r.Guid();
            var userId = r.Guid();
            var m = c?.Member(userId);
            if (c == null || m == null || userId == c.OwnerId)
            {
                w.Int(c == null ? 1 : 2);
                return;
            }
            (m.CanGm, m.CanInvite, m.CanPlay, m.CanPromote) = (rights.CanGm, rights.CanInvite, rights.CanPlay, rights.CanPromote);
            w.Int(0);
            ToCampaign(c, Event(3, 66).Bool(m.CanGm).Bool(m.CanInvite).Bool(m.CanPlay).Bool(m.CanPromote).Bool(false).Guid(userId));
        }

        /// <summary>
        /// Api3CampaignListMembersRequest: CampaignId, SessionId. Response: Members
        /// (Api3CampaignMember: Alias, CanGm, CanInvite, CanPlay, CanPromote, IsOwner, UserGuid),
        /// Reason, Success.
        /// </summary>
        void ListMembers(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            r.Guid();
            w.Records(c?.Members, (w, m) => w
                .String(_store.Users.TryGetValue(m.UserId, out var u) ? u.Alias : null)
                .Bool(m.CanGm).Bool(m.CanInvite).Bool(m.CanPlay).Bool(m.CanPromote)
                .Bool(m.UserId == c.OwnerId)
                .Guid(m.UserId));
            w.String(c == null ? "No such campaign" : "").Bool(c != null);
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
        /// Last played is the user's own (null in the campaign infos until they have played).
        /// </summary>
        void UpdateLastPlayed(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            r.Guid();
            if (c != null)
                c.Member(_user.Id).LastPlayed = DateTime.UtcNow;
            w.String(c != null ? "" : "No such campaign").Bool(c != null);
        }

        /// <summary>
        /// Api3CampaignCreateInviteRequest: CampaignId, SessionId. Response: Invite, ResCode (1 the
        /// user may not invite). Event Api3CampaignInviteAdded (3/57): InviteCode.
        /// </summary>
        void CreateInvite(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            r.Guid();
            if (c == null || !c.Member(_user.Id).CanInvite)
            {
                w.String(null).Int(1);
                return;
            }
            var invite = new Invite { Code = Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant(), CampaignId = c.Id, Expiry = DateTime.UtcNow + Store.InviteLifetime };
            _store.Invites.Add(invite.Code, invite);
            w.String(invite.Code).Int(0);
            ToCampaign(c, Event(3, 57).String(invite.Code));
        }

        /// <summary>
        /// Api3CampaignRevokeInviteRequest: Invite, SessionId. Response: ResCode (1 no such code, 2
        /// the user may not invite in its campaign). Event Api3CampaignInviteRemoved (3/58): InviteCode.
        /// </summary>
        void RevokeInvite(WireReader r, WireWriter w)
        {
            var code = r.String();
            r.Guid();
            if (code == null || !_store.Invites.TryGetValue(code, out var invite))
            {
                w.Int(1);
                return;
            }
            var c = Find(invite.CampaignId);
            if (c == null || !c.Member(_user.Id).CanInvite)
            {
                w.Int(2);
                return;
            }
            _store.Invites.Remove(code);
            w.Int(0);
            ToCampaign(c, Event(3, 58).String(code));
        }

        /// <summary>
        /// Api3CampaignRedeemInvite2Request: Invite, SessionId. Response: Campaign (a list of
        /// Api3RedeemedInvite), ResCode (2 invite code invalid). The user joins as a player.
        /// Event Api3CampaignMemberAdded (3/59): Alias, CanGm, CanInvite, CanPromote, IsOwner, UserId.
        /// </summary>
        void RedeemInvite(WireReader r, WireWriter w)
        {
            var code = r.String();
            r.Guid();
            if (code == null || !_store.Invites.TryGetValue(code, out var invite) || invite.Expiry < DateTime.UtcNow
                || !_store.Campaigns.TryGetValue(invite.CampaignId, out var c))
            {
                w.Records<Campaign>(null, null).Int(2);
                return;
            }
            var m = c.Member(_user.Id);
            if (m == null)
            {
                m = new Member { UserId = _user.Id, CanPlay = true };
                c.Members.Add(m);
                ToCampaign(c, Event(3, 59).String(_user.Alias).Bool(m.CanGm).Bool(m.CanInvite).Bool(m.CanPromote).Bool(false).Guid(_user.Id));
            }
            Log($"{_user.Alias}: joined campaign \"{c.Alias}\" with invite {code}");
            w.Records(new List<Campaign> { c }, (w, c) => w
                .String(c.Alias).Guid(c.Id)
                .Bool(m.CanGm).Bool(m.CanInvite).Bool(m.CanPromote)
                .String(c.Description)
                .Bool(c.OwnerId == _user.Id)
                .String(m.LastPlayed?.ToString("O"))
                .Strings(new[] { c.OwnerId.ToString("D") })
                .String(c.Region)
                .Int(c.Version));
            w.Int(0);
        }

        /// <summary>
        /// Api3CampaignListInvites2Request: CampaignId. Response: Invites (Api3InviteItem: Code,
        /// ExpiryDatetime), ResCode. Expired codes are left out.
        /// </summary>
        void ListInvites(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            var invites = new List<Invite>();
            foreach (var i in _store.Invites.Values)
                if (c != null && i.CampaignId == c.Id && i.Expiry > DateTime.UtcNow)
                    invites.Add(i);
            w.Records(invites, (w, i) => w.String(i.Code).String(i.Expiry.ToString("O"))).Int(c != null ? 0 : 1);
        }

        /// <summary>
        /// Api3CampaignGetInventoryRequest: CampaignId, SessionId. Response: Inventory, ResCode (1
        /// none stored yet).
        /// </summary>
        void GetInventory(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            r.Guid();
            w.String(c?.Inventory).Int(c?.Inventory != null ? 0 : 1);
        }

        /// <summary>
        /// Api3CampaignSetInventoryRequest: CampaignId, Inventory, SessionId. Response: ResCode.
        /// </summary>
        void SetInventory(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid(), true);
            var inventory = r.String();
            r.Guid();
            if (c != null)
                c.Inventory = inventory;
            w.Int(c != null ? 0 : 1);
        }

        /// <summary>
        /// Api3SubscribeToCampaignEventsRequest: CampaignId. The response has no fields.
        /// </summary>
        void SubscribeCampaign(WireReader r)
        {
            _campaign = Find(r.Guid());
        }

        /// <summary>
        /// Api3SummonAllOnlinePlayersRequest: BoardId, ForceLocation, HidePlaneHeight, Position,
        /// Rotation, SummonerId, Tilt, Zoom. Response: ResCode (1 not a GM). Event
        /// Api3SummonsToBoardPosition (3/85) with the same fields to the campaign.
        /// </summary>
        void SummonAll(WireReader r, WireWriter w)
        {
            var e = Event(3, 85).Guid(r.Guid()).Bool(r.Bool()).Float(r.Float()).Array(r.Array<float>())
                .Float(r.Float()).Guid(r.Guid()).Float(r.Float()).Float(r.Float());
            var ok = _campaign != null && _campaign.Member(_user.Id).CanGm;
            w.Int(ok ? 0 : 1);
            if (ok)
                ToCampaign(_campaign, e);
        }

        /// <summary>
        /// Api3CreatureStatNamesSetRequest: StatNames. Response: ResCode. Event
        /// Api3CreatureStatNamesWereSet (3/87): StatNames.
        /// </summary>
        void SetStatNames(WireReader r, WireWriter w)
        {
            var names = r.Strings();
            if (_campaign == null)
            {
                w.Int(1);
                return;
            }
            _campaign.StatNames = names;
            w.Int(0);
            ToCampaign(_campaign, Event(3, 87).Strings(names));
        }

        /// <summary>
        /// Api3LengthUnitsSetRequest: UnitNames, UnitSizes. Response: ResCode. Event
        /// Api3LengthUnitsWereSet (3/96): UnitNames, UnitSizes.
        /// </summary>
        void SetLengthUnits(WireReader r, WireWriter w)
        {
            var names = r.Strings();
            var sizes = r.Array<float>();
            if (_campaign == null)
            {
                w.Int(1);
                return;
            }
            (_campaign.UnitNames, _campaign.UnitSizes) = (names, sizes);
            w.Int(0);
            ToCampaign(_campaign, Event(3, 96).Strings(names).Array(sizes));
        }

        /// <summary>
        /// Api3CampaignSettingsGet2Request: no fields. Response: LengthUnitNames, LengthUnitSizes,
        /// ResCode, SnapToGridDefault, StatNames; null names and sizes until set (the client's
        /// defaults). No request sets the snap default, so it stays off.
        /// </summary>
        void GetSettings(WireWriter w)
        {
            var c = _campaign;
            w.Strings(c?.UnitNames).Array(c?.UnitSizes).Int(c != null ? 0 : 1).Bool(false).Strings(c?.StatNames);
        }

        /// <summary>
        /// Api3MarkCampaignUpgradedForEarlyAccessRequest: no fields. Response: ResCode. Event
        /// Api3CampaignUpgradedForEarlyAccess (3/119): CampaignId, to the members.
        /// </summary>
        void MarkCampaignUpgraded(WireWriter w)
        {
            var c = _campaign;
            if (c != null && c.OwnerId == _user.Id)
            {
                c.Version = Store.CURRENT_VERSION;
                ToMembers(c, Event(3, 119).Guid(c.Id));
            }
            w.Int(c != null && c.OwnerId == _user.Id ? 0 : 1);
        }

        /// <summary>
        /// Api3RollbackEarlyAccessCampaignUpgradeRequest: CampaignId. Response: ResCode. The
        /// campaign and its boards go back to version 0, each board to its file from before early
        /// access (one made from the board when it has none, its creature file's creatures its
        /// creatures from then). Event
        /// Api3CampaignDowngradedFromEarlyAccess (3/129): CampaignId, to the members.
        /// </summary>
        void RollbackUpgrade(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            var ok = c != null && c.OwnerId == _user.Id;
            if (ok)
            {
                c.Version = 0;
                foreach (var b in c.Boards)
                {
                    b.Version = 0;
                    if (b.OldFormatFile != null)
                        continue;
                    b.OldFormatFile = new FileRef { Key = Guid.NewGuid().ToString("N") };
                    _store.Files[b.OldFormatFile.Key] = b.OldFormat();
                    b.LegacyCreatures = b.Creatures == null ? null : LegacyCreature.ReadFile(_store.Files[b.Creatures.Key]);
                }
                ToMembers(c, Event(3, 129).Guid(c.Id));
            }
            w.Int(ok ? 0 : 1);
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
        /// Api4UpdateCampaignAliasRequest: CampaignId, NewAlias. Response: ResCode (1 not the
        /// owner). Event Api4CampaignAliasUpdated (4/35): CampaignId, NewAlias.
        /// </summary>
        void UpdateCampaignAlias(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            var alias = r.String();
            var ok = c != null && c.OwnerId == _user.Id;
            w.Int(ok ? 0 : 1);
            if (!ok)
                return;
            c.Alias = alias;
            ToCampaign(c, Event(4, 35).Guid(c.Id).String(alias));
        }

        /// <summary>
        /// Api5BookmarkListCurrentCampaignRequest: no fields. Response: Bookmarks (Api5Bookmark:
        /// Alias, BoardId, Description, Height, Id, Link, Position), ResCode.
        /// </summary>
        void ListBookmarks(WireWriter w)
        {
            w.Records(_campaign?.Bookmarks, WriteBookmark);
            w.Int(_campaign != null ? 0 : 1);
        }

        static void WriteBookmark(WireWriter w, Bookmark b) => w
            .String(b.Alias).Guid(b.BoardId).String(b.Description).Float(b.Height).Guid(b.Id).String(b.Link)
            .Float(b.X).Float(b.Y).Float(b.Z);

        /// <summary>
        /// Api5BookmarkSetRequest: Bookmark (an Api5Bookmark record). Response: ResCode (1 outside
        /// a campaign). The bookmark is added or replaced by id; event Api5BookmarkWasSet (5/6): Bookmark.
        /// </summary>
        void SetBookmark(WireReader r, WireWriter w)
        {
            if (_campaign == null || !r.Present())
            {
                w.Int(1);
                return;
            }
            var b = new Bookmark { Alias = r.String(), BoardId = r.Guid(), Description = r.String(), Height = r.Float(), Id = r.Guid(), Link = r.String(), X = r.Float(), Y = r.Float(), Z = r.Float() };
            _campaign.Bookmarks.RemoveAll(o => o.Id == b.Id);
            _campaign.Bookmarks.Add(b);
            w.Int(0);
            ToCampaign(_campaign, Event(5, 6).Record(b, WriteBookmark));
        }

        /// <summary>
        /// Api5BookmarkUpdateNameRequest (5/7) and Api5BookmarkUpdateLinkRequest (5/9): BookmarkId,
        /// Name or Link. Response: ResCode (1 no such bookmark). Event 5/8 or 5/10: BookmarkId, the text.
        /// </summary>
        void UpdateBookmark(WireReader r, WireWriter w, bool name)
        {
            var id = r.Guid();
            var text = r.String();
            var b = _campaign?.Bookmarks.Find(o => o.Id == id);
            w.Int(b != null ? 0 : 1);
            if (b == null)
                return;
            if (name)
                b.Alias = text;
            else
                b.Link = text;
            ToCampaign(_campaign, Event(5, name ? 8 : 10).Guid(id).String(text));
        }

        /// <summary>
        /// Api3BookmarkDeleteRequest (3/80): BookmarkId. Response: ResCode (1 no such bookmark).
        /// Event Api3BookmarkWasDeleted (3/83): BookmarkId.
        /// </summary>
        void DeleteBookmark(WireReader r, WireWriter w)
        {
            var id = r.Guid();
            var removed = _campaign != null && _campaign.Bookmarks.RemoveAll(o => o.Id == id) > 0;
            w.Int(removed ? 0 : 1);
            if (removed)
                ToCampaign(_campaign, Event(3, 83).Guid(id));
        }

        /// <summary>
        /// Api5BookmarkGetRequest (5/17): BookmarkId. Response: Bookmark, CampaignInfo (Api5CampaignInfo
        /// of the campaign holding it, for this user), ResCode (1 not in a campaign the user is in).
        /// </summary>
        void GetBookmark(WireReader r, WireWriter w)
        {
            var id = r.Guid();
            foreach (var c in _store.Campaigns.Values)
            {
                var b = c.Bookmarks.Find(o => o.Id == id);
                if (b == null || c.Member(_user.Id) == null)
                    continue;
                w.Record(b, WriteBookmark).Record(c, WriteCampaignInfo5).Int(0);
                return;
            }
            w.Record<Bookmark>(null, null).Record<Campaign>(null, null).Int(1);
        }

        /// <summary>
        /// Api5CampaignInfo, in its field order.
        /// </summary>
        void WriteCampaignInfo5(WireWriter w, Campaign c)
        {
            var m = c.Member(_user.Id);
            w.String(c.Alias).Guid(c.Id).Bool(m.CanGm).Bool(m.CanInvite).Bool(m.CanPromote)
             .Bool(false)                // CreatedBeforeEarlyAccess
             .Guid(c.DefaultBoardId).String(c.Description).Bool(c.OwnerId == _user.Id)
             .String(m.LastPlayed?.ToString("O")).Strings(new[] { c.OwnerId.ToString("D") })
             .String(c.Region).Int(c.Version);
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
                if (c.Member(_user.Id) != null)
                    campaigns.Add(c);
            w.Records(campaigns, WriteCampaignInfo2).Int(0);
        }

        /// <summary>
        /// Api3CampaignInfo2, in its field order.
        /// </summary>
        void WriteCampaignInfo2(WireWriter w, Campaign c)
        {
            var m = c.Member(_user.Id);
            var defaultBoard = c.Boards.Find(b => b.Id == c.DefaultBoardId);
            w.String(c.Alias)
             .Guid(c.Id)
             .Bool(m.CanGm)
             .Bool(m.CanInvite)
             .Bool(m.CanPromote)
             .Bool(false)                // CreatedBeforeEarlyAccess
             .String(defaultBoard?.Alias)
             .String(defaultBoard?.Description)
             .Guid(c.DefaultBoardId)
             .String(c.Description)
             .Bool(c.OwnerId == _user.Id)
             .String(m.LastPlayed?.ToString("O"))
             .Strings(new[] { c.OwnerId.ToString("D") })
             .String(c.Region)
             .Int(c.Version);
        }
    }
}
