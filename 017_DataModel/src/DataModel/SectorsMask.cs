using System;
using Bounce.ManagedCollections;
using Unity.Collections;

namespace DataModel
{
    /// <summary>
    /// One bit per sector of a sub-board, bit n for the sector whose SectorId value is n.
    /// </summary>
    public struct SectorsMask : IEquatable<SectorsMask>
    {
        public const int SECTOR_COUNT = SectorId.SECTORS_PER_AXIS * SectorId.SECTORS_PER_AXIS * SectorId.SECTORS_PER_AXIS;

        public ulong Bits;

        /// <summary>
        /// Every sector of the sub-board.
        /// </summary>
        public static SectorsMask Full => new SectorsMask(ulong.MaxValue);

        public SectorsMask(ulong bits)
        {
            Bits = bits;
        }

        /// <summary>
        /// The backend sends masks as signed 64-bit numbers; the bits are taken as they are.
        /// </summary>
        public SectorsMask(long bits)
        {
            Bits = (ulong)bits;
        }

        public bool IsEmpty => Bits == 0;

        /// <summary>
        /// Adds the id of every sector in the mask, lowest sector first.
        /// </summary>
        public void AppendToListAsSubBoardSectorIds(NativeList<SubBoardSectorId> list, SubBoardId subBoardId)
        {
            for (var i = 0; i < SECTOR_COUNT; i++)
            {
                if ((Bits & (1UL << i)) != 0)
                    list.Add(new SubBoardSectorId(subBoardId, new SectorId((byte)i)));
            }
        }

        public void AppendToListAsSubBoardSectorIds(BList<SubBoardSectorId> list, SubBoardId subBoardId)
        {
            for (var i = 0; i < SECTOR_COUNT; i++)
            {
                if ((Bits & (1UL << i)) != 0)
                    list.Add(new SubBoardSectorId(subBoardId, new SectorId((byte)i)));
            }
        }

        public static SectorsMask operator |(SectorsMask a, SectorsMask b) => new SectorsMask(a.Bits | b.Bits);
        public static SectorsMask operator &(SectorsMask a, SectorsMask b) => new SectorsMask(a.Bits & b.Bits);
        public static SectorsMask operator ~(SectorsMask a) => new SectorsMask(~a.Bits);
        public static bool operator ==(SectorsMask a, SectorsMask b) => a.Bits == b.Bits;
        public static bool operator !=(SectorsMask a, SectorsMask b) => a.Bits != b.Bits;
        public static explicit operator ulong(SectorsMask mask) => mask.Bits;

        public bool Equals(SectorsMask other) => Bits == other.Bits;
        public override bool Equals(object obj) => obj is SectorsMask other && Equals(other);
        public override int GetHashCode() => Bits.GetHashCode();
    }
}
