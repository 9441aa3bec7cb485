using System;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using GarteTro;
using Unity.Mathematics;

/// <summary>
/// Stores all properties of a mini at a point in time: its morphs and the scale of each, colour
/// indices, eight stats besides hp, torch/hide/fly state, emote overrides, active emotes and a link.
/// CreatureSerializationV2 writes and reads it field by field.
/// </summary>
public struct CreatureDataV2
{
    /// <summary>
    /// The single-argument constructor gives Hp and every stat 10 for both values, as CreatureDataV0 does.
    /// </summary>
    private const float DEFAULT_STAT_VALUE = 10f;

    /// <summary>
    /// One byte per morph in a long, each the scale times 10 as CreatureDataV0 stores its scale, so
    /// a long holds the scales of up to eight morphs.
    /// </summary>
    public readonly struct ScalesPack
    {
        private const int SCALE_MULTIPLIER = 10;
        private const float SCALE_DIVIDER = 1f / 10;
        private const float MAX_SCALE = 10f;
        private const int MAX_MORPHS = 8;

        public readonly long Packed;

        public ScalesPack(long packed)
        {
            Packed = packed;
        }

        public float GetScale(int morphIndex)
        {
            if ((uint)morphIndex >= MAX_MORPHS)
                throw new IndexOutOfRangeException($"Morph index received was {morphIndex}");
            return (byte)((ulong)Packed >> (morphIndex * 8)) * SCALE_DIVIDER;
        }

        public ScalesPack WithScale(int morphIndex, float scale)
        {
            if ((uint)morphIndex >= MAX_MORPHS)
                throw new IndexOutOfRangeException($"Morph index received was {morphIndex}");
            var encoded = (ulong)(byte)math.round(math.clamp(scale, 0f, MAX_SCALE) * SCALE_MULTIPLIER);
            var shift = morphIndex * 8;
            return new ScalesPack((long)(((ulong)Packed & ~(0xFFUL << shift)) | (encoded << shift)));
        }
    }

    /// <summary>
    /// The torch, hide and fly states as one byte, written as StateFlags.
    /// </summary>
    public readonly struct PackedTorchHideFlyState
    {
        private const byte TORCH_STATE_MASK = 1 << 0;
        private const byte HIDE_STATE_MASK = 1 << 1;
        private const byte FLY_STATE_MASK = 1 << 2;

        public readonly byte Flags;

        public PackedTorchHideFlyState(bool torchState, bool explicitlyHidden, bool flying)
        {
            Flags = (byte)((torchState ? TORCH_STATE_MASK : 0) |
                           (explicitlyHidden ? HIDE_STATE_MASK : 0) |
                           (flying ? FLY_STATE_MASK : 0));
        }

        public bool TorchState => (Flags & TORCH_STATE_MASK) != 0;
        public bool ExplicitlyHidden => (Flags & HIDE_STATE_MASK) != 0;
        public bool Flying => (Flags & FLY_STATE_MASK) != 0;
    }

    /// <summary>
    /// The board asset of each morph; ActiveMorphIndex picks the one shown.
    /// </summary>
    public NGuid[] BoardAssetIds;
    public byte ActiveMorphIndex;
    public CreatureGuid CreatureId;
    /// <summary>
    /// Default means the creature is not unique.
    /// </summary>
    public UniqueCreatureGuid UniqueId;
    public float3 Position;
    public bam3 Rotation;
    public ScalesPack PackedScales;
    /// <summary>
    /// Alias of the creature. If null, no alias is set.
    /// </summary>
    public string Alias;
    public CreatureColorIndex TintIndex0;
    public CreatureColorIndex TintIndex1;
    public CreatureColorIndex TintIndex2;
    public CreatureColorIndex TintIndex3;
    public CreatureColorIndex TintIndex4;
    public CreatureColorIndex TintIndex5;
    public CreatureColorIndex ChatColorIndex;
    public CreatureColorIndex BaseColorIndex;
    public Color888 Color;
    public CreatureStat Hp;
    public CreatureStat Stat0;
    public CreatureStat Stat1;
    public CreatureStat Stat2;
    public CreatureStat Stat3;
    public CreatureStat Stat4;
    public CreatureStat Stat5;
    public CreatureStat Stat6;
    public CreatureStat Stat7;
    public PackedTorchHideFlyState StateFlags;
    public EmoteSlotOverride[] EmoteSlotOverrides;
    public NGuid[] ActiveEmoteIds;
    public string Link;

    public bool TorchState
    {
        get => StateFlags.TorchState;
        set => StateFlags = new PackedTorchHideFlyState(value, StateFlags.ExplicitlyHidden, StateFlags.Flying);
    }

    /// <summary>
    /// True if explicitly hidden by user. Implicit hiding (because player is not the owner) is not stored.
    /// </summary>
    public bool ExplicitlyHidden
    {
        get => StateFlags.ExplicitlyHidden;
        set => StateFlags = new PackedTorchHideFlyState(StateFlags.TorchState, value, StateFlags.Flying);
    }

    public bool Flying
    {
        get => StateFlags.Flying;
        set => StateFlags = new PackedTorchHideFlyState(StateFlags.TorchState, StateFlags.ExplicitlyHidden, value);
    }

    /// <summary>
    /// A default UniqueId means the creature isn't unique.
    /// </summary>
    public bool IsUnique => UniqueId != default;

    /// <summary>
    /// A default struct has no board assets and stands for no creature.
    /// </summary>
    public bool IsCreated => BoardAssetIds != null;

    /// <summary>
    /// A creature of one morph, the given board asset, at the default scale; id, position and
    /// rotation are default.
    /// </summary>
    public CreatureDataV2(NGuid boardAssetGuid)
        : this(new[] { boardAssetGuid }, 0, default, default, default, default, null,
               default, default, default, default, default, default, default, default, default,
               new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
               new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
               new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
               new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
               new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
               new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
               new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
               new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
               new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
               false, default, false, false, null, null, null) { }

    public CreatureDataV2(NGuid[] boardAssetIds,
                          byte activeMorphIndex,
                          CreatureGuid creatureId,
                          float3 position,
                          bam3 rotation,
                          ScalesPack packedScales,
                          string alias,
                          CreatureColorIndex tintIndex0, CreatureColorIndex tintIndex1, CreatureColorIndex tintIndex2,
                          CreatureColorIndex tintIndex3, CreatureColorIndex tintIndex4, CreatureColorIndex tintIndex5,
                          CreatureColorIndex chatColorIndex,
                          CreatureColorIndex baseColorIndex,
                          Color888 color,
                          CreatureStat hp,
                          CreatureStat stat0, CreatureStat stat1, CreatureStat stat2, CreatureStat stat3,
                          CreatureStat stat4, CreatureStat stat5, CreatureStat stat6, CreatureStat stat7,
                          bool torchState,
                          UniqueCreatureGuid uniqueId,
                          bool explicitlyHidden,
                          bool flying,
                          EmoteSlotOverride[] emoteSlotOverrides,
                          NGuid[] activeEmoteIds,
                          string link)
    {
        BoardAssetIds = boardAssetIds;
        ActiveMorphIndex = activeMorphIndex;
        CreatureId = creatureId;
        UniqueId = uniqueId;
        Position = position;
        Rotation = rotation;
        PackedScales = packedScales;
        Alias = alias;
        TintIndex0 = tintIndex0;
        TintIndex1 = tintIndex1;
        TintIndex2 = tintIndex2;
        TintIndex3 = tintIndex3;
        TintIndex4 = tintIndex4;
        TintIndex5 = tintIndex5;
        ChatColorIndex = chatColorIndex;
        BaseColorIndex = baseColorIndex;
        Color = color;
        Hp = hp;
        Stat0 = stat0;
        Stat1 = stat1;
        Stat2 = stat2;
        Stat3 = stat3;
        Stat4 = stat4;
        Stat5 = stat5;
        Stat6 = stat6;
        Stat7 = stat7;
        StateFlags = new PackedTorchHideFlyState(torchState, explicitlyHidden, flying);
        // Null arrays read back as empty ones, so callers can take Length without a check.
        EmoteSlotOverrides = emoteSlotOverrides ?? Array.Empty<EmoteSlotOverride>();
        ActiveEmoteIds = activeEmoteIds ?? Array.Empty<NGuid>();
        Link = link;
    }

    public NGuid GetActiveBoardAssetId() => BoardAssetIds[ActiveMorphIndex];

    /// <summary>
    /// Gets the stat at the specified index, in the range -1..7.<br />
    /// -1 is hp, 0..7 is generic stats.<br />
    /// </summary>
    public CreatureStat StatByIndex(int index, bool errorIfOutOfBounds = false)
    {
        switch (index)
        {
            case -1: return Hp;
            case 0: return Stat0;
            case 1: return Stat1;
            case 2: return Stat2;
            case 3: return Stat3;
            case 4: return Stat4;
            case 5: return Stat5;
            case 6: return Stat6;
            case 7: return Stat7;
            default:
                if (errorIfOutOfBounds)
                {
                    throw new IndexOutOfRangeException($"Index received was {index}");
                }
                break;
        }
        return default;
    }

    public float GetScaleForMorph(int morphIndex) => PackedScales.GetScale(morphIndex);

    public void SetScaleForMorph(int morphIndex, float scale) => PackedScales = PackedScales.WithScale(morphIndex, scale);

    /// <summary>
    /// Snaps as CreatureDataV0 does: below 0.1 gives defaultScale, below 1 the nearest 0.5, else a
    /// whole number up to 4.
    /// </summary>
    public static float SnapScale(float srcScale, float defaultScale) => DataModel.CreatureDataV0.SnapScale(srcScale, defaultScale);
}
