using System.Collections.Generic;
using static BrSerialize;

/// <summary>
/// Writer of the version-1 collated creature file, as CreatureSerializationV2 writes its own: the
/// shared tables, then each figure, then the optional unique indices. Only what
/// CollatedCreatureDataV1 holds is written.
/// </summary>
public static class CreatureSerializationV1
{
  /// <summary>
  /// Pairs a unique id with a figure's position in the collated list.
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

  public static void SerializeCollated(Writer writer, CollatedCreatureDataV1 collatedCreatureData)
  {
    List<(CreatureDataV1 creature, byte owners)> data = collatedCreatureData.CollatedCreatures;
    int creaturesCount = data.Count;

    writer.Write((ushort)creaturesCount);

    writer.WriteCollection(collatedCreatureData.CollatedBoardIds); // Flattened
    writer.WriteCollection(collatedCreatureData.CollatedBoardIdIndices); // Flattened
    writer.WriteCollection(collatedCreatureData.CollatedEmoteIds); // Flattened
    writer.WriteCollection(collatedCreatureData.CollatedActiveEmoteIdsIndices); // Flattened
    writer.WriteCollection(collatedCreatureData.CollatedEmoteOverrides); // Flattened
    writer.WriteCollection(collatedCreatureData.OwnerLookup);
    writer.WriteCollection(collatedCreatureData.CollatedOwners); //  Flattened

    for (int i = 0; i < creaturesCount; i++)
    {
      (CreatureDataV1 creature, byte ownersCount) = data[i];

      writer.Write(creature.CreatureId);

      // The number of owner entries this figure takes from CollatedOwners.
      writer.Write(ownersCount);
    }

    bool uniqueIndicesCreated = collatedCreatureData.UniqueIndices.IsCreated;
    writer.Write(uniqueIndicesCreated);
    if (uniqueIndicesCreated)
      writer.WriteCollection(collatedCreatureData.UniqueIndices);
  }
}
