/*
 * Identifies a sector within a sub-board and packs both parts into one uint, which alone decides
 * equality and hashing and which the uint constructor reads back.
 */
using System;

namespace DataModel
{
    /// <summary>
    /// A sector of a sub-board; AsUInt holds the sub-board in the upper 16 bits and the sector in
    /// the low 8.
    /// </summary>
    public readonly struct SubBoardSectorId : IEquatable<SubBoardSectorId>
    {
        public readonly SubBoardId SubBoardId;
        public readonly SectorId SectorId;

        public SubBoardSectorId(SubBoardId subBoardId, SectorId sectorId)
        {
            SubBoardId = subBoardId;
            SectorId = sectorId;
        }

        /// <summary>
        /// Unpacks a value made by AsUInt. Bits 8 to 15 are ignored, so 0x00030105 and 0x00030005
        /// both give sub-board 3, sector 5.
        /// </summary>
        public SubBoardSectorId(uint asUInt)
        {
            SubBoardId = new SubBoardId((ushort)(asUInt >> 16));
            SectorId = new SectorId((byte)(asUInt & 0xFF));
        }

        /// <summary>
        /// Example: sub-board 3 and sector 5 give (3 &lt;&lt; 16) | 5 = 196613.
        /// </summary>
        public uint AsUInt => ((uint)SubBoardId.Value << 16) | SectorId.Value;

        public void Deconstruct(out SubBoardId subBoardId, out SectorId sectorId)
        {
            subBoardId = SubBoardId;
            sectorId = SectorId;
        }

        public bool Equals(SubBoardSectorId other) => AsUInt == other.AsUInt;
        public override bool Equals(object obj) => obj is SubBoardSectorId other && Equals(other);
        public override int GetHashCode() => (int)AsUInt;
        public static bool operator ==(SubBoardSectorId a, SubBoardSectorId b) => a.AsUInt == b.AsUInt;
        public static bool operator !=(SubBoardSectorId a, SubBoardSectorId b) => a.AsUInt != b.AsUInt;
        public override string ToString() => $"({SubBoardId}, {SectorId})";
    }
}
