using Bounce.Unmanaged;
using GarteTro;

/// <summary>
/// Replaces the emote in one slot of a creature's emote bar.
/// </summary>
public readonly struct EmoteSlotOverride
{
    /// <summary>
    /// The collated form: the emote as an index into a shared id table. An entry with EmoteIdIndex
    /// ushort.MaxValue heads each creature's run and carries the run's length in SlotIndex.
    /// </summary>
    public readonly struct Serialized
    {
        public readonly ushort EmoteIdIndex;
        public readonly ushort SlotIndex;

        public Serialized(ushort emoteIdIndex, ushort slotIndex)
        {
            EmoteIdIndex = emoteIdIndex;
            SlotIndex = slotIndex;
        }
    }

    public readonly NGuid EmoteId;
    public readonly ushort SlotIndex;

    public EmoteSlotOverride(NGuid emoteId, ushort slotIndex)
    {
        EmoteId = emoteId;
        SlotIndex = slotIndex;
    }

    public static explicit operator EmoteSlotOverride(Api4EmoteSlotOverride src) => new EmoteSlotOverride(src.EmoteId, src.SlotIndex);
}
