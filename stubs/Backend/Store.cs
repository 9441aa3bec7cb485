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

    public sealed class Board
    {
        public Guid Id;
        public Guid CampaignId;
        public string Alias;
        public string Description;
    }

    public sealed class Campaign
    {
        public Guid Id;
        public string Alias;
        public string Description;
        public string Region;
        public Guid OwnerId;
        public Guid DefaultBoardId;
        public readonly List<Guid> Members = new List<Guid>();
        public readonly List<Board> Boards = new List<Board>();
        public DateTime LastPlayed = DateTime.UtcNow;
    }

    /// <summary>
    /// One lock guards everything; the HTTP and websocket handlers run on pool threads.
    /// </summary>
    public sealed class Store
    {
        public readonly object Lock = new object();
        public readonly Dictionary<Guid, User> Users = new Dictionary<Guid, User>();
        public readonly Dictionary<Guid, User> Sessions = new Dictionary<Guid, User>();
        public readonly Dictionary<Guid, Campaign> Campaigns = new Dictionary<Guid, Campaign>();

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
            campaign.Members.Add(owner.Id);
            Campaigns.Add(campaign.Id, campaign);
            return campaign;
        }
    }
}
