using Bounce.Mathematics;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel
{
    /// <summary>
    /// Base-board layout, as Sector lays it out: 16-unit zones, 8 zones to a sector side, 4 sectors
    /// to a sub-board side, with sub-board 0 starting at -1024 in x and z and -512 in y. The base
    /// board is 4 sub-boards wide in x and z and 2 high in y, so it is centred on the origin.
    /// </summary>
    public static class BoardMath
    {
        public const int SUB_BOARDS_XZ = 4;
        public const int SUB_BOARDS_Y = 2;

        private const int ZONES_PER_SUB_BOARD = SectorId.SECTORS_PER_AXIS * SubSectorId.ZONES_PER_AXIS;
        private const int ZONE_OFFSET_XZ = 1024 / Zone.SIDE_LENGTH_I;
        private const int ZONE_OFFSET_Y = 512 / Zone.SIDE_LENGTH_I;

        public static short3 PosToZoneCoord(float3 pos) => bmath.floorToShort(pos / Zone.SIDE_LENGTH);

        public static (short3 min, short3 max) BoundsToMinMaxZoneCoords(Bounds bounds)
        {
            return (PosToZoneCoord(bounds.min), PosToZoneCoord(bounds.max));
        }

        private static int3 ZoneCoordToBaseBoardZoneIndex(short3 zoneCoord)
        {
            return new int3(zoneCoord.x + ZONE_OFFSET_XZ, zoneCoord.y + ZONE_OFFSET_Y, zoneCoord.z + ZONE_OFFSET_XZ);
        }

        public static bool BaseBoardZoneInBounds(short3 zoneCoord)
        {
            var index = ZoneCoordToBaseBoardZoneIndex(zoneCoord);
            return index.x >= 0 && index.x < SUB_BOARDS_XZ * ZONES_PER_SUB_BOARD
                && index.y >= 0 && index.y < SUB_BOARDS_Y * ZONES_PER_SUB_BOARD
                && index.z >= 0 && index.z < SUB_BOARDS_XZ * ZONES_PER_SUB_BOARD;
        }

        /// <summary>
        /// The zone must lie on the base board (BaseBoardZoneInBounds).
        /// </summary>
        public static void BaseBoardZoneCoordToInfo(short3 zoneCoord, out SubBoardId subBoardId, out SectorId sectorId, out SubSectorId subSectorId)
        {
            var index = ZoneCoordToBaseBoardZoneIndex(zoneCoord);
            subBoardId = new SubBoardId(
                (byte)(index.x / ZONES_PER_SUB_BOARD), (byte)(index.y / ZONES_PER_SUB_BOARD), (byte)(index.z / ZONES_PER_SUB_BOARD));
            sectorId = new SectorId(
                (byte)(index.x % ZONES_PER_SUB_BOARD / SubSectorId.ZONES_PER_AXIS),
                (byte)(index.y % ZONES_PER_SUB_BOARD / SubSectorId.ZONES_PER_AXIS),
                (byte)(index.z % ZONES_PER_SUB_BOARD / SubSectorId.ZONES_PER_AXIS));
            subSectorId = new SubSectorId(
                (byte)(index.x % SubSectorId.ZONES_PER_AXIS), (byte)(index.y % SubSectorId.ZONES_PER_AXIS), (byte)(index.z % SubSectorId.ZONES_PER_AXIS));
        }

        /// <summary>
        /// As BaseBoardZoneCoordToInfo, with a zone off the base board first moved onto its nearest
        /// edge.
        /// </summary>
        public static void ClampedBaseBoardZoneCoordToInfo(short3 zoneCoord, out SubBoardId subBoardId, out SectorId sectorId, out SubSectorId subSectorId)
        {
            var clamped = new short3(
                (short)math.clamp(zoneCoord.x, -ZONE_OFFSET_XZ, SUB_BOARDS_XZ * ZONES_PER_SUB_BOARD - ZONE_OFFSET_XZ - 1),
                (short)math.clamp(zoneCoord.y, -ZONE_OFFSET_Y, SUB_BOARDS_Y * ZONES_PER_SUB_BOARD - ZONE_OFFSET_Y - 1),
                (short)math.clamp(zoneCoord.z, -ZONE_OFFSET_XZ, SUB_BOARDS_XZ * ZONES_PER_SUB_BOARD - ZONE_OFFSET_XZ - 1));
            BaseBoardZoneCoordToInfo(clamped, out subBoardId, out sectorId, out subSectorId);
        }

        /// <summary>
        /// The centre of a sector in world space.
        /// </summary>
        public static float3 SectorCenterPos(SubBoardSectorId id)
        {
            const int sectorSide = SubSectorId.ZONES_PER_AXIS * Zone.SIDE_LENGTH_I;
            var subBoard = id.SubBoardId.ToCoord();
            var sector = id.SectorId.ToCoord();
            var zoneIndex = new int3(subBoard.x, subBoard.y, subBoard.z) * ZONES_PER_SUB_BOARD
                - new int3(ZONE_OFFSET_XZ, ZONE_OFFSET_Y, ZONE_OFFSET_XZ);
            return (float3)(zoneIndex * Zone.SIDE_LENGTH_I + new int3(sector.x, sector.y, sector.z) * sectorSide) + sectorSide * 0.5f;
        }

        public static SectorsMask MakeSectorMaskForSingleSector(SectorId sectorId) => new SectorsMask(1UL << sectorId.Value);

        // The sectors whose coordinate on one axis lies in [min, max]; axis 0, 1 and 2 are x, y and z.
        private static SectorsMask MakeSectorMaskForAxisRange(int axis, int min, int max)
        {
            ulong bits = 0;
            for (var i = 0; i < SectorsMask.SECTOR_COUNT; i++)
            {
                var coord = new SectorId((byte)i).ToCoord();
                int c = axis == 0 ? coord.x : axis == 1 ? coord.y : coord.z;
                if (c >= min && c <= max)
                    bits |= 1UL << i;
            }
            return new SectorsMask(bits);
        }

        /// <summary>
        /// first: the sectors at or past min on x (for the first sub-board of a range); last: the
        /// sectors at or before max (for the last one). Their intersection is min to max.
        /// </summary>
        public static (SectorsMask first, SectorsMask last) MakeSectorMasksX(byte min, byte max) =>
            (MakeSectorMaskForAxisRange(0, min, SectorId.SECTORS_PER_AXIS - 1), MakeSectorMaskForAxisRange(0, 0, max));

        public static (SectorsMask first, SectorsMask last) MakeSectorMasksY(byte min, byte max) =>
            (MakeSectorMaskForAxisRange(1, min, SectorId.SECTORS_PER_AXIS - 1), MakeSectorMaskForAxisRange(1, 0, max));

        public static (SectorsMask first, SectorsMask last) MakeSectorMasksZ(byte min, byte max) =>
            (MakeSectorMaskForAxisRange(2, min, SectorId.SECTORS_PER_AXIS - 1), MakeSectorMaskForAxisRange(2, 0, max));

        /// <summary>
        /// As the per-axis forms on all three axes at once: the sectors at or past min, and the
        /// sectors at or before max. Within one sub-board their intersection is the box min to max.
        /// </summary>
        public static (SectorsMask first, SectorsMask last) MakeSectorMasks(SectorId min, SectorId max)
        {
            var minCoord = min.ToCoord();
            var maxCoord = max.ToCoord();
            var (xFirst, xLast) = MakeSectorMasksX(minCoord.x, maxCoord.x);
            var (yFirst, yLast) = MakeSectorMasksY(minCoord.y, maxCoord.y);
            var (zFirst, zLast) = MakeSectorMasksZ(minCoord.z, maxCoord.z);
            return (xFirst & yFirst & zFirst, xLast & yLast & zLast);
        }

        /// <summary>
        /// The sub-board coordinates a sector range spans, and per axis the masks for its first
        /// and last sub-board (MakeSectorMasksX/Y/Z).
        /// </summary>
        public static void SectorRegionCoordsAndMasks(SubBoardId minSubBoard, SectorId minSector, SubBoardId maxSubBoard, SectorId maxSector,
            out byte3 minCoordOfSubBoards, out byte3 maxCoordOfSubBoards,
            out SectorsMask xMinMask, out SectorsMask xMaxMask,
            out SectorsMask yMinMask, out SectorsMask yMaxMask,
            out SectorsMask zMinMask, out SectorsMask zMaxMask)
        {
            minCoordOfSubBoards = minSubBoard.ToCoord();
            maxCoordOfSubBoards = maxSubBoard.ToCoord();
            var minSectorCoord = minSector.ToCoord();
            var maxSectorCoord = maxSector.ToCoord();
            (xMinMask, xMaxMask) = MakeSectorMasksX(minSectorCoord.x, maxSectorCoord.x);
            (yMinMask, yMaxMask) = MakeSectorMasksY(minSectorCoord.y, maxSectorCoord.y);
            (zMinMask, zMaxMask) = MakeSectorMasksZ(minSectorCoord.z, maxSectorCoord.z);
        }
    }
}
