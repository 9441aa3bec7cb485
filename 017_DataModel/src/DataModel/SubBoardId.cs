using System;
using Bounce.Mathematics;

namespace DataModel
{
    /// <summary>
    /// A 512-unit cube of the base board, stored as its coordinate with five bits per axis
    /// (x in bits 0-4, y in 5-9, z in 10-14).
    /// </summary>
    public readonly struct SubBoardId : IEquatable<SubBoardId>
    {
        public readonly ushort Value;

        public SubBoardId(ushort value)
        {
            Value = value;
        }

        public SubBoardId(byte x, byte y, byte z)
        {
            Value = (ushort)(x | (y << 5) | (z << 10));
        }

        public SubBoardId(byte3 coord) : this(coord.x, coord.y, coord.z)
        {
        }

        public static explicit operator ushort(SubBoardId id) => id.Value;

        public byte3 ToCoord() => new byte3((byte)(Value & 31), (byte)((Value >> 5) & 31), (byte)((Value >> 10) & 31));

        public bool Equals(SubBoardId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is SubBoardId other && Equals(other);
        public override int GetHashCode() => Value;
        public static bool operator ==(SubBoardId a, SubBoardId b) => a.Value == b.Value;
        public static bool operator !=(SubBoardId a, SubBoardId b) => a.Value != b.Value;
        public override string ToString() => $"SubBoard{ToCoord()}";
    }
}
