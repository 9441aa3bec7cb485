using System;
using System.Collections.Generic;
using GarteTro;
using Bounce.Unmanaged;

public class CampaignInfo
{
    public const int CURRENT_FORMAT = 1;

    /// <summary> A name the user picks for this campaign that others won't typically see. </summary>
    public readonly string Alias;

    /// <summary> The unique, immutable ID for this campaign. </summary>
    public readonly CampaignGuid CampaignId;

    /// <summary> True if the player can become the GM of this campaign. </summary>
    public readonly bool CanGm;

    /// <summary> True if the player retains invitation rights to the campaign. </summary>
    public readonly bool CanInvite;

    /// <summary> True if the player retains promotion rights to manage the host change for the campaign. </summary>
    public readonly bool CanPromote;

    /// <summary> [Deprecated] The default board ID promised by the campaign server.
    /// </summary>
    public readonly BoardGuid DefaultBoardId;

    /// <summary> [deprecated] The friendly name shown to most users in listings and descriptions. </summary>
    public readonly string Description;

    /// <summary> True if this player is an owner of this campaign. May allow deleting the campaign. </summary>
    public readonly bool IsOwner;

    /// <summary> The last time this player joined the campaign, if ever, or null if never. </summary>
    public readonly DateTime? LastPlayed;

    /// <summary> The campaign server region for convenience. </summary>
    public readonly CloudRegionCode Region;

    /// <summary> The complete list of player IDs that own this campaign. Likely not ordered. </summary>
    public readonly List<PlayerGuid> OwnerIds;

    /// <summary> The campaign version (state version used to check for inconsistent state). </summary>
    public readonly int Version;

    /// <summary> True if the campaign was created before early access.
    /// </summary>
    public readonly bool CreatedBeforeEarlyAccess;

    /// <summary> Sanity check that the campaign guid is not empty.
    /// </summary>
    public bool IsValid
    {
        // Only an all-default id is treated as invalid. The other fields are not checked.
        get { return CampaignId != default(CampaignGuid); }
    }

    /// <summary>
    /// Record constructor.
    /// </summary>
    /// <param name="alias">A name the user picks for this campaign that others won't typically see.</param>
    /// <param name="campaignId">The unique, immutable ID for this campaign.</param>
    /// <param name="canGm">If true, user can become the Guide of this campaign..</param>
    /// <param name="canInvite">If true, user retains invitation rights to the campaign.</param>
    /// <param name="canPromote">If true, user retains promotion rights to manage the host change for the campaign.</param>
    /// <param name="defaultBoardId">[Deprecated] The default board ID promised by the campaign server.</param>
    /// <param name="description">The friendly name shown to most users in listings and descriptions.</param>
    /// <param name="isOwner">True if this player is an owner of this campaign. May allow deleting the campaign.</param>
    /// <param name="lastPlayed">The last time this player joined the campaign, if ever, or null if never.</param>
    /// <param name="region">The campaign server region for convenience.</param>
    /// <param name="ownerIds">The complete list of player IDs that own this campaign. Likely not ordered.</param>
    /// <param name="version">The campaign version (state version used to check for inconsistent state).</param>
    /// <param name="createdBeforeEarlyAccess">True if this campaign needs migrated to early access content</param>
    private CampaignInfo(
        string alias, CampaignGuid campaignId,
        bool canGm, bool canInvite, bool canPromote, BoardGuid defaultBoardId, string description,
        bool isOwner, DateTime? lastPlayed, CloudRegionCode region, List<PlayerGuid> ownerIds, int version,
        bool createdBeforeEarlyAccess)
    {
        Alias = alias;
        CampaignId = campaignId;
        CanGm = canGm;
        CanInvite = canInvite;
        CanPromote = canPromote;
        DefaultBoardId = defaultBoardId;
        Description = description;
        IsOwner = isOwner;
        LastPlayed = lastPlayed;
        Region = region;
        OwnerIds = ownerIds;
        Version = version;
        CreatedBeforeEarlyAccess = createdBeforeEarlyAccess;
    }

    /// <summary>
    /// Construction from the v3 backend to be used by the v4 backend.
    /// </summary>
    public CampaignInfo(Api3CampaignInfo info)
    {
        Alias = info.Alias;
        CampaignId = new CampaignGuid(info.CampaignGuid);
        CanGm = info.CanGm;
        CanInvite = info.CanInvite;
        CanPromote = info.CanPromote;
        DefaultBoardId = new BoardGuid(info.DefaultBoardGuid);
        Description = info.Description;
        IsOwner = info.IsOwner;
        // LastPlayed is null when the player has never joined.
        LastPlayed = BackendUtils.ServerTimeStringToDateTime(info.LastPlayed);
        Region = ParseRegion(info.Region);
        OwnerIds = new List<PlayerGuid>();
        // Owner ids that fail to parse are dropped silently, so OwnerIds can be shorter than
        // info.Owners.
        for (int i = 0; i < info.Owners.Length; ++i)
        {
            NGuid parsed;
            if (NGuid.TryParse(info.Owners[i], out parsed))
                OwnerIds.Add(new PlayerGuid(parsed));
        }
        Version = info.Version;
        // This reply type has no such flag, so it is always false here.
        CreatedBeforeEarlyAccess = false;
    }
    
    public CampaignInfo(Api3CampaignInfo2 info)
    {
        Alias = info.Alias;
        CampaignId = new CampaignGuid(info.CampaignGuid);
        CanGm = info.CanGm;
        CanInvite = info.CanInvite;
        CanPromote = info.CanPromote;
        DefaultBoardId = new BoardGuid(info.DefaultBoardGuid);
        Description = info.Description;
        IsOwner = info.IsOwner;
        LastPlayed = BackendUtils.ServerTimeStringToDateTime(info.LastPlayed);
        Region = ParseRegion(info.Region);
        OwnerIds = new List<PlayerGuid>();
        for (int i = 0; i < info.Owners.Length; ++i)
        {
            NGuid parsed;
            if (NGuid.TryParse(info.Owners[i], out parsed))
                OwnerIds.Add(new PlayerGuid(parsed));
        }

        Version = info.Version;
        CreatedBeforeEarlyAccess = info.CreatedBeforeEarlyAccess;
    }
    
    public CampaignInfo(Api5CampaignInfo info)
    {
        Alias = info.Alias;
        CampaignId = new CampaignGuid(info.CampaignId);
        CanGm = info.CanGm;
        CanInvite = info.CanInvite;
        CanPromote = info.CanPromote;
        DefaultBoardId = new BoardGuid(info.DefaultBoardId);
        Description = info.Description;
        IsOwner = info.IsOwner;
        LastPlayed = BackendUtils.ServerTimeStringToDateTime(info.LastPlayed);
        Region = ParseRegion(info.Region);
        OwnerIds = new List<PlayerGuid>();
        for (int i = 0; i < info.Owners.Length; ++i)
        {
            NGuid parsed;
            if (NGuid.TryParse(info.Owners[i], out parsed))
                OwnerIds.Add(new PlayerGuid(parsed));
        }

        Version = info.Version;
        CreatedBeforeEarlyAccess = info.CreatedBeforeEarlyAccess;
    }

    /// <summary>
    /// Construction from the v3 backend to be used by the v4 backend.
    /// </summary>
    public CampaignInfo(Api3RedeemedInvite info)
    {
        Alias = info.Alias;
        CampaignId = new CampaignGuid(info.CampaignGuid);
        CanGm = info.CanGm;
        CanInvite = info.CanInvite;
        CanPromote = info.CanPromote;
        // Invites carry no default board, so it is Empty.
        DefaultBoardId = BoardGuid.Empty;
        Description = info.Description;
        IsOwner = info.IsOwner;
        LastPlayed = BackendUtils.ServerTimeStringToDateTime(info.LastPlayed);
        Region = ParseRegion(info.Region);
        OwnerIds = new List<PlayerGuid>();
        // CreatedBeforeEarlyAccess is never assigned, so it keeps the default value false.
        Version = info.Version;
        for (int i = 0; i < info.Owners.Length; ++i)
        {
            NGuid parsed;
            if (NGuid.TryParse(info.Owners[i], out parsed))
                OwnerIds.Add(new PlayerGuid(parsed));
        }
    }

    /// <summary>
    /// The clone shares the same OwnerIds list instance. A change through one instance is seen by
    /// the other.
    /// </summary>
    public CampaignInfo CloneWithNewVersion(int newVersion)
    {
        return new CampaignInfo(Alias, CampaignId,
            CanGm, CanInvite, CanPromote, DefaultBoardId, Description,
            IsOwner, LastPlayed, Region, OwnerIds, newVersion, CreatedBeforeEarlyAccess);
    }

    public CampaignInfo CloneWithNewAlias(string newAlias)
    {
        return new CampaignInfo(newAlias, CampaignId,
            CanGm, CanInvite, CanPromote, DefaultBoardId, Description,
            IsOwner, LastPlayed, Region, OwnerIds, Version, CreatedBeforeEarlyAccess);
    }
    
    private static CloudRegionCode ParseRegion(string regionStr)
    {
        // CloudRegionCode.none is replaced with us, so Region is never none.
        var region = global::Region.Parse(regionStr);
        
        // An unknown region falls back to us.
        if (region == CloudRegionCode.none)
            region = CloudRegionCode.us;

        return region;
    }
}
