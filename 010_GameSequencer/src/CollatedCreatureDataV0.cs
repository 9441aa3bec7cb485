/*
 * Gathers the non-unique creatures of a list into three parallel pieces: a table of distinct owner
 * ids, a flat run of byte indexes into that table, and each creature paired with how many of those
 * indexes are its own. A job then writes the three pieces through a Writer, compresses the written
 * bytes with MiniZ, and stores the status plus an MD5 of the compressed bytes in the first slot of
 * a result array. The job reaches the managed collated object through a GCHandle that Create
 * allocates and Execute frees.
 */
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using static BrSerialize;
using DataModel;
using NetMiniZ;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

public class CollatedCreatureDataV0 : IDisposable
{
    /// <summary>
    /// Distinct owners in the order they were first met; a position in this list is what
    /// CollatedOwners stores.
    /// </summary>
    public NativeList<PlayerGuid> OwnerLookup;
    public NativeList<byte> CollatedOwners; // Array of indexes in to the above array
    /// <summary>
    /// Creatures in input order, each with the number of consecutive CollatedOwners entries that
    /// belong to it, so a reader walks both lists in step.
    /// </summary>
    public List<(CreatureDataV0, byte)> CollatedCreatures;
    /// <summary>
    /// Releases both native lists and empties the managed list, so none of the three may be read
    /// afterwards.
    /// </summary>
    public void Dispose()
    {
        OwnerLookup.Dispose();
        CollatedOwners.Dispose();
        CollatedCreatures.Clear();
    }

    /// <summary>
    /// ownersToCreaturesMap only sizes the starting capacities; ownership itself comes from
    /// creatureToOwnersMap. Example: X owned by A and B, then Y owned by B and C, gives OwnerLookup
    /// [A, B, C], CollatedOwners [0, 1, 1, 2] and counts 2 and 2.
    /// </summary>
    public static CollatedCreatureDataV0 CollateNonUniqueCreatures(Dictionary<PlayerGuid, HashSet<CreatureGuid>> ownersToCreaturesMap, 
                                                                   Dictionary<CreatureGuid, HashSet<PlayerGuid>> creatureToOwnersMap, 
                                                                   BList<CreatureDataV0> creatures)
    {
        var ownersCount = ownersToCreaturesMap.Keys.Count;
        var ownerLookup = new NativeList<PlayerGuid>(ownersCount, Allocator.Persistent);
        var collatedCreatures = new List<(CreatureDataV0, byte)>(creatures.Length);
        var collatedOwners = new NativeList<byte>(ownersCount * 2, Allocator.Persistent);
        var cArray = creatures.GetBufferUnsafe(out var creaturesCount);
        for (var i = 0; i < creaturesCount; ++i)
        {
            var creature = cArray[i];
            // Unique creatures and creatures with the default id are left out entirely.
            if (creature.IsUnique) continue;
            if (creature.CreatureId == default(CreatureGuid)) continue;
            var creatureOwnerCount = 0;
            // A creature missing from the map is still kept, with an owner count of zero.
            if (creatureToOwnersMap.TryGetValue(creature.CreatureId, out var owners))
            {
                foreach (var owner in owners)
                {
                    // The linear search keeps each owner only once; an owner not yet seen gets the
                    // next free index.
                    var ownerIndex = ownerLookup.IndexOf(owner);
                    if (ownerIndex == -1)
                    {
                        ownerIndex = ownerLookup.Length;
                        ownerLookup.Add(owner);
                    }
                    // Indexes are stored as bytes, so they stay distinct only for up to 256
                    // owners.
                    var ownerIndex8 = (byte)ownerIndex;
                    collatedOwners.Add(ownerIndex8);
                    ++creatureOwnerCount;
                }
            }
            // Convert.ToByte throws OverflowException when a creature has more than 255 owners.
            collatedCreatures.Add((creature, Convert.ToByte(creatureOwnerCount)));
        }
        return new CollatedCreatureDataV0()
        {
            OwnerLookup = ownerLookup,
            CollatedOwners = collatedOwners,
            CollatedCreatures = collatedCreatures
        };
    }
}

public struct SerializeNonUniqueCreaturesJobV0 : IJob
{
    Writer _writer;
    NativeList<byte> _compressedData;  // Out - either this or the compression status code will be set
    NativeArray<CompressStatusAndMd5HashPair> _result;
    NativeArray<byte> _compressTmp;  // Used for sliding window encoding - we don't wanna spend time allocating.
    /// <summary>
    /// Lets this job struct refer to the managed collated object, which holds a List and so cannot
    /// be a plain job field.
    /// </summary>
    GCHandle _collatedCreatureDataHandle;
    /// <summary>
    /// Execute is the only place the handle allocated here is freed.
    /// </summary>
    public static SerializeNonUniqueCreaturesJobV0 Create(Writer writer,
                                                          NativeList<byte> dst,
                                                          NativeArray<CompressStatusAndMd5HashPair> result,
                                                          NativeArray<byte> compressTmp,
                                                          CollatedCreatureDataV0 collatedCreatureData)
    {
        return new SerializeNonUniqueCreaturesJobV0()
        {
            _writer = writer,
            _compressedData = dst,
            _result = result,
            _compressTmp = compressTmp,
            _collatedCreatureDataHandle = GCHandle.Alloc(collatedCreatureData)
        };
    }
    public void Execute()
    {
        var collatedCreatureData = (CollatedCreatureDataV0)_collatedCreatureDataHandle.Target;
        {
            // Write the data
            _writer.WriteCollection(collatedCreatureData.OwnerLookup);
            // The order of writes is the layout a reader must follow: owner table, owner indexes,
            // creature count, then each creature's non-unique data followed by its owner-count
            // byte.
            _writer.WriteCollection(collatedCreatureData.CollatedOwners);
            var collatedCreatures = collatedCreatureData.CollatedCreatures;
            var collatedCreaturesCount = collatedCreatures.Count;
            // The count is written as a ushort, so it holds at most 65535 creatures.
            _writer.Write((ushort)collatedCreaturesCount);
            for (var i = 0; i < collatedCreaturesCount; ++i)
            {
                var collated = collatedCreatures[i];
                var creature = collated.Item1;
                var count = collated.Item2;
                creature.SerializeNonUniqueAndAppend(_writer);
                _writer.Write(count);
            }
            // The managed object is not touched after this point, so the handle is released before
            // the compression step.
            _collatedCreatureDataHandle.Free();
        }
        var data = (NativeArray<byte>)_writer.GetInternalData();
        // Compresses the whole written buffer into _compressedData, using _compressTmp as scratch
        // space instead of allocating.
        var compressionStatus = MiniZ.Compress(ref data, _compressedData, 8, ref _compressTmp);
        // A non-zero status marks failure; the hash is then not computed and a default MD5 is
        // stored.
        if (compressionStatus.Status != 0)
        {
            _result[0] = new CompressStatusAndMd5HashPair(compressionStatus.Status, default(MD5));
        }
        else
        {
            var md5Hash = Hash(_compressedData);
            _result[0] = new CompressStatusAndMd5HashPair(compressionStatus.Status, md5Hash);
        }
    }
    /// <summary>
    /// Writes the digest straight into the memory of a fresh MD5 value through a pointer, then
    /// returns that value.
    /// </summary>
    private static unsafe MD5 Hash(NativeArray<byte> data)
    {
        var hash = new MD5();
        var pHash = (byte*)&hash;
        var pData = (byte*)data.GetUnsafeReadOnlyPtr();
        PicoHash.MD5.Hash(pHash, pData, data.Length);
        return hash;
    }
}
