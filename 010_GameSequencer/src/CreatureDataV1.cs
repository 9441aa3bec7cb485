using Bounce.Unmanaged;

/// <summary>
/// A mini as the version-1 collated creature file holds it: its morphs' board assets, active emotes
/// and emote overrides by id, as CollatedCreatureDataV1 tables them. Only the members its V1 users
/// read; the rest of the mini's V1 form is named nowhere.
/// </summary>
public struct CreatureDataV1
{
    /// <summary>
    /// The board asset of each morph.
    /// </summary>
    public NGuid[] BoardAssetIds;
    public CreatureGuid CreatureId;
    /// <summary>
    /// Default means the creature is not unique.
    /// </summary>
    public UniqueCreatureGuid UniqueId;
    public EmoteSlotOverride[] EmoteSlotOverrides;
    public NGuid[] ActiveEmoteIds;

    /// <summary>
    /// A default UniqueId means the creature isn't unique.
    /// </summary>
    public bool IsUnique => UniqueId != default;

    /// <summary>
    /// A default struct has no board assets and stands for no creature.
    /// </summary>
    public bool IsCreated => BoardAssetIds != null;
}
