/*
 * Packs two indices into one uint so that equality, hashing and ordering are all single integer
 * operations on the packed value. Each instance is immutable once constructed.
 */
using System;
using Unity.Burst;

namespace DataModel
{
    /** Packs a 24 bit primary index and an 8 bit secondary index into one uint. */
    [BurstCompile]
    public readonly struct DataSetIndex : IEquatable<DataSetIndex>, IComparable<DataSetIndex>
    {
        private const uint PRIMARY_INDEX_MASK = 0x00FF_FFFF;

        private readonly uint _combined;

        public uint PrimaryIndex => _combined & PRIMARY_INDEX_MASK;

        public byte SecondaryIndex => (byte) (_combined >> 24);

        public DataSetIndex(uint primaryIndex, byte secondaryIndex)
        {
            if (primaryIndex > PRIMARY_INDEX_MASK)
                throw new Exception($"Index {primaryIndex} is out of range (Must be a 24bit number)");
            // The primary index fills bits 0–23 and the secondary index fills bits 24–31. For
            // example, primary 5 with secondary 2 gives 0x0200_0005. The range check above the
            // mask rejects any primary index above 0xFFFFFF.
            _combined = (primaryIndex & PRIMARY_INDEX_MASK) | ((uint) secondaryIndex << 24);
        }

        public override string ToString()
        {
            return $"DataSetIndex{{ PrimaryIndex={PrimaryIndex}, SecondaryIndex={SecondaryIndex} }}";
        }

        public override int GetHashCode()
        {
            // Casting to int keeps the bit pattern, so a secondary index of 128 or more gives a
            // negative hash.
            return (int) _combined;
        }

        public bool Equals(DataSetIndex other)
        {
            return _combined == other._combined;
        }

        public int CompareTo(DataSetIndex other)
        {
            // The secondary index sits in the high bits, so it orders first. For example, (primary
            // 9, secondary 1) sorts after (primary 1000, secondary 0).
            return _combined.CompareTo(other._combined);
        }
    }
}
