using System;
using Bounce.Mathematics;

namespace DataModel
{
    /// <summary>
    /// One of the 4x4x4 128-unit sectors of a sub-board, stored as its coordinate with two bits
    /// per axis (x in bits 0-1, y in 2-3, z in 4-5), so it is also the sector's bit in a SectorsMask.
    /// </summary>
    public readonly struct SectorId : IEquatable<SectorId>
    {
        public const int SECTORS_PER_AXIS = 4;

        public readonly byte Value;

        public SectorId(byte value)
        {
            Value = value;
        }

        public SectorId(byte x, byte y, byte z)
        {
            Value = (byte)(x | (y << 2) | (z << 4));
        }

        public byte3 ToCoord() => new byte3((byte)(Value & 3), (byte)((Value >> 2) & 3), (byte)((Value >> 4) & 3));

        public bool Equals(SectorId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is SectorId other && Equals(other);
        public override int GetHashCode() => Value;
        public static bool operator ==(SectorId a, SectorId b) => a.Value == b.Value;
        public static bool operator !=(SectorId a, SectorId b) => a.Value != b.Value;
        public override string ToString() => $"Sector{ToCoord()}";
    }
}
