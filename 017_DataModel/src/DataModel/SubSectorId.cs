using System;
using Bounce.Mathematics;

namespace DataModel
{
    /// <summary>
    /// One of the 8x8x8 zones of a sector, stored as its coordinate with three bits per axis
    /// (x in bits 0-2, y in 3-5, z in 6-8).
    /// </summary>
    public readonly struct SubSectorId : IEquatable<SubSectorId>
    {
        public const int ZONES_PER_AXIS = 8;

        public readonly ushort Value;

        public SubSectorId(byte x, byte y, byte z)
        {
            Value = (ushort)(x | (y << 3) | (z << 6));
        }

        public byte3 ToCoord() => new byte3((byte)(Value & 7), (byte)((Value >> 3) & 7), (byte)((Value >> 6) & 7));

        public bool Equals(SubSectorId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is SubSectorId other && Equals(other);
        public override int GetHashCode() => Value;
        public override string ToString() => $"SubSector{ToCoord()}";
    }
}
