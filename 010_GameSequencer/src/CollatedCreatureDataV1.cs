/*
 * Flattens a list of creatures into shared lookup tables plus per-creature index runs, so repeated
 * board asset IDs, emote IDs and owners are stored once. CollateCreatures walks the creatures in
 * order and appends to every table as it goes. It returns an instance that owns the resulting
 * native lists, and the caller must call Dispose once the data has been consumed. Each table is
 * laid out in creature order, so one creature's run sits directly after the previous kept
 * creature's run.
 */
using Bounce.ManagedCollections;
using System;
using System.Collections.Generic;
using Bounce.Unmanaged;
using Unity.Collections;
using Debug = UnityEngine.Debug;
using static CreatureSerializationV1;

public class CollatedCreatureDataV1
{
    /// <summary>
    /// Distinct owners in first-seen order; CollatedOwners holds positions into this list, found by
    /// a linear IndexOf search during collation.
    /// </summary>
    public NativeList<PlayerGuid> OwnerLookup;
    public NativeList<byte> CollatedOwners;
    public NativeList<NGuid> CollatedBoardIds;
    /// <summary>
    /// For each kept creature, holds a count followed by that many indices into CollatedBoardIds.
    /// Example: boards [X,Y] then [Y] give CollatedBoardIds [X,Y] and indices [2,0,1,1,1].
    /// </summary>
    public NativeList<ushort> CollatedBoardIdIndices;
    /// <summary>
    /// Holds every distinct emote ID from both active emotes and slot overrides, so both index
    /// lists point into this one table.
    /// </summary>
    public NativeList<NGuid> CollatedEmoteIds;
    /// <summary>
    /// For each kept creature, holds a header built from UInt16.MaxValue and the override count,
    /// then one entry per override pairing an emote index with its slot index.
    /// </summary>
    public NativeList<EmoteSlotOverride.Serialized> CollatedEmoteOverrides;
    public NativeList<ushort> CollatedActiveEmoteIdsIndices;
    /// <summary>
    /// Kept creatures in collation order, each with how many entries it added to CollatedOwners;
    /// summing earlier counts gives the start of a creature's owner run.
    /// </summary>
    public List<(CreatureDataV1 data, byte ownerCount)> CollatedCreatures;
    /// <summary>
    /// Left as default when uniques are excluded, which is why Dispose checks IsCreated before
    /// disposing it.
    /// </summary>
    public NativeList<UniqueIndex> UniqueIndices;

    /// <summary>
    /// Every list except UniqueIndices is disposed without a check, so this relies on the instance
    /// coming from CollateCreatures, which creates all of them.
    /// </summary>
    public void Dispose()
    {
        OwnerLookup.Dispose();
        CollatedOwners.Dispose();
        CollatedBoardIds.Dispose();
        CollatedBoardIdIndices.Dispose();
        CollatedEmoteIds.Dispose();
        CollatedEmoteOverrides.Dispose();
        CollatedActiveEmoteIdsIndices.Dispose();
        CollatedCreatures.Clear();
        if (UniqueIndices.IsCreated)
            UniqueIndices.Dispose();
    }
    
    /// <summary>
    /// Returns collated tables for every created creature, skipping uniques unless includeUniques
    /// is set. A skipped creature leaves no entry in any list. All output lists are Persistent and
    /// are owned by the returned object.
    /// </summary>
    public static CollatedCreatureDataV1 CollateCreatures(Dictionary<PlayerGuid, HashSet<CreatureGuid>> ownersToCreaturesMap, Dictionary<CreatureGuid, HashSet<PlayerGuid>> creatureToOwnersMap, BList<CreatureDataV1> creatures, bool includeUniques)
    {
        var ownerCount = ownersToCreaturesMap.Keys.Count;
        var ownerLookup = new NativeList<PlayerGuid>(ownerCount, Allocator.Persistent);
        var owners = new List<(CreatureDataV1 data, byte ownerCount)>(creatures.Length);
        // These sizes are only starting capacities; the lists grow as entries are added.
        var collatedOwners = new NativeList<byte>(ownerCount * 2, Allocator.Persistent);
        var boardIds = new NativeList<NGuid>(creatures.Length, Allocator.Persistent);
        var boardIdIndices = new NativeList<ushort>(creatures.Length, Allocator.Persistent);
        var emoteIds = new NativeList<NGuid>(creatures.Length, Allocator.Persistent);
        var emoteOverridesSerialized = new NativeList<EmoteSlotOverride.Serialized>(creatures.Length, Allocator.Persistent);
        var activeEmoteIdsIndices = new NativeList<ushort>(creatures.Length, Allocator.Persistent);
        var uniqueIndices = includeUniques ? new NativeList<UniqueIndex>(10, Allocator.Persistent) : default;

        // Temporary ID-to-index maps used for deduplication, released by the using declarations
        // when the method returns.
        using var boardIdMap = new NativeHashMap<NGuid, ushort>(creatures.Length, Allocator.TempJob);
        using var emoteIdMap = new NativeHashMap<NGuid, ushort>(creatures.Length, Allocator.TempJob);
        var array = creatures.GetBufferUnsafe(out var count);
        for (var i = 0; i < count; i++)
        {
            var creature = array[i];
            // Filtering happens before any append, so every table stays aligned with the creatures
            // that end up in CollatedCreatures.
            if (!includeUniques && creature.IsUnique) continue;
            if (!creature.IsCreated) continue;

            // Board assets
            var boardAssets = creature.BoardAssetIds;
            var boardAssetCount = boardAssets.Length;
            var boardAssetCountUshort = (ushort)boardAssetCount;
            // The count goes first so a reader knows how many indices follow for this creature.
            boardIdIndices.Add(boardAssetCountUshort);
            for (var j = 0; j < boardAssetCount; ++j)
            {
                var id = boardAssets[j];
                // The first sighting of an ID gives it the next slot in boardIds, and later
                // sightings reuse that slot.
                if (!boardIdMap.TryGetValue(id, out var index))
                {
                    index = (ushort)boardIds.Length;
                    boardIdMap.Add(id, index);
                    boardIds.Add(id);
                }

                boardIdIndices.Add(index);
            }

            // Emotes
            var activeEmoteIds = creature.ActiveEmoteIds;
            var activeEmoteIdCount = activeEmoteIds.Length;
            // The variable is reused here to hold the active emote count.
            boardAssetCountUshort = (ushort)activeEmoteIdCount;
            activeEmoteIdsIndices.Add(boardAssetCountUshort);
            for (var j = 0; j < activeEmoteIdCount; ++j)
            {
                var id = activeEmoteIds[j];
                if (!emoteIdMap.TryGetValue(id, out var index))
                {
                    index = (ushort)emoteIds.Length;
                    emoteIdMap.Add(id, index);
                    emoteIds.Add(id);
                }

                activeEmoteIdsIndices.Add(index);
            }

            // Emote Slot Overrides
            var overrides = creature.EmoteSlotOverrides;
            var overrideCount = overrides.Length;
            // Convert.ToUInt16 throws OverflowException if the count exceeds 65535.
            var creatureOverrideHeader = new EmoteSlotOverride.Serialized(UInt16.MaxValue, Convert.ToUInt16(overrideCount));
            emoteOverridesSerialized.Add(creatureOverrideHeader);
            for (var j = 0; j < overrideCount; ++j)
            {
                var over = overrides[j];
                var id = over.EmoteId;
                // Override emote IDs go through the same map as active emotes, so an emote used
                // both ways gets a single index.
                if (!emoteIdMap.TryGetValue(id, out var index))
                {
                    index = (ushort)emoteIds.Length;
                    emoteIdMap.Add(id, index);
                    emoteIds.Add(id);
                }

                var slotOverride = new EmoteSlotOverride.Serialized(index, over.SlotIndex);
                emoteOverridesSerialized.Add(slotOverride);
            }

            // Owners
            var ownerNumber = 0;
            // A creature absent from the map gets zero owners and adds nothing to collatedOwners.
            if (creatureToOwnersMap.TryGetValue(creature.CreatureId, out var ownersSet))
            {
                foreach (var owner in ownersSet)
                {
                    var ownerIndex = ownerLookup.IndexOf(owner);
                    if (ownerIndex == -1)
                    {
                        ownerIndex = ownerLookup.Length;
                        ownerLookup.Add(owner);
                    }

                    // Owner positions are stored as single bytes.
                    var address = (byte)ownerIndex;
                    collatedOwners.Add(address);
                    ownerNumber++;
                }
            }

            if (includeUniques && creature.IsUnique)
            {
                // owners.Count is read before this creature is appended, so it equals the
                // creature's index in CollatedCreatures.
                var uniqueIndex = new UniqueIndex(creature.UniqueId, (ushort)owners.Count);
                uniqueIndices.Add(uniqueIndex);
            }

            // Convert.ToByte throws OverflowException if a creature has more than 255 owners.
            owners.Add((creature, Convert.ToByte(ownerNumber)));
        }

        var collatedData = new CollatedCreatureDataV1()
        {
            OwnerLookup = ownerLookup,

            CollatedOwners = collatedOwners,
            CollatedCreatures = owners,

            CollatedBoardIds = boardIds,
            CollatedBoardIdIndices = boardIdIndices,

            CollatedEmoteIds = emoteIds,
            CollatedEmoteOverrides = emoteOverridesSerialized,
            CollatedActiveEmoteIdsIndices = activeEmoteIdsIndices,

            UniqueIndices = uniqueIndices,
        };
        return collatedData;
    }
}
