/*
 * Converts creature records to and from the binary Writer/Reader stream in two layouts. The single
 * layout writes one creature with its own board ids, emote lists and unique id, and the matching
 * single reader reads it back. The collated layout writes a creature count, then seven shared
 * flattened arrays, then the fixed fields of each creature, then an optional table of unique ids.
 * Its reader rebuilds each creature's lists by walking the flattened arrays with running cursors,
 * and fills two owner maps as it goes. In both layouts the read order must match the write order
 * field by field.
 */
using System;
using System.Collections.Generic;
using Bounce;
using Bounce.ManagedCollections;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using static BrSerialize;
using Unity.Collections;
using Unity.Mathematics;

public static class CreatureSerializationV2
{
  /// <summary>
  /// Pairs a unique id with the position of a creature among those one collated read appends; the
  /// reader adds the starting length of the target list to Index to find the record.
  /// </summary>
  public readonly struct UniqueIndex
  {
    public readonly UniqueCreatureGuid Id;
    public readonly ushort Index;

    public UniqueIndex(UniqueCreatureGuid id, ushort index)
    {
      Id = id;
      Index = index;
    }
  }

  /// <summary>
  /// Writes one creature with no owner data; unlike the collated layout it carries its board ids,
  /// emote overrides, active emotes and unique id inline, so the record stands on its own.
  /// </summary>
  [NotBurstCompatible]
  public static void SerializeSingleSansOwners(Writer writer, CreatureDataV2 creature)
  {
    writer.WriteCollection(creature.BoardAssetIds);
    writer.Write(creature.CreatureId);
    writer.Write(creature.UniqueId);
    writer.Write(creature.Position);
    writer.Write(creature.Rotation);
    writer.Write(creature.PackedScales);
    writer.Write(creature.ActiveMorphIndex);
    writer.WriteString(creature.Alias);
    writer.Write(creature.TintIndex0);
    writer.Write(creature.TintIndex1);
    writer.Write(creature.TintIndex2);
    writer.Write(creature.TintIndex3);
    writer.Write(creature.TintIndex4);
    writer.Write(creature.TintIndex5);
    writer.Write(creature.ChatColorIndex);
    writer.Write(creature.BaseColorIndex);
    writer.Write(creature.Color);
    writer.Write(creature.Hp);
    writer.Write(creature.Stat0);
    writer.Write(creature.Stat1);
    writer.Write(creature.Stat2);
    writer.Write(creature.Stat3);
    writer.Write(creature.Stat4);
    writer.Write(creature.Stat5);
    writer.Write(creature.Stat6);
    writer.Write(creature.Stat7);
    writer.Write(creature.StateFlags);
    writer.WriteCollection(creature.EmoteSlotOverrides);
    writer.WriteCollection(creature.ActiveEmoteIds);
    writer.WriteString(creature.Link);

    // Four zero words are reserved; DeserializeSingleSansOwners reads and drops exactly four, so
    // the count must change on both sides together.
    writer.Write(0u);
    writer.Write(0u);
    writer.Write(0u);
    writer.Write(0u);
  }

  /// <summary>
  /// Reads the fields in the exact order SerializeSingleSansOwners writes them; the constructor
  /// takes them in another order, so each argument must be matched by its local, not by stream
  /// position.
  /// </summary>
  [NotBurstCompatible]
  public static void DeserializeSingleSansOwners(Reader reader, out CreatureDataV2 data)
  {
    reader.ReadCollection(out NGuid[] boardAssetIds);
    reader.Read(out CreatureGuid creatureId);
    reader.Read(out UniqueCreatureGuid uniqueId);
    reader.Read(out float3 pos);
    reader.Read(out bam3 rot);
    reader.Read(out CreatureDataV2.ScalesPack packedScales);
    reader.Read(out byte activeMorphIndex);
    reader.ReadString(out string alias);
    reader.Read(out CreatureColorIndex tintIndex0);
    reader.Read(out CreatureColorIndex tintIndex1);
    reader.Read(out CreatureColorIndex tintIndex2);
    reader.Read(out CreatureColorIndex tintIndex3);
    reader.Read(out CreatureColorIndex tintIndex4);
    reader.Read(out CreatureColorIndex tintIndex5);
    reader.Read(out CreatureColorIndex chatColorIndex);
    reader.Read(out CreatureColorIndex baseColorIndex);
    reader.Read(out Color888 color);
    reader.Read(out CreatureStat hp);
    reader.Read(out CreatureStat stat0);
    reader.Read(out CreatureStat stat1);
    reader.Read(out CreatureStat stat2);
    reader.Read(out CreatureStat stat3);
    reader.Read(out CreatureStat stat4);
    reader.Read(out CreatureStat stat5);
    reader.Read(out CreatureStat stat6);
    reader.Read(out CreatureStat stat7);
    // One packed value carries the torch state, the hidden flag and the flying flag, and it is
    // split again for the constructor.
    reader.Read(out CreatureDataV2.PackedTorchHideFlyState torchHideFlyState);
    reader.ReadCollection(out EmoteSlotOverride[] emoteSlotOverrides);
    reader.ReadCollection(out NGuid[] activeEmoteIds);
    reader.ReadString(out string link);

    reader.Read(out uint reserved);
    reader.Read(out reserved);
    reader.Read(out reserved);
    reader.Read(out reserved);

    data = new CreatureDataV2(
      boardAssetIds,
      activeMorphIndex,
      creatureId,
      pos,
      rot,
      packedScales,
      alias,
      tintIndex0,
      tintIndex1,
      tintIndex2,
      tintIndex3,
      tintIndex4,
      tintIndex5,
      chatColorIndex,
      baseColorIndex,
      color,
      hp,
      stat0,
      stat1,
      stat2,
      stat3,
      stat4,
      stat5,
      stat6,
      stat7,
      torchHideFlyState.TorchState,
      uniqueId,
      torchHideFlyState.ExplicitlyHidden,
      torchHideFlyState.Flying,
      emoteSlotOverrides,
      activeEmoteIds,
      link);
  }

  /// <summary>
  /// Writes the collated layout. The count is stored as a ushort, so the layout holds up to 65535
  /// creatures. Each per-creature record omits the list fields and unique id, which live in the
  /// flattened arrays and the unique index table.
  /// </summary>
  public static void SerializeCollated(Writer writer, CollatedCreatureDataV2 collatedCreatureData)
  {
    List<(CreatureDataV2 creature, byte owners)> data = collatedCreatureData.CollatedCreatures;
    int creaturesCount = data.Count;

    writer.Write((ushort)creaturesCount);

    // The flattened arrays come before any creature record because the reader needs them in hand
    // to rebuild each creature's lists while it walks the records.
    writer.WriteCollection(collatedCreatureData.CollatedBoardIds); // Flattened
    writer.WriteCollection(collatedCreatureData.CollatedBoardIdIndices); // Flattened
    writer.WriteCollection(collatedCreatureData.CollatedEmoteIds); // Flattened
    writer.WriteCollection(collatedCreatureData.CollatedActiveEmoteIdsIndices); // Flattened
    writer.WriteCollection(collatedCreatureData.CollatedEmoteOverrides); // Flattened
    writer.WriteCollection(collatedCreatureData.OwnerLookup);
    writer.WriteCollection(collatedCreatureData.CollatedOwners); //  Flattened

    for (int i = 0; i < creaturesCount; i++)
    {
      (CreatureDataV2 creature, byte ownersCount) = data[i];

      writer.Write(creature.CreatureId);

      writer.Write(creature.Position);
      writer.Write(creature.Rotation);
      writer.Write(creature.PackedScales);
      writer.Write(creature.ActiveMorphIndex);

      writer.WriteString(creature.Alias);

      writer.Write(creature.TintIndex0);
      writer.Write(creature.TintIndex1);
      writer.Write(creature.TintIndex2);
      writer.Write(creature.TintIndex3);
      writer.Write(creature.TintIndex4);
      writer.Write(creature.TintIndex5);
      writer.Write(creature.ChatColorIndex);
      writer.Write(creature.BaseColorIndex);
      writer.Write(creature.Color);

      writer.Write(creature.Hp);
      writer.Write(creature.Stat0);
      writer.Write(creature.Stat1);
      writer.Write(creature.Stat2);
      writer.Write(creature.Stat3);
      writer.Write(creature.Stat4);
      writer.Write(creature.Stat5);
      writer.Write(creature.Stat6);
      writer.Write(creature.Stat7);

      writer.Write(creature.StateFlags);

      writer.WriteString(creature.Link);

      writer.Write(0u);
      writer.Write(0u);
      writer.Write(0u);
      writer.Write(0u);

      // The owner count goes last; the reader takes this many entries from the flattened owner
      // array for the creature.
      writer.Write(ownersCount);
    }

    // A flag tells the reader whether the unique index table follows, so a table that was never
    // created costs a single bool.
    bool uniqueIndicesCreated = collatedCreatureData.UniqueIndices.IsCreated;
    writer.Write(uniqueIndicesCreated);
    if (uniqueIndicesCreated)
      writer.WriteCollection(collatedCreatureData.UniqueIndices);
  }

  /// <summary>
  /// Appends the creatures it reads to data and records ownership both ways in the two maps;
  /// entries already in the list and maps are kept and added to.
  /// </summary>
  [NotBurstCompatible]
  public static void DeserializeCollated(
    Reader reader,
    BList<CreatureDataV2> data,
    Dictionary<CreatureGuid, HashSet<PlayerGuid>> creatureToOwnersMap,
    Dictionary<PlayerGuid, HashSet<CreatureGuid>> ownersToCreaturesMap)
  {
    reader.Read(out ushort creaturesCount);

    NativeArray<NGuid> boardIds = default;
    reader.ReadCollection(out boardIds);
    NativeArray<ushort> boardIdIndices = default;
    reader.ReadCollection(out boardIdIndices);
    NativeArray<NGuid> emoteIds = default;
    reader.ReadCollection(out emoteIds);
    NativeArray<ushort> emoteIdIndices = default;
    reader.ReadCollection(out emoteIdIndices);
    NativeArray<EmoteSlotOverride.Serialized> emoteOverrides = default;
    reader.ReadCollection(out emoteOverrides);
    NativeArray<PlayerGuid> ownerLookup = default;
    reader.ReadCollection(out ownerLookup);
    NativeArray<byte> owners = default;
    reader.ReadCollection(out owners);

    // When reading these indeed we need to *add* data
    int dataStartIndex = data.Length;

    // Each cursor walks one flattened array, and every creature moves it forward by what it
    // consumes, so the cursors stay in step only if creatures are read in the written order.
    int boardIdReadIndex = 0;
    int emoteIdReadIndex = 0;
    int emoteOverrideReadIndex = 0;
    int ownerReadIndex = 0;

    for (int i = 0; i < creaturesCount; i++)
    {
      reader.Read(out CreatureGuid creatureId);

      reader.Read(out float3 pos);
      reader.Read(out bam3 rot);
      reader.Read(out CreatureDataV2.ScalesPack packedScales);
      reader.Read(out byte activeMorphIndex);

      reader.ReadString(out string alias);

      reader.Read(out CreatureColorIndex tintIndex0);
      reader.Read(out CreatureColorIndex tintIndex1);
      reader.Read(out CreatureColorIndex tintIndex2);
      reader.Read(out CreatureColorIndex tintIndex3);
      reader.Read(out CreatureColorIndex tintIndex4);
      reader.Read(out CreatureColorIndex tintIndex5);
      reader.Read(out CreatureColorIndex chatColorIndex);
      reader.Read(out CreatureColorIndex baseColorIndex);
      reader.Read(out Color888 color);

      reader.Read(out CreatureStat hp);
      reader.Read(out CreatureStat stat0);
      reader.Read(out CreatureStat stat1);
      reader.Read(out CreatureStat stat2);
      reader.Read(out CreatureStat stat3);
      reader.Read(out CreatureStat stat4);
      reader.Read(out CreatureStat stat5);
      reader.Read(out CreatureStat stat6);
      reader.Read(out CreatureStat stat7);

      reader.Read(out CreatureDataV2.PackedTorchHideFlyState torchHideFlyState);

      reader.ReadString(out string link);

      reader.Read(out uint reserved);
      reader.Read(out reserved);
      reader.Read(out reserved);
      reader.Read(out reserved);

      reader.Read(out byte ownersCount);

      // A creature with the default id is dropped after its fixed fields are consumed but before
      // any cursor moves, so the writer must leave no flattened entries for it for the asserts
      // below to hold.
      if (creatureId == default)
        continue;

      // InternalActiveBoardIds
      ushort activeBoardIdsCount = ElementAt(boardIdIndices, boardIdReadIndex);
      // boardIdIndices holds, per creature, a count followed by that many indices into boardIds;
      // for [2, 0, 3, 1, 1] the first creature gets boardIds[0] and boardIds[3] and the next gets
      // boardIds[1].
      NGuid[] activeBoardIds = new NGuid[activeBoardIdsCount];

      boardIdReadIndex++;

      for (int j = 0; j < activeBoardIdsCount; j++)
      {
        activeBoardIds[j] = ElementAt(boardIds, ElementAt(boardIdIndices, boardIdReadIndex));

        boardIdReadIndex++;
      }

      // EmoteSlotOverride
      BDebug.AssertHard(ElementAt(emoteOverrides, emoteOverrideReadIndex).EmoteIdIndex == ushort.MaxValue);
      // Each override run starts with a header whose EmoteIdIndex is ushort.MaxValue and whose
      // SlotIndex holds the count; the entries after it map an index into emoteIds to a slot.
      ushort slotOverridesCount = ElementAt(emoteOverrides, emoteOverrideReadIndex).SlotIndex;

      EmoteSlotOverride[] emoteSlotOverrides = new EmoteSlotOverride[slotOverridesCount];
      emoteOverrideReadIndex++;

      for (int j = 0; j < slotOverridesCount; j++)
      {
        EmoteSlotOverride.Serialized slot = ElementAt(emoteOverrides, emoteOverrideReadIndex);

        emoteSlotOverrides[j] = new EmoteSlotOverride(ElementAt(emoteIds, slot.EmoteIdIndex), slot.SlotIndex);

        emoteOverrideReadIndex++;
      }

      // ActiveEmotes
      ushort activeEmoteIdsCount = ElementAt(emoteIdIndices, emoteIdReadIndex);
      // Active emotes use the same count-then-indices run as board ids, with the indices pointing
      // into emoteIds, the same table the overrides use.
      NGuid[] activeEmoteIds = new NGuid[activeEmoteIdsCount];

      emoteIdReadIndex++;

      for (int j = 0; j < activeEmoteIdsCount; j++)
      {
        ushort activeEmoteIdIndex = ElementAt(emoteIdIndices, emoteIdReadIndex);

        activeEmoteIds[j] = ElementAt(emoteIds, activeEmoteIdIndex);

        emoteIdReadIndex++;
      }

      // The creature gets an owner set even when ownersCount is zero; owner sets are HashSets, so
      // a repeated owner index adds nothing.
      if (!creatureToOwnersMap.TryGetValue(creatureId, out HashSet<PlayerGuid> creatureOwners))
        creatureToOwnersMap[creatureId] = creatureOwners = new HashSet<PlayerGuid>();

      for (int j = 0; j < ownersCount; j++)
      {
        // owners holds byte indices into ownerLookup, so one collated block can name up to 256
        // distinct owners through that table.
        PlayerGuid ownerId = ElementAt(ownerLookup, ElementAt(owners, ownerReadIndex));
        creatureOwners.Add(ownerId);

        if (!ownersToCreaturesMap.TryGetValue(ownerId, out HashSet<CreatureGuid> ownerCreatures))
          ownersToCreaturesMap[ownerId] = ownerCreatures = new HashSet<CreatureGuid>();

        ownerCreatures.Add(creatureId);

        ownerReadIndex++;
      }

      // The position is clamped to board bounds on load and the unique id is left default here;
      // the table after the loop fills it in.
      data.Add(new CreatureDataV2(
        activeBoardIds,
        activeMorphIndex,
        creatureId,
        CreatureManager.ClampPositionToBoardBounds(in pos),
        rot,
        packedScales,
        alias,
        tintIndex0,
        tintIndex1,
        tintIndex2,
        tintIndex3,
        tintIndex4,
        tintIndex5,
        chatColorIndex,
        baseColorIndex,
        color,
        hp,
        stat0,
        stat1,
        stat2,
        stat3,
        stat4,
        stat5,
        stat6,
        stat7,
        torchHideFlyState.TorchState, default,
        torchHideFlyState.ExplicitlyHidden,
        torchHideFlyState.Flying,
        emoteSlotOverrides,
        activeEmoteIds,
        link));
    }

    // Every flattened array except owners must be consumed exactly; a leftover entry means the
    // counts and the data disagree.
    BDebug.AssertHard(boardIdReadIndex == boardIdIndices.Length);
    BDebug.AssertHard(emoteOverrideReadIndex == emoteOverrides.Length);
    BDebug.AssertHard(emoteIdReadIndex == emoteIdIndices.Length);

    reader.Read(out bool uniqueIndicesCreated);

    NativeArray<UniqueIndex> uniqueIndices = default;
    if (uniqueIndicesCreated)
    {
      reader.ReadCollection(out uniqueIndices);

      // Each entry is bounds-checked against data before use and throws IndexOutOfRangeException
      // otherwise; the record is read, given its unique id and stored back in the same slot.
      for (int i = 0, len = uniqueIndices.Length; i < len; i++)
      {
        ref UniqueIndex uniqueIndex = ref uniqueIndices.ElementReadOnlyRef(i);
        if (dataStartIndex + uniqueIndex.Index >= data.Length)
          throw new IndexOutOfRangeException("Unique creature index out of range.");
        CreatureDataV2 uniqueCreature = data[dataStartIndex + uniqueIndex.Index];
        uniqueCreature.UniqueId = uniqueIndex.Id;
        data[dataStartIndex + uniqueIndex.Index] = uniqueCreature;
      }

      uniqueIndices.Dispose();
    }

    // The native arrays are disposed only here, after all creatures are built, since their
    // contents were copied into managed arrays.
    boardIds.Dispose();
    boardIdIndices.Dispose();
    emoteIds.Dispose();
    emoteIdIndices.Dispose();
    emoteOverrides.Dispose();
    ownerLookup.Dispose();
    owners.Dispose();
  }

  /// <summary>
  /// Casting to uint turns a negative index into a large one, so the single comparison rejects
  /// both; -1 becomes 4294967295, which is never below Length.
  /// </summary>
  private static T ElementAt<T>(NativeArray<T> array, int index) where T : struct
  {
    if ((uint)index >= (uint)array.Length)
      throw new IndexOutOfRangeException("Collated creature data index out of range.");
    return array[index];
  }
}
