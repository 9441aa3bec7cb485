/*
 * Checks fog of war on zones by reading it back the way a sector save writes it. FogRows collects
 * a zone's sector data, serializes its fog and decodes it into 256 rows of 16 bits, one row per y
 * and z. Rows builds the expected array. Each test adds or removes fog over boxes on a two-zone
 * board and compares the rows zone by zone.
 */
using System.Linq;
using Bounce.Mathematics;
using DataModel;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using static BrSerialize;

namespace Tests017
{
    public class FogTests
    {
        private static Bounds MinMax(float3 min, float3 max)
        {
            var bounds = new Bounds();
            bounds.SetMinMax(min, max);
            return bounds;
        }

        /// <summary>
        /// A zone's fog as a sector save writes it: one row of 16 x-bits per y and z, or null when
        /// the zone has none to write.
        /// </summary>
        internal static ushort[] FogRows(Board board, short3 coord)
        {
            // The zone must exist, and the collection job is completed before its fog is read.
            Assert.True(board.TryGetZone(coord, out var zone));
            var collated = zone.CollectDataForSector(default, false);
            try
            {
                collated.JobHandle.Complete();
                using var bytes = new NativeList<byte>(600, Allocator.Temp);
                // Null covers both a zone with no fog data and a serializer that declines to
                // write; only the first fog entry is read.
                if (collated.FowData == null || !collated.FowData[0].Item2.SerializeV0(new Writer(bytes)))
                    return null;
                var reader = new Reader();
                reader.Reset(bytes.AsArray(), 0);
                // The leading byte picks the shape: 0 means every row is full, so 256 rows of all
                // ones are returned without reading further; otherwise the rows follow as a
                // collection.
                reader.Read(out byte allSet);
                if (allSet == 0)
                    return Enumerable.Repeat(ushort.MaxValue, 256).ToArray();
                reader.ReadCollection(out NativeArray<ushort> rows);
                // The native rows are copied to a managed array and then disposed.
                using (rows)
                    return rows.ToArray();
            }
            finally
            {
                // The collated data is disposed even when an assert or a read fails.
                collated.Dispose();
            }
        }

        /// <summary>The rows expected with the given x bits set for y in [y0, y1) and z in [z0, z1).</summary>
        private static ushort[] Rows(ushort xBits, int y0, int y1, int z0, int z1)
        {
            var rows = new ushort[256];
            for (var y = y0; y < y1; y++)
            for (var z = z0; z < z1; z++)
                rows[y + z * 16] = xBits;
            return rows;
        }

        /// <summary>A board with tiles in zones (-1,0,0) and (0,0,0), so both are saved.</summary>
        private static TestBoard BoardWithTwoZones()
        {
            var t = new TestBoard();
            // Tiles at x -4, -2 and 0 put pieces in zones -1 and 0.
            t.Board.AddAssets(TestBoard.Tile, new float3(-4, 0, 0), new short3(3, 1, 1), 0);
            t.Step();
            return t;
        }

        [Fact]
        public void FogAddedOverARegionCoversItsCellsAndRemovingPartClearsOnlyThat()
        {
            using var t = BoardWithTwoZones();

            // Every cell each touches: x 2..5 and then 8..9, y 0..1, z 3..5.
            t.Board.AddFog(MinMax(new float3(2.5f, 0, 3.4f), new float3(5.2f, 1.6f, 5.5f)));
            t.Board.AddFog(MinMax(new float3(8, 0, 3), new float3(10, 2, 6)));
            t.Step();
            // The first box touches x cells 2 to 5 and the second touches cells 8 and 9, which
            // gives bits 0b11_0011_1100 on rows y 0..1, z 3..5.
            var expected = Rows(0b11_0011_1100, 0, 2, 3, 6);
            Assert.Equal(expected, FogRows(t.Board, new short3(0, 0, 0)));

            t.Board.RemoveFog(MinMax(new float3(3, 0, 4), new float3(4, 1, 5)));
            t.Step();
            // Removing the box x 3..4, y 0..1, z 4..5 clears only cell x 3 on the row at y 0, z 4
            // (index 64), so 0b11_0011_1100 becomes 0b11_0011_0100.
            expected[0 + 4 * 16] = 0b11_0011_0100;
            Assert.Equal(expected, FogRows(t.Board, new short3(0, 0, 0)));
        }

        [Fact]
        public void FogAcrossAZoneEdgeSetsTheCellsOnBothSides()
        {
            using var t = BoardWithTwoZones();

            t.Board.AddFog(MinMax(new float3(-2, 0, 0), new float3(2, 16, 16)));
            t.Step();

            // World x -2 and -1 are local cells 14 and 15 of zone -1, and x 0 and 1 are cells 0
            // and 1 of zone 0.
            Assert.Equal(Rows(0b1100_0000_0000_0000, 0, 16, 0, 16), FogRows(t.Board, new short3(-1, 0, 0)));
            Assert.Equal(Rows(0b11, 0, 16, 0, 16), FogRows(t.Board, new short3(0, 0, 0)));
        }

        [Fact]
        public void AWhollyFoggedZoneIsAllFogAndClearingItLeavesNoneToSave()
        {
            using var t = BoardWithTwoZones();

            t.Board.AddFog(MinMax(new float3(0, 0, 0), new float3(16, 16, 16)));
            t.Step();
            Assert.All(FogRows(t.Board, new short3(0, 0, 0)), row => Assert.Equal(ushort.MaxValue, row));

            t.Board.RemoveFog(MinMax(new float3(0, 0, 0), new float3(16, 16, 16)));
            t.Step();
            // With no fog left the zone writes none, so FogRows returns null.
            Assert.Null(FogRows(t.Board, new short3(0, 0, 0)));
        }
    }
}
