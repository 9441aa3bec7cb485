// Stand-in for the game's server (stubs/Backend): what the client stores, kept in memory for the run.
using System;
using System.Collections.Generic;

namespace BackendStandIn
{
    public sealed class User
    {
        public Guid Id;
        public string Alias;
        public ulong SteamId;
        public string SignInName;
        public string Email;
        public string Password;
    }

    /// <summary>
    /// A campaign member's rights, as Api3CampaignMember carries them.
    /// </summary>
    public sealed class Member
    {
        public Guid UserId;
        public bool CanGm;
        public bool CanInvite;
        public bool CanPlay;
        public bool CanPromote;
        /// <summary>
        /// When this member last played the campaign; null until then.
        /// </summary>
        public DateTime? LastPlayed;
    }

    /// <summary>
    /// A file the client uploaded to a url handed out here: its key in Store.Files and the MD5 the
    /// client gave for it (as an NGuid).
    /// </summary>
    public sealed class FileRef
    {
        public string Key;
        public Guid Checksum;
    }

    /// <summary>
    /// A board sector's two files: the full persist and the state changes since it (additive).
    /// </summary>
    public sealed class Sector
    {
        public FileRef Persist;
        public FileRef Additive;
    }

    /// <summary>
    /// Api3WaterState0.
    /// </summary>
    public sealed class Water
    {
        public float Depth;
        public float FogFactor;
        public int Kind;
    }

    /// <summary>
    /// Api3Atmosphere0.
    /// </summary>
    public sealed class Atmosphere
    {
        public Guid AmbientMusic;
        public float AmbientVolume;
        public Guid DayCycle;
        public float Exposure;
        public float FogMultiplier;
        public Guid Music;
        public float MusicVolume;
        public Guid PostEffect;
        public float PostEffectAmount;
        public float SunDirection;
        public float TimeOfDay;
        public Water Water;
    }

    public sealed class Bookmark
    {
        public Guid Id;
        public Guid BoardId;
        public string Alias;
        public string Description;
        public string Link;
        public float Height;
        public float X, Y, Z;
    }

    public sealed class Board
    {
        public Guid Id;
        public Guid CampaignId;
        public string Alias;
        public string Description;
        public int Version = Store.CURRENT_VERSION;
        public Atmosphere Atmosphere;
        public byte BoardMatColorIndex;
        public float North;
        public Water Water;
        public long MostRecentGlobalId;
        public FileRef Creatures;
        /// <summary>
        /// The board file from before early access (Api3BoardGetInfo's url), which the client's board
        /// upgrade reads a version 0 board from; null for a board that never had the older format.
        /// </summary>
        public FileRef OldFormatFile;
        /// <summary>
        /// The non-unique creatures from before early access (Api3BoardListLegacyNonuniqueCreatures): those of the
        /// creature file when a rollback took the board back; null for a board that never had the older format.
        /// </summary>
        public List<LegacyCreature> LegacyCreatures;
        public readonly Dictionary<uint, Sector> Sectors = new Dictionary<uint, Sector>();

        /// <summary>
        /// A copy of the board's content under a new id (published snapshots and their imports).
        /// </summary>
        public Board Copy(Guid campaignId, string alias)
        {
            var b = new Board
            {
                Id = Guid.NewGuid(), CampaignId = campaignId, Alias = alias, Description = Description, Version = Version,
                Atmosphere = Atmosphere, BoardMatColorIndex = BoardMatColorIndex, North = North, Water = Water,
                MostRecentGlobalId = MostRecentGlobalId, Creatures = Creatures,
            };
            foreach (var s in Sectors)
                b.Sectors.Add(s.Key, new Sector { Persist = s.Value.Persist, Additive = s.Value.Additive });
            return b;
        }

        /// <summary>
        /// The board in the file format from before early access (board format 4, gzipped), as the
        /// client's legacy loader reads it: the check code, format, most recent id and history length,
        /// then no zones, hide volumes or GM blocks (the sectors are kept only in the newer format),
        /// the atmosphere, mat colour, water and north.
        /// </summary>
        public byte[] OldFormat()
        {
            var a = Atmosphere ?? new Atmosphere();
            var water = Water ?? a.Water ?? new Water();
            var w = new WireWriter().UInt(0xD1CEFACEU).UInt(4).ULong((ulong)MostRecentGlobalId).Int(0)
                .Int(0).Int(0).Int(0).Int(0).Int(0).Int(0)
                .Guid(a.Music).Float(a.MusicVolume).Guid(a.AmbientMusic).Float(a.AmbientVolume).Guid(a.DayCycle)
                .Float(a.TimeOfDay).Float(a.SunDirection).Guid(a.PostEffect).Float(a.PostEffectAmount)
                .Float(a.FogMultiplier).Int(water.Kind).Float(water.Depth).Float(water.FogFactor).Float(a.Exposure)
                .Byte(BoardMatColorIndex).Int(water.Kind).Float(water.Depth).Float(water.FogFactor).Float(North);
            var file = new System.IO.MemoryStream();
            using (var zip = new System.IO.Compression.GZipStream(file, System.IO.Compression.CompressionMode.Compress))
                zip.Write(w.ToArray());
            return file.ToArray();
        }
    }

    /// <summary>
    /// A creature kept in the campaign (Api5UniqueCreature). What the server only stores is kept as
    /// its fields' bytes: Colors (Api4CreatureColors, 20 bytes), Stats (Api4CreatureStats: nine
    /// stats, each behind its presence byte, 81) and the location's position and rotation (28);
    /// null records stay null.
    /// </summary>
    public sealed class UniqueCreature
    {
        public Guid[] ActiveEmoteIds;
        public byte ActiveMorphIndex;
        public string Alias;
        public byte[] Colors;
        public Guid CreatureId;
        public string DatetimeJoinedBoard;
        public List<(Guid EmoteId, ushort SlotIndex)> EmoteOverrides;
        public bool ExplicitlyHidden;
        public bool Flying;
        public string Inventory;
        public string Link;
        public Location Location;
        public Guid[] MorphAssetIds;
        public Guid[] Owners;
        public long PackedScales;
        public byte[] Stats;
        public bool TorchState;
    }

    /// <summary>
    /// Api4CreatureLocation: the board, then position and rotation as their bytes.
    /// </summary>
    public sealed class Location
    {
        public Guid BoardId;
        public byte[] Pose;
    }

    public sealed class Campaign
    {
        public Guid Id;
        public string Alias;
        public string Description;
        public string Region;
        public Guid OwnerId;
        public Guid DefaultBoardId;
        public int Version = Store.CURRENT_VERSION;
        public readonly List<Member> Members = new List<Member>();
        public readonly List<Board> Boards = new List<Board>();
        public readonly List<Bookmark> Bookmarks = new List<Bookmark>();
        public readonly List<UniqueCreature> Uniques = new List<UniqueCreature>();
        public string Inventory;
        public string[] StatNames;
        public string[] UnitNames;
        public float[] UnitSizes;

        public Member Member(Guid userId) => Members.Find(m => m.UserId == userId);
    }

    public sealed class Invite
    {
        public string Code;
        public Guid CampaignId;
        public DateTime Expiry;
    }

    public sealed class PublishedBoard
    {
        public Guid Id;
        public Guid OwnerId;
        public string Name;
        public string Description;
        public bool Enabled = true;
        public Board Snapshot;
    }

    /// <summary>
    /// An upload url handed out and not yet committed: where the file goes and what it is for.
    /// </summary>
    public sealed class Upload
    {
        public FileRef File;
        public Guid BoardId;
        public uint SubBoardSectorId;
    }

    /// <summary>
    /// One lock guards everything; the HTTP and websocket handlers run on pool threads.
    /// </summary>
    public sealed class Store
    {
        /// <summary>
        /// Campaigns and boards made here are current; CampaignUpgrader takes version 0 as a board
        /// from before early access that still needs upgrading.
        /// </summary>
        public const int CURRENT_VERSION = 1;

        /// <summary>
        /// How long an invite code stays redeemable.
        /// </summary>
        public static readonly TimeSpan InviteLifetime = TimeSpan.FromDays(2);

        public readonly object Lock = new object();
        public readonly Dictionary<Guid, User> Users = new Dictionary<Guid, User>();
        public readonly Dictionary<Guid, User> Sessions = new Dictionary<Guid, User>();
        public readonly Dictionary<Guid, Campaign> Campaigns = new Dictionary<Guid, Campaign>();
        public readonly Dictionary<string, Invite> Invites = new Dictionary<string, Invite>();
        public readonly Dictionary<Guid, PublishedBoard> Published = new Dictionary<Guid, PublishedBoard>();
        public readonly Dictionary<string, Upload> Uploads = new Dictionary<string, Upload>();
        /// <summary>
        /// Uploaded files by key, served at FilesUrl + key.
        /// </summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<SocketApi> Sockets = new List<SocketApi>();
        public string FilesUrl;

        public Store(string url)
        {
            FilesUrl = url + "files/";
        }

        public User UserBySteamId(ulong steamId, string alias)
        {
            foreach (var u in Users.Values)
                if (u.SteamId == steamId)
                    return u;
            var user = new User { Id = Guid.NewGuid(), Alias = alias, SteamId = steamId };
            Users.Add(user.Id, user);
            return user;
        }

        public User UserBySignInName(string signInName)
        {
            foreach (var u in Users.Values)
                if (u.SignInName != null && string.Equals(u.SignInName, signInName, StringComparison.OrdinalIgnoreCase))
                    return u;
            return null;
        }

        public Guid NewSession(User user)
        {
            var id = Guid.NewGuid();
            Sessions.Add(id, user);
            return id;
        }

        public Campaign CreateCampaign(User owner, string name, string region)
        {
            var campaign = new Campaign { Id = Guid.NewGuid(), Alias = name, Description = "", Region = region, OwnerId = owner.Id };
            var board = new Board { Id = Guid.NewGuid(), CampaignId = campaign.Id, Alias = "Default board", Description = "" };
            campaign.Boards.Add(board);
            campaign.DefaultBoardId = board.Id;
            campaign.Members.Add(new Member { UserId = owner.Id, CanGm = true, CanInvite = true, CanPlay = true, CanPromote = true });
            Campaigns.Add(campaign.Id, campaign);
            return campaign;
        }

        public Board FindBoard(Guid boardId)
        {
            foreach (var c in Campaigns.Values)
                foreach (var b in c.Boards)
                    if (b.Id == boardId)
                        return b;
            return null;
        }

        /// <summary>
        /// Hands out an upload url: the file lands under a new key, and the token returned names
        /// the upload for its commit.
        /// </summary>
        public (string token, string url) NewUpload(Guid checksum, Guid boardId, uint subBoardSectorId)
        {
            var file = new FileRef { Key = Guid.NewGuid().ToString("N"), Checksum = checksum };
            var token = Guid.NewGuid().ToString("N");
            Uploads.Add(token, new Upload { File = file, BoardId = boardId, SubBoardSectorId = subBoardSectorId });
            return (token, FilesUrl + file.Key);
        }

        /// <summary>
        /// The download url of a stored file, null for none.
        /// </summary>
        public string Url(FileRef file) => file == null ? null : FilesUrl + file.Key;
    }
}
