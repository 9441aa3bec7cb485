// Stand-in for the game's server (stubs/Backend): the board requests of the websocket (boards, board state, sectors, creature files, published boards, chat), fields in the order of the GarteTro types.
using System;
using System.Collections.Generic;

namespace BackendStandIn
{
    public sealed partial class SocketApi
    {
        /// <summary>
        /// The board if it exists in a campaign the user is a member of.
        /// </summary>
        Board FindBoard(Guid boardId)
        {
            var b = _store.FindBoard(boardId);
            return b != null && Find(b.CampaignId) != null ? b : null;
        }

        /// <summary>
        /// Event Api3CampaignBoardUpdated (3/61): Alias, BoardId, Description.
        /// </summary>
        void BoardUpdated(Campaign c, Board b) => ToCampaign(c, Event(3, 61).String(b.Alias).Guid(b.Id).String(b.Description));

        /// <summary>
        /// Api3CampaignBoardsSummariesRequest: CampaignId, SessionId. Response: Boards
        /// (Api3BoardSummary: Alias, BoardGuid, Checksum, Description, FileName, Version),
        /// DefaultBoardId, Reason, Success. Checksum and FileName name a board file from before
        /// early access; left empty (the client takes that file's url from BoardGetInfo).
        /// </summary>
        void BoardsSummaries(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            r.Guid();
            w.Records(c?.Boards, (w, b) => w.String(b.Alias).Guid(b.Id).String(null).String(b.Description).String(null).Int(b.Version));
            w.Guid(c?.DefaultBoardId ?? Guid.Empty).String(c == null ? "No such campaign" : "").Bool(c != null);
        }

        /// <summary>
        /// Api3BoardMarkDeletedRequest: BoardId, CampaignId, SessionId. Response: ResCode (1 not a
        /// GM of the campaign or no such board). Event Api3CampaignBoardRemoved (3/62): BoardId. The
        /// default board deleted, one of those left becomes the default.
        /// </summary>
        void MarkBoardDeleted(WireReader r, WireWriter w)
        {
            var boardId = r.Guid();
            var c = Find(r.Guid(), true);
            r.Guid();
            var removed = c != null && c.Boards.RemoveAll(b => b.Id == boardId) > 0;
            w.Int(removed ? 0 : 1);
            if (!removed)
                return;
            if (c.DefaultBoardId == boardId)
                c.DefaultBoardId = c.Boards.Count > 0 ? c.Boards[0].Id : Guid.Empty;
            ToCampaign(c, Event(3, 62).Guid(boardId));
        }

        /// <summary>
        /// Api3BoardGetInfoRequest: BoardId, CampaignId, SessionId. Response: BoardUrl, ResCode.
        /// The url is that of the board's file from before early access (ResCode 1 for a board
        /// without one).
        /// </summary>
        void BoardGetInfo(WireReader r, WireWriter w)
        {
            var file = FindBoard(r.Guid())?.OldFormatFile;
            r.Guid();
            r.Guid();
            w.String(file == null ? null : _store.FilesUrl + file.Key).Int(file == null ? 1 : 0);
        }

        /// <summary>
        /// Api3BoardListLegacyNonuniqueCreaturesRequest: BoardId. Response: Creatures
        /// (Api3NonUniqueCreature), ResCode. These are a pre-early-access board's creatures: those a
        /// rollback took from its creature file (none for a board never taken back).
        /// </summary>
        void LegacyCreatures(WireReader r, WireWriter w)
        {
            var b = FindBoard(r.Guid());
            w.Records(b == null ? null : (IReadOnlyList<LegacyCreature>)b.LegacyCreatures ?? Array.Empty<LegacyCreature>(), LegacyCreature.Write).Int(b != null ? 0 : 1);
        }

        /// <summary>
        /// Api3SyncBoardGetUploadUrlRequest: CampaignId, Checksum, SessionId. Response: Reason,
        /// Success, SyncId, Url. The upload is complete when the file is PUT; the sync id is its key.
        /// </summary>
        void SyncUploadUrl(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            r.Guid();
            r.Guid();
            var key = c == null ? null : Guid.NewGuid().ToString("N");
            w.String(c == null ? "No such campaign" : "").Bool(c != null).String(key).String(key == null ? null : _store.FilesUrl + key);
        }

        /// <summary>
        /// Api3SyncBoardGetDownloadUrlRequest: CampaignId, SessionId, SyncId. Response: Reason,
        /// Success, Url.
        /// </summary>
        void SyncDownloadUrl(WireReader r, WireWriter w)
        {
            var c = Find(r.Guid());
            r.Guid();
            var key = r.String();
            var ok = c != null && key != null && _store.Files.ContainsKey(key);
            w.String(ok ? "" : "No such sync").Bool(ok).String(ok ? _store.FilesUrl + key : null);
        }

        /// <summary>
        /// Api3SubscribeToBoardEventsRequest: BoardId. The response has no fields.
        /// </summary>
        void SubscribeBoard(WireReader r)
        {
            _board = FindBoard(r.Guid());
        }

        /// <summary>
        /// Api3BoardAddNewAndSubscribeRequest: MakeDefault, Name. Response: BoardId, ResCode (1 not
        /// a GM of the subscribed campaign). The connection subscribes to the new board.
        /// </summary>
        void AddBoard(WireReader r, WireWriter w)
        {
            var makeDefault = r.Bool();
            var name = r.String();
            var c = _campaign == null ? null : Find(_campaign.Id, true);
            if (c == null)
            {
                w.Guid(Guid.Empty).Int(1);
                return;
            }
            var b = new Board { Id = Guid.NewGuid(), CampaignId = c.Id, Alias = name, Description = "" };
            c.Boards.Add(b);
            if (makeDefault)
                c.DefaultBoardId = b.Id;
            _board = b;
            Log($"{_user.Alias}: created board \"{name}\" in \"{c.Alias}\"");
            w.Guid(b.Id).Int(0);
            BoardUpdated(c, b);
        }

        /// <summary>
        /// Api3BoardUpdateInfoRequest: Alias, BoardId, Description. Response: ResCode.
        /// </summary>
        void UpdateBoardInfo(WireReader r, WireWriter w)
        {
            var alias = r.String();
            var b = FindBoard(r.Guid());
            var description = r.String();
            w.Int(b != null ? 0 : 1);
            if (b == null)
                return;
            (b.Alias, b.Description) = (alias, description);
            BoardUpdated(_store.Campaigns[b.CampaignId], b);
        }

        /// <summary>
        /// Api3SendChatMessageRequest: Attachments, Body, Target. Response: ResCode. Event
        /// Api3ChatMessage (3/104): Attachments, Board, Body, Sender (user id), Target, to the
        /// connections on the sender's board.
        /// </summary>
        void SendChat(WireReader r, WireWriter w)
        {
            var attachments = r.Strings();
            var body = r.String();
            var target = r.String();
            w.Int(_board != null ? 0 : 1);
            if (_board != null)
                ToBoard(_board, Event(3, 104).Strings(attachments).String(_board.Id.ToString("D")).String(body).String(_user.Id.ToString("D")).String(target));
        }

        /// <summary>
        /// Api3GetSectorUploadUrlRequest: Checksum, Format, NonCritBoardId, NonCritCampaignId,
        /// PackedSectorIds (a SubBoardSectorId). Response: ResCode, Token, Url.
        /// </summary>
        void SectorUploadUrl(WireReader r, WireWriter w)
        {
            var checksum = r.Guid();
            r.Int();
            var b = FindBoard(r.Guid());
            r.Guid();
            var sector = r.UInt();
            if (b == null)
            {
                w.Int(1).String(null).String(null);
                return;
            }
            var (token, url) = _store.NewUpload(checksum, b.Id, sector);
            w.Int(0).String(token).String(url);
        }

        /// <summary>
        /// Api3CommitSectorUploadRequest: IsStateFile, MostRecentGlobalId, NonCritBoardId,
        /// NonCritCampaignId, UploadToken. Response: ResCode. A full persist replaces the sector's
        /// persist file and drops its state changes; a state file replaces the additive one.
        /// </summary>
        void CommitSector(WireReader r, WireWriter w)
        {
            var isStateFile = r.Bool();
            var globalId = (long)r.ULong();
            r.Guid();
            r.Guid();
            var token = r.String();
            Upload upload = null;
            var b = token != null && _store.Uploads.Remove(token, out upload) && _store.Files.ContainsKey(upload.File.Key) ? _store.FindBoard(upload.BoardId) : null;
            if (b == null)
            {
                w.Int(1);
                return;
            }
            if (!b.Sectors.TryGetValue(upload.SubBoardSectorId, out var s))
                b.Sectors.Add(upload.SubBoardSectorId, s = new Sector());
            if (isStateFile)
                s.Additive = upload.File;
            else
                (s.Persist, s.Additive) = (upload.File, null);
            b.MostRecentGlobalId = Math.Max(b.MostRecentGlobalId, globalId);
            w.Int(0);
        }

        /// <summary>
        /// Api3UpdateBoardAtmosphereState0Request: Atmosphere (Api3Atmosphere0). Response: ResCode.
        /// </summary>
        void SetAtmosphere(WireReader r, WireWriter w)
        {
            var a = r.Present() ? new Atmosphere
            {
                AmbientMusic = r.Guid(), AmbientVolume = r.Float(), DayCycle = r.Guid(), Exposure = r.Float(),
                FogMultiplier = r.Float(), Music = r.Guid(), MusicVolume = r.Float(), PostEffect = r.Guid(),
                PostEffectAmount = r.Float(), SunDirection = r.Float(), TimeOfDay = r.Float(), Water = ReadWater(r),
            } : null;
            if (_board != null)
                _board.Atmosphere = a;
            w.Int(_board != null ? 0 : 1);
        }

        void WriteAtmosphere(WireWriter w, Atmosphere a) => w
            .Guid(a.AmbientMusic).Float(a.AmbientVolume).Guid(a.DayCycle).Float(a.Exposure)
            .Float(a.FogMultiplier).Guid(a.Music).Float(a.MusicVolume).Guid(a.PostEffect)
            .Float(a.PostEffectAmount).Float(a.SunDirection).Float(a.TimeOfDay).Record(a.Water, WriteWater);

        /// <summary>
        /// Api3WaterState0: WaterDepth, WaterFogFactor, WaterKind.
        /// </summary>
        static Water ReadWater(WireReader r) => r.Present() ? new Water { Depth = r.Float(), FogFactor = r.Float(), Kind = r.Int() } : null;

        static void WriteWater(WireWriter w, Water s) => w.Float(s.Depth).Float(s.FogFactor).Int(s.Kind);

        /// <summary>
        /// Api3UpdateBoardMatState0Request: BoardMatColorIndex. Response: ResCode.
        /// </summary>
        void SetBoardMat(WireReader r, WireWriter w)
        {
            var index = r.Byte();
            if (_board != null)
                _board.BoardMatColorIndex = index;
            w.Int(_board != null ? 0 : 1);
        }

        /// <summary>
        /// Api3UpdateBoardWaterState0Request: WaterState. Response: ResCode.
        /// </summary>
        void SetWater(WireReader r, WireWriter w)
        {
            var water = ReadWater(r);
            if (_board != null)
                _board.Water = water;
            w.Int(_board != null ? 0 : 1);
        }

        /// <summary>
        /// Api3UpdateBoardNavState0Request: North. Response: ResCode.
        /// </summary>
        void SetNorth(WireReader r, WireWriter w)
        {
            var north = r.Float();
            if (_board != null)
                _board.North = north;
            w.Int(_board != null ? 0 : 1);
        }

        /// <summary>
        /// Api3GetSubBoardSectorMasks0Request: SubBoardIds. Response: Masks (one per sub-board: bit
        /// n set when sector n is stored), ResCode.
        /// </summary>
        void SectorMasks(WireReader r, WireWriter w)
        {
            var ids = r.Array<ushort>();
            var masks = _board == null ? null : new long[ids.Length];
            for (int i = 0; masks != null && i < ids.Length; i++)
                foreach (var key in _board.Sectors.Keys)
                    if (key >> 16 == ids[i])
                        masks[i] |= 1L << (int)(key & 0xFF);
            w.Array(masks).Int(_board != null ? 0 : 1);
        }

        /// <summary>
        /// Api3GetSubBoardSectorSummaries0Request: SectorMasks, SubBoardIds. Response: ResCode (a
        /// byte), Summaries (Api3SectorSummary0: AdditiveFileChecksum, AdditiveFileUrl,
        /// PersistFileChecksum, PersistFileUrl, SubBoardSectorId) of the stored sectors asked for.
        /// </summary>
        void SectorSummaries(WireReader r, WireWriter w)
        {
            var masks = r.Array<long>();
            var ids = r.Array<ushort>();
            var found = new List<KeyValuePair<uint, Sector>>();
            for (int i = 0; _board != null && i < ids.Length; i++)
                foreach (var s in _board.Sectors)
                    if (s.Key >> 16 == ids[i] && (masks[i] & (1L << (int)(s.Key & 0xFF))) != 0)
                        found.Add(s);
            w.Byte((byte)(_board != null ? 0 : 1)).Records(found, (w, s) => w
                .Guid(s.Value.Additive?.Checksum ?? Guid.Empty).String(_store.Url(s.Value.Additive))
                .Guid(s.Value.Persist?.Checksum ?? Guid.Empty).String(_store.Url(s.Value.Persist))
                .UInt(s.Key));
        }

        /// <summary>
        /// Api3GetNonuniqueCreaturesUploadUrlRequest: Checksum, Format, NonCritBoardId,
        /// NonCritCampaignId. Response: ResCode, Token, Url.
        /// </summary>
        void CreaturesUploadUrl(WireReader r, WireWriter w)
        {
            var checksum = r.Guid();
            r.Int();
            var b = FindBoard(r.Guid());
            r.Guid();
            if (b == null)
            {
                w.Int(1).String(null).String(null);
                return;
            }
            var (token, url) = _store.NewUpload(checksum, b.Id, 0);
            w.Int(0).String(token).String(url);
        }

        /// <summary>
        /// Api3CommitNonuniqueCreaturesUploadRequest: NonCritBoardId, NonCritCampaignId,
        /// UploadToken. Response: ResCode. The file becomes the board's creatures.
        /// </summary>
        void CommitCreatures(WireReader r, WireWriter w)
        {
            r.Guid();
            r.Guid();
            var token = r.String();
            Upload upload = null;
            var b = token != null && _store.Uploads.Remove(token, out upload) && _store.Files.ContainsKey(upload.File.Key) ? _store.FindBoard(upload.BoardId) : null;
            if (b != null)
                b.Creatures = upload.File;
            w.Int(b != null ? 0 : 1);
        }

        /// <summary>
        /// Api3MarkBoardUpgradedForEarlyAccessRequest: no fields. Response: ResCode.
        /// </summary>
        void MarkBoardUpgraded(WireWriter w)
        {
            if (_board != null)
                _board.Version = Store.CURRENT_VERSION;
            w.Int(_board != null ? 0 : 1);
        }

        /// <summary>
        /// Api3BookmarksSetRequest: Alias, Description, Height, PosXs, PosYs, PosZs (one entry per
        /// bookmark). Response: ResCode. They replace the subscribed board's bookmarks.
        /// </summary>
        void SetBookmarks(WireReader r, WireWriter w)
        {
            var (alias, description, height, xs, ys, zs) = (r.Strings(), r.Strings(), r.Array<float>(), r.Array<float>(), r.Array<float>(), r.Array<float>());
            var c = _board == null ? null : _store.Campaigns[_board.CampaignId];
            if (c == null)
            {
                w.Int(1);
                return;
            }
            c.Bookmarks.RemoveAll(b => b.BoardId == _board.Id);
            for (int i = 0; i < alias.Length; i++)
                c.Bookmarks.Add(new Bookmark { Id = Guid.NewGuid(), BoardId = _board.Id, Alias = alias[i], Description = description[i], Height = height[i], X = xs[i], Y = ys[i], Z = zs[i] });
            w.Int(0);
        }

        /// <summary>
        /// Api5GetBoardStateRequest: NonCritBoardId. Response: BoardState (Api5BoardState:
        /// Atmosphere, BoardMatColorIndex, Checksum, MostRecentGlobalId, North, Url, WaterState),
        /// ResCode. Checksum and Url are the board's creature file's.
        /// </summary>
        void GetBoardState(WireReader r, WireWriter w)
        {
            var b = FindBoard(r.Guid());
            w.Record(b, (w, b) => w
                .Record(b.Atmosphere, WriteAtmosphere)
                .Byte(b.BoardMatColorIndex)
                .Guid(b.Creatures?.Checksum ?? Guid.Empty)
                .Long(b.MostRecentGlobalId)
                .Float(b.North)
                .String(_store.Url(b.Creatures))
                .Record(b.Water, WriteWater));
            w.Int(b != null ? 0 : 1);
        }

        /// <summary>
        /// Event Api3PublishedBoardUpdated (3/124): Description, Enabled, GroupId, GroupName, Name,
        /// PublishedBoardId, to the publisher's connections; the group is the publisher.
        /// </summary>
        void PublishedUpdated(PublishedBoard p) => Broadcast(
            Event(3, 124).String(p.Description).Bool(p.Enabled).Guid(_user.Id).String(_user.Alias).String(p.Name).Guid(p.Id),
            s => s._user == _user);

        /// <summary>
        /// Api3PublishBoardRequest: BoardId, Description, Name. Response: PublishedBoardId, ResCode
        /// (1 not the campaign's owner). The published board is a copy of the board as it is now.
        /// </summary>
        void PublishBoard(WireReader r, WireWriter w)
        {
            var b = FindBoard(r.Guid());
            var description = r.String();
            var name = r.String();
            if (b == null || _store.Campaigns[b.CampaignId].OwnerId != _user.Id)
            {
                w.Guid(Guid.Empty).Int(1);
                return;
            }
            var p = new PublishedBoard { Id = Guid.NewGuid(), OwnerId = _user.Id, Name = name, Description = description, Snapshot = b.Copy(Guid.Empty, name) };
            _store.Published.Add(p.Id, p);
            w.Guid(p.Id).Int(0);
            PublishedUpdated(p);
        }

        /// <summary>
        /// Api3ListOwnPublishedBoardsRequest: no fields. Response: Published
        /// (Api3PublishedBoardSummary0: Description, Enabled, GroupId, GroupName, Id, Name), ResCode.
        /// </summary>
        void ListPublished(WireWriter w)
        {
            var own = new List<PublishedBoard>();
            foreach (var p in _store.Published.Values)
                if (p.OwnerId == _user.Id)
                    own.Add(p);
            w.Records(own, (w, p) => w.String(p.Description).Bool(p.Enabled).Guid(_user.Id).String(_user.Alias).Guid(p.Id).String(p.Name)).Int(0);
        }

        /// <summary>
        /// Api3DeletePublishedBoardRequest: PublishedBoardId. Response: ResCode. Event
        /// Api3PublishedBoardDeleted (3/125): PublishedBoardId.
        /// </summary>
        void DeletePublished(WireReader r, WireWriter w)
        {
            var id = r.Guid();
            var ok = _store.Published.TryGetValue(id, out var p) && p.OwnerId == _user.Id && _store.Published.Remove(id);
            w.Int(ok ? 0 : 1);
            if (ok)
                Broadcast(Event(3, 125).Guid(id), s => s._user == _user);
        }

        /// <summary>
        /// Api3SetPublishedBoardStateRequest: Enabled, PublishedBoardId. Response: ResCode.
        /// </summary>
        void SetPublishedState(WireReader r, WireWriter w)
        {
            var enabled = r.Bool();
            var ok = _store.Published.TryGetValue(r.Guid(), out var p) && p.OwnerId == _user.Id;
            w.Int(ok ? 0 : 1);
            if (!ok)
                return;
            p.Enabled = enabled;
            PublishedUpdated(p);
        }

        /// <summary>
        /// Api3AddPublishedBoardToCampaignRequest: Name, PublishedBoardId. Response:
        /// ImportedBoardId, ResCode (1 no such enabled board or not a GM). The board is copied into
        /// the subscribed campaign.
        /// </summary>
        void ImportPublished(WireReader r, WireWriter w)
        {
            var name = r.String();
            var c = _campaign == null ? null : Find(_campaign.Id, true);
            if (c == null || !_store.Published.TryGetValue(r.Guid(), out var p) || !p.Enabled)
            {
                w.Guid(Guid.Empty).Int(1);
                return;
            }
            var b = p.Snapshot.Copy(c.Id, name);
            c.Boards.Add(b);
            w.Guid(b.Id).Int(0);
            BoardUpdated(c, b);
        }
    }
}
