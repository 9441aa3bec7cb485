using System;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using static BrSerialize;
using Unity.Mathematics;

namespace DataModel
{
    /// <summary>
    /// Stores all properties of a mini at a point on time.
    /// </summary>
    public struct CreatureDataV0 : IBrSerializable
    {
        /// <summary>
        /// The single-argument constructor gives Hp and every stat 10 for both values.
        /// </summary>
        private const float DEFAULT_STAT_VALUE = 10f;
        private const int SCALE_MULTIPLIER = 10;
        /// <summary>
        /// Decodes ScaleEncoded: a byte of 15 gives 1.5.
        /// </summary>
        private const float SCALE_DIVIDER = 1f / 10;
        /// <summary>
        /// Encoding clamps to this, so ScaleEncoded never exceeds 100.
        /// </summary>
        private const float MAX_SCALE = 10f;

        /// <summary>
        /// Each flag is one bit of _stateFlags0, so this byte can hold up to eight flags.
        /// </summary>
        private const byte TORCH_STATE_MASK = 1 << 0;
        private const byte HIDE_STATE_MASK = 1 << 1;
        private const byte FLY_STATE_MASK = 1 << 2;

        public NGuid BoardAssetId;
        public CreatureGuid CreatureId;
        /// <summary>
        /// Default means the creature is not unique.
        /// </summary>
        public UniqueCreatureGuid UniqueId; // will be default if it's not unique
        public float3 Position;
        /// <summary>
        /// Rotation is stored as a binary angle.
        /// </summary>
        public bam3 Rotation;
        /// <summary>
        /// Gets the scale of the mini. Scales are multiples of 0.1f because there is no point being more granular than this.<br />
        /// You can set a scale to this structure using <see cref="SnapScale"/>.
        /// </summary>
        /// <value>The default value is 0f.</value>
        public float Scale {
            // Stored through a byte at 0.1 steps: setting 1.23 stores 12 and reads back 1.2. A
            // negative value is stored as 0. The setter doesn't snap, unlike the constructor.
            get => DecodeScale(ScaleEncoded);
            set => ScaleEncoded = EncodeScale(value);
        }
        /// <summary>
        /// Scale multiplied by 10, 0 is the default value, limited to 0-100.
        /// </summary>
        public byte ScaleEncoded;
        /// <summary>
        /// Alias of the creature. If null, no alias is set.
        /// </summary>
        public string Alias;
        public ushort TintIndex0;
        public ushort TintIndex1;
        public ushort TintIndex2;
        public ushort TintIndex3;
        public ushort TintIndex4;
        public ushort TintIndex5;
        public Color888 Color;
        byte _stateFlags0;
        /// <summary>
        /// Torch shown/hidden.
        /// </summary>
        public bool TorchState {
            get => (_stateFlags0 & TORCH_STATE_MASK) != 0;
            set => _stateFlags0 = UpdateStateFlags(_stateFlags0, value, TORCH_STATE_MASK);
        }
        /// <summary>
        /// True if explicitly hidden by user. Implicit hiding (because player is not the owner) is not stored.
        /// </summary>
        public bool ExplicitlyHidden {
            get => (_stateFlags0 & HIDE_STATE_MASK) != 0;
            set => _stateFlags0 = UpdateStateFlags(_stateFlags0, value, HIDE_STATE_MASK);
        }
        /// <summary>
        /// True if the creature is flying, not just affected by Fly condition
        /// </summary>
        public bool Flying {
            get => (_stateFlags0 & FLY_STATE_MASK) != 0;
            set => _stateFlags0 = UpdateStateFlags(_stateFlags0, value, FLY_STATE_MASK);
        }
        public CreatureStat Hp;
        public CreatureStat Stat0;
        public CreatureStat Stat1;
        public CreatureStat Stat2;
        public CreatureStat Stat3;

        /// <summary>
        /// A default UniqueId means the creature isn't unique.
        /// </summary>
        public bool IsUnique => UniqueId != default;
        /// <summary>
        /// A default struct has an empty BoardAssetId and so is invalid.
        /// </summary>
        public bool IsValid => BoardAssetId != NGuid.Empty;

        /// <summary>
        /// Id, position and rotation are default; scale is 0, the default-scale value.
        /// </summary>
        public CreatureDataV0(NGuid boardAssetGuid)
            : this(boardAssetGuid, default, default, default,
                   hp: new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
                   stat0: new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
                   stat1: new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
                   stat2: new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE),
                   stat3: new CreatureStat(DEFAULT_STAT_VALUE, DEFAULT_STAT_VALUE)) { }

        public CreatureDataV0(NGuid boardAssetGuid,
                                 CreatureGuid creatureId,
                                 float3 position,
                                 bam3 rotation,
                                 float scale = 0f, // default Scale = 0, +ve values allowed, -ve would be negative scale (mirror image)
                                 string alias = null,
                                 ushort tintIndex0 = 0, ushort tintIndex1 = 0, ushort tintIndex2 = 0, ushort tintIndex3 = 0, ushort tintIndex4 = 0, ushort tintIndex5 = 0,
                                 Color888 color = default,
                                 CreatureStat hp = default,
                                 CreatureStat stat0 = default,
                                 CreatureStat stat1 = default,
                                 CreatureStat stat2 = default,
                                 CreatureStat stat3 = default,
                                 bool torchState = false,
                                 UniqueCreatureGuid uniqueId = default,
                                 bool explicitlyHidden = false,
                                 bool flying = false)
        {
            BoardAssetId = boardAssetGuid;
            CreatureId = creatureId;
            UniqueId = uniqueId;
            Position = position;
            Rotation = rotation;
            // Snapped with 0 as the default, then encoded: 0.7 gives 0.5 and a byte of 5; 3.4
            // gives 30; 9 gives 4 and 40. So this constructor never stores more than 40.
            ScaleEncoded = EncodeScale(SnapScale(scale, 0));
            Alias = alias;
            TintIndex0 = tintIndex0;
            TintIndex1 = tintIndex1;
            TintIndex2 = tintIndex2;
            TintIndex3 = tintIndex3;
            TintIndex4 = tintIndex4;
            TintIndex5 = tintIndex5;
            Color = color;
            Hp = hp;
            Stat0 = stat0;
            Stat1 = stat1;
            Stat2 = stat2;
            Stat3 = stat3;
            // Sets all flags at once rather than through the setters; bits not named here start
            // cleared.
            _stateFlags0 = (byte)((torchState ? TORCH_STATE_MASK : 0) |
                                  (explicitlyHidden ? HIDE_STATE_MASK : 0) |
                                  (flying ? FLY_STATE_MASK : 0));
        }

        public void Serialize(Writer writer) => SerializeAndAppend(writer, this);

        /// <summary>
        /// For if we needed to serialize a non-unique version of this struct, such as for custom map assets.
        /// </summary>
        public void SerializeNonUniqueAndAppend(Writer writer) => SerializeNonUniqueAndAppend(writer, this);

        static void SerializeAndAppend(Writer writer, CreatureDataV0 creatureData)
        {
            SerializeNonUniqueAndAppend(writer, creatureData);

            // Record unique ids at the end, so that we can append a unique board asset creature to a non-unique one, i.e. combine them
            writer.Write(creatureData.UniqueId);
        }

        /// <summary>
        /// This can serialize and deserialize any asset versions as long as this binary read/write implementation stays the same.
        /// </summary>
        public static void DeserializeAndAdvance(Reader reader, out CreatureDataV0 creatureData)
        {
            DeserializeNonUniqueAndAdvance(reader, out creatureData);

            // UniqueId is read last, matching SerializeAndAppend.
            reader.Read(out creatureData.UniqueId);
        }

        static void SerializeNonUniqueAndAppend(Writer writer, CreatureDataV0 creatureData)
        {
            // This field order is the binary format. DeserializeNonUniqueAndAdvance must read it
            // in exactly this order, and reordering breaks stored data.
            writer.Write(creatureData.BoardAssetId);
            writer.Write(creatureData.CreatureId);
            writer.Write(creatureData.Position);
            writer.Write(creatureData.Rotation);
            writer.Write(creatureData.ScaleEncoded);
            writer.WriteString(creatureData.Alias);
            writer.Write(creatureData.TintIndex0);
            writer.Write(creatureData.TintIndex1);
            writer.Write(creatureData.TintIndex2);
            writer.Write(creatureData.TintIndex3);
            writer.Write(creatureData.TintIndex4);
            writer.Write(creatureData.TintIndex5);
            writer.Write(creatureData.Color);
            writer.Write(creatureData.Hp);
            writer.Write(creatureData.Stat0);
            writer.Write(creatureData.Stat1);
            writer.Write(creatureData.Stat2);
            writer.Write(creatureData.Stat3);
            writer.Write(creatureData._stateFlags0);
        }

        public static void DeserializeNonUniqueAndAdvance(Reader reader, out CreatureDataV0 creatureData)
        {
            // Cleared first so that fields not read here, such as UniqueId, are default after a
            // non-unique read.
            creatureData = default;

            reader.Read(out creatureData.BoardAssetId);
            reader.Read(out creatureData.CreatureId);
            reader.Read(out creatureData.Position);
            reader.Read(out creatureData.Rotation);
            reader.Read(out creatureData.ScaleEncoded);
            reader.ReadString(out creatureData.Alias);
            reader.Read(out creatureData.TintIndex0);
            reader.Read(out creatureData.TintIndex1);
            reader.Read(out creatureData.TintIndex2);
            reader.Read(out creatureData.TintIndex3);
            reader.Read(out creatureData.TintIndex4);
            reader.Read(out creatureData.TintIndex5);
            reader.Read(out creatureData.Color);
            reader.Read(out creatureData.Hp);
            reader.Read(out creatureData.Stat0);
            reader.Read(out creatureData.Stat1);
            reader.Read(out creatureData.Stat2);
            reader.Read(out creatureData.Stat3);
            reader.Read(out creatureData._stateFlags0);
        }

        /// <summary>
        /// Gets the stat at the specified index, in the range -1..3.<br />
        /// -1 is hp, 0..3 is generic stats.<br />
        /// </summary>
        public CreatureStat StatByIndex(int index, bool errorIfOutOfBounds = false) {
            switch (index) {
                case -1: return Hp;
                case 0: return Stat0;
                case 1: return Stat1;
                case 2: return Stat2;
                case 3: return Stat3;
                // An index outside -1..3 returns a default stat unless errorIfOutOfBounds is set.
                default:
                    if (errorIfOutOfBounds) {
                        throw new IndexOutOfRangeException($"Index received was {index}");
                    }
                    break;
            }
            return default;
        }

        /// <summary>
        /// Takes primitive float arrays and converts to a tuple of <see cref="CreatureStat"/> structs.
        /// </summary>
        public static (CreatureStat, CreatureStat, CreatureStat, CreatureStat) StatArraysToStats(float[] stats, float[] statsMax)
        {
            // Element 0 is hp, and element i+1 becomes Stat i. Missing entries become 0, entries
            // past index 3 are ignored, and a null array throws.
            var hp = new CreatureStat(stats.Length > 0 ? stats[0] : 0f, statsMax.Length > 0 ? statsMax[0] : 0f);
            var stat0 = new CreatureStat(stats.Length > 1 ? stats[1] : 0f, statsMax.Length > 1 ? statsMax[1] : 0f);
            var stat1 = new CreatureStat(stats.Length > 2 ? stats[2] : 0f, statsMax.Length > 2 ? statsMax[2] : 0f);
            var stat2 = new CreatureStat(stats.Length > 3 ? stats[3] : 0f, statsMax.Length > 3 ? statsMax[3] : 0f);

            return (hp, stat0, stat1, stat2);
        }

        /// <summary>
        /// Below 0.1 gives defaultScale. From 0.1 up to 1, the value goes to the nearest 0.5: 0.2
        /// gives 0, 0.3 gives 0.5, 0.8 gives 1. From 1, it rounds to a whole number clamped to 4.
        /// </summary>
        public static float SnapScale(float srcScale, float defaultScale) {
            if (srcScale < 0.1f) {
                // use 0 for the special default value case
                return defaultScale;
            }
            if (srcScale < 1f) {
                // for 0.1f-0.9f, snap to nearest 0.5f instead
                return math.round(srcScale * 2) / 2;
            }

            var scale = math.round(srcScale);
            // scale down to 0..4
            scale = math.clamp(scale, 0f, 4f);
            return scale;
        }

        /// <summary>
        /// Clamped to 0..10 then multiplied by 10: 1.5 gives 15, and 12 gives 100.
        /// </summary>
        static byte EncodeScale(float value) => (byte)math.round(math.clamp(value, 0f, MAX_SCALE) * SCALE_MULTIPLIER); // 10x scale, 0..10.0 => 0..100
        static float DecodeScale(byte value) => value * SCALE_DIVIDER; // 0..100 => 0..10.0

        static byte UpdateStateFlags(byte currentFlags, bool value, byte mask)
        {
            // Clears the bit, then sets it if value is true; other bits are kept. For example,
            // flags of 5 with the hide mask and true give 7.
            var clearedFlags = currentFlags & ~mask;
            var flag = value ? mask : 0;
            return (byte)(clearedFlags | flag);
        }
    }
}
