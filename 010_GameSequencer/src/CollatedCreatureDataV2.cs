using static BrSerialize;
using Bounce.Unmanaged;
using Bounce.ManagedCollections;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Physics;

/// <summary>
/// holds all serialized collated creature data. 
/// when we collate the required data from CreatureManagerV1, we create this datastructure which is convenient for serialization. 
/// That way nothing operates on CreatureManagerV1 directly, meaning we can change how it works without breaking serialization.
/// </summary>
public class CollatedCreatureDataV2
{
    public NativeList<PlayerGuid> OwnerLookup;
    public NativeList<byte> CollatedOwners;
    public NativeList<NGuid> CollatedBoardIds;
    public NativeList<ushort> CollatedBoardIdIndices;    
    public NativeList<NGuid> CollatedEmoteIds;
    public NativeList<EmoteSlotOverride.Serialized> CollatedEmoteOverrides;
    public NativeList<ushort> CollatedActiveEmoteIdsIndices;
    /// <summary>
    /// Each creature is paired with how many consecutive entries it owns in CollatedOwners.
    /// </summary>
    public List<(CreatureDataV2 data, byte ownerCount)> CollatedCreatures;

    /// <summary>
    /// Left default when uniques are excluded, so Dispose checks IsCreated.
    /// </summary>
    public NativeList<CreatureSerializationV2.UniqueIndex> UniqueIndices;

    public void Dispose()
    {
        OwnerLookup.Dispose();
        CollatedOwners.Dispose();
        CollatedBoardIds.Dispose();
        CollatedBoardIdIndices.Dispose();
        CollatedEmoteIds.Dispose();
        CollatedEmoteOverrides.Dispose();
        CollatedActiveEmoteIdsIndices.Dispose();
        // Only cleared, since the creature data in this list is not owned by it.
        CollatedCreatures.Clear();
        if (UniqueIndices.IsCreated)
        {
            UniqueIndices.Dispose();
        }
    }

    /// <summary>
    /// creates a CollatedCreatureDataV2 (which holds data ready to serialize). Lots of data re-organization and lookup table creation here. 
    /// </summary>
    public static CollatedCreatureDataV2 CollateCreatures(Dictionary<PlayerGuid, HashSet<CreatureGuid>> ownersToCreaturesMap, Dictionary<CreatureGuid, HashSet<PlayerGuid>> creatureToOwnersMap, BList<CreatureDataV2> creatures, bool includeUniques)
    {
        var ownerLookUp = new NativeList<PlayerGuid>(ownersToCreaturesMap.Keys.Count, Allocator.Persistent);
        var collatedCreatures = new List<(CreatureDataV2 data, byte ownerCount)>(creatures.Length);
        // Owner indices are stored as bytes, so at most 256 distinct owners can be indexed.
        var collatedOwners = new NativeList<byte>(ownersToCreaturesMap.Keys.Count * 2, Allocator.Persistent);
        var collatedBoardIds = new NativeList<NGuid>(creatures.Length, Allocator.Persistent);
        var collatedBoardIndices = new NativeList<ushort>(creatures.Length, Allocator.Persistent);
        var collatedEmoteIds = new NativeList<NGuid>(creatures.Length, Allocator.Persistent);
        var collatedEmoteOverrides = new NativeList<EmoteSlotOverride.Serialized>(creatures.Length, Allocator.Persistent);
        var collatedActiveEmoteIndices = new NativeList<ushort>(creatures.Length, Allocator.Persistent);

        // here we are looking for distinct board id sets, and distinct emote id sets, search for these will act as an accelerator for us,
        // if we find them, then we don't redundantly add them to our collatedBoardIds or collatedEmoteIds lists. 
        var distinctBoardIdLookup = new NativeHashMap<NGuid, ushort>(creatures.Length, Allocator.TempJob);
        var distinctEmoteIdLookup = new NativeHashMap<NGuid, ushort>(creatures.Length, Allocator.TempJob);

        var uniqueIndices = default(NativeList<CreatureSerializationV2.UniqueIndex>);
        if (includeUniques)
        {
            uniqueIndices = new NativeList<CreatureSerializationV2.UniqueIndex>(10, Allocator.Persistent);
        }

        foreach (var c in creatures)
        {
            // skip unique creatures if we're not including them.
            if(!includeUniques && c.IsUnique) { continue; }
            // skip null creatures
            if(!c.IsCreated) { continue; }

            // update distinctBoardIds and collatedBoardIds
            var boardIds = c.BoardAssetIds;

            var boardIdsLength = boardIds.Length;
            // Run-length layout: a count and then that many indices. For example, a creature with
            // boards A, B followed by one with B writes 2,0,1,1,1 and lists A, B once.
            collatedBoardIndices.Add((ushort)boardIdsLength);
            for (int i = 0; i < boardIdsLength; ++i)
            {
                var guid = boardIds[i];
                if (!distinctBoardIdLookup.TryGetValue(guid, out ushort index))
                {
                    // The ushort cast limits the table to 65536 distinct guids; larger indices
                    // wrap.
                    index = (ushort)collatedBoardIds.Length;
                    distinctBoardIdLookup.Add(guid, index);
                    collatedBoardIds.Add(guid);
                }
                collatedBoardIndices.Add(index);
            }

            var emoteIds = c.ActiveEmoteIds;
            var emoteIdsLength = emoteIds.Length;
            collatedActiveEmoteIndices.Add((ushort)emoteIdsLength);
            for (int i = 0; i < emoteIdsLength; ++i)
            {
                var guid = emoteIds[i];
                // Active emotes and slot overrides share one emote id table and lookup, so the
                // same id gets the same index in both.
                if (!distinctEmoteIdLookup.TryGetValue(guid, out ushort index))
                {
                    index = (ushort)collatedEmoteIds.Length;
                    distinctEmoteIdLookup.Add(guid, index);
                    collatedEmoteIds.Add(guid);
                }
                collatedActiveEmoteIndices.Add(index);
            }

            // collate emote slot overrides 
            var emoteSlotOverrides = c.EmoteSlotOverrides;
            var emoteSlotOverridesLength = emoteSlotOverrides.Length;
            // A header entry marks where each creature's overrides start: ushort.MaxValue in the
            // id slot and the override count in the slot field. Convert throws if the count
            // exceeds ushort.MaxValue.
            collatedEmoteOverrides.Add(new EmoteSlotOverride.Serialized(ushort.MaxValue, Convert.ToUInt16(emoteSlotOverridesLength)));
            for (int i = 0; i < emoteSlotOverridesLength; ++i)
            {
                var eo = emoteSlotOverrides[i];
                var guid = eo.EmoteId;
                if (!distinctEmoteIdLookup.TryGetValue(guid, out ushort index))
                {
                    index = (ushort)collatedEmoteIds.Length;
                    distinctEmoteIdLookup.Add(guid, index);
                    collatedEmoteIds.Add(guid);
                }
                var s = new EmoteSlotOverride.Serialized(index, eo.SlotIndex);
                collatedEmoteOverrides.Add(s);
            }

            // update ownerLookup, collatedOwners, collatedCreatures
            int ownerCountForThisCreature = 0;
            // look up all the owners who have this creature, add each one to collatedOwners, but also if the owner wasn't in the ownerLookUp table, add them.
            if (creatureToOwnersMap.TryGetValue(c.CreatureId, out var owners))
            {
                foreach (var owner in owners)
                {
                    // Linear search, which is quadratic in the number of owners but keeps indices
                    // in the order owners are first seen.
                    var index = ownerLookUp.IndexOf(owner);
                    if (index == -1)
                    {
                        index = ownerLookUp.Length;
                        ownerLookUp.Add(owner);
                    }
                    // Indices above 255 wrap without an error.
                    byte indexCast = (byte)index;
                    collatedOwners.Add(indexCast);
                    ownerCountForThisCreature += 1;
                }
            }

            // we're including this unique, so add it to the list of unique indices. 
            if(includeUniques && c.IsUnique)
            {
                // Records the creature's position before it is appended, so the index points at
                // this creature.
                uniqueIndices.Add(new CreatureSerializationV2.UniqueIndex(c.UniqueId, (ushort)collatedCreatures.Count));
            }

            // finally, append c to collated creatures.
            collatedCreatures.Add((c, Convert.ToByte(ownerCountForThisCreature)));
        }

        distinctBoardIdLookup.Dispose();
        distinctEmoteIdLookup.Dispose();

        return new CollatedCreatureDataV2()
        {
            OwnerLookup = ownerLookUp,
            CollatedOwners = collatedOwners,
            CollatedCreatures = collatedCreatures,
            CollatedBoardIds = collatedBoardIds,
            CollatedBoardIdIndices = collatedBoardIndices,
            CollatedEmoteIds = collatedEmoteIds,
            CollatedEmoteOverrides = collatedEmoteOverrides,
            CollatedActiveEmoteIdsIndices = collatedActiveEmoteIndices,
            UniqueIndices = uniqueIndices
        };
    }

}
