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
    }
}
