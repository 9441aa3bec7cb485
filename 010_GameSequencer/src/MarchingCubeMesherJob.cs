/*
 * Turns a bit-packed voxel volume into a flat-shaded triangle list for the fog. Each ushort holds
 * sixteen voxels along x, voxel rows 0 to 15 are read in y and z, and each voxel spans two sample
 * cells per axis. Execute walks the interior cells, then the one-cell-thick layers below, above
 * and at both z ends, and then two bottom edge strips. Every walk packs a cell's eight corner bits
 * into a case id for MakeGeometryForCase, which looks up the case's triangles in Data and places
 * them on edge midpoints from _offsets. Vertices are never shared, and the vertCount shared by
 * reference through all marchers becomes the sequential index list.
 */
using System.Runtime.CompilerServices;

using Bounce.Mathematics;

using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;

using UnityEngine;

using static DataModel.FogOfWarMath;

/// <summary>
/// Builds the fog mesh from a voxel mask using marching cubes. Each voxel covers two samples per axis,
/// and cap cells are added along the bottom, top, back and front so the mesh is closed.
/// </summary>
[BurstCompile(CompileSynchronously = true)]
public struct MarchingCubeMesherJob : IJob
{
    /// <summary>
    /// Number of consecutive sample indices per voxel index: sample s maps to voxel s / 2, so
    /// samples 4 and 5 both read voxel 2.
    /// </summary>
    private const int SAMPLE_MULTIPLIER  = 2;
    /// <summary>
    /// Cells marched along x per row. x runs 0 to 33, so x0 = x / 2 spans 0..16 and x1 = (x + 1) /
    /// 2 spans 0..17. Together these cover all sixteen voxel bits plus one empty cell at each end,
    /// because GetVoxelRowPair shifts every row left by one bit.
    /// </summary>
    private const int SAMPLE_COUNT_X     = 34;
    /// <summary>
    /// Interior cells along y. Sample 30 maps to voxels 15 and 15, so y never goes past voxel row
    /// 15, and the top cap sits at sample 31.
    /// </summary>
    private const int SAMPLE_COUNT_Y     = 31;
    /// <summary>
    /// Interior cells along z, with the same 0..15 voxel range as y. It is also the y bound of the
    /// back and front cap loop. Divided by two, it gives the last row (31 / 2 = 15) used by the
    /// top, front and bottom-front caps.
    /// </summary>
    private const int SAMPLE_COUNT_Z     = 31;

    /// <summary>
    /// Added to every cell origin, so the cell at sample (x, y, z) starts at (x * 0.5 - 0.5, y *
    /// 0.5 + 0.25, z * 0.5). Sample x = 1, whose upper x corner is the first to read voxel bit 0,
    /// therefore starts at world x = 0. SCALE is a const, so using it before its declaration does
    /// not depend on field order.
    /// </summary>
    private static readonly float3 _offset = new float3(-SCALE, SCALE/2f,0);
    /// <summary>
    /// Edge length of one sample cell in world units. It scales _offset, the cell origins in
    /// MakeGeometryForCase and the edge midpoints in GenOffsetsTable, so changing it resizes the
    /// whole mesh uniformly about the origin.
    /// </summary>
    private const float SCALE = 0.5f;

    /// <summary>
    /// Caching the vec3 offsets used to create the 12 cell edge points.
    /// </summary>
    [ReadOnly]
    private NativeArray<float3> _offsets;

    /// <summary>
    /// The voxel array from the masking texture.
    /// </summary>
    [ReadOnly]
    private NativeArray<ushort> _voxels;
    
    /// <summary>
    /// Receives three vertices per emitted triangle, in emission order; nothing is welded or
    /// reused.
    /// </summary>
    [WriteOnly]
    private NativeList<Vector3> _vertices;

    /// <summary>
    /// Parallel to _vertices: each triangle's face normal is added three times so both lists grow
    /// by the same amount.
    /// </summary>
    [WriteOnly]
    private NativeList<Vector3> _normals;

    /// <summary>
    /// Filled only at the end of Execute with 0..vertCount-1, one index per vertex, in order.
    /// </summary>
    [WriteOnly]
    private NativeList<int> _indices;

    /// <summary>
    /// Marches every inner cell, then the cap cells, and finally writes one index per emitted vertex.
    /// </summary>
    public void Execute()
    {
        // Running count of emitted vertices. It is passed by reference through every marcher into
        // MakeGeometryForCase, which adds three per triangle.
        int vertCount = 0;
        // Interior pass: each (z, y) pair marches one full x row. MarchCell takes z first, then y.
        for (int z = 0; z < SAMPLE_COUNT_Z; z++)
        for (int y = 0; y < SAMPLE_COUNT_Y; y++)
            MarchCell(z, y, ref vertCount);
        
        // Caps
        for (int z = 0; z < SAMPLE_COUNT_Z; z++)
        {
            // Sample y = -1 is the layer below the volume. Its lower face has no voxels, so the
            // surface closes underneath voxel row 0.
            MarchCapCellsBottom(-1, z, ref vertCount);     // Bottom

            // Sample y = 31 is the layer above the last interior cell. Its upper face has no
            // voxels, closing the top of voxel row 15.
            MarchCapCellsTop(SAMPLE_COUNT_Y, z, ref vertCount);        // Top
        }
        
        // Back and front caps step through y samples. The bound is SAMPLE_COUNT_Z, which at 31 has
        // the same value as SAMPLE_COUNT_Y.
        for (int y = 0; y < SAMPLE_COUNT_Z; y++)
        {
            // Sample z = -1 lies before z voxel row 0, and only its z1 face reads voxels.
            MarchCapCellsBack(y, -1, ref vertCount);     // Back

            // Sample z = 31 lies past the last interior cell, and only its z0 face reads voxels,
            // from z row 15.
            MarchCapCellsFront(y, SAMPLE_COUNT_Z, ref vertCount);        // Front
        }
         
        // Neither the bottom loop (y = -1, z from 0) nor the back loop (z = -1, y from 0) reaches
        // the cells at (x, -1, -1). This strip closes the edge where those two layers meet.
        MarchCapCellsBottomBack(ref vertCount);
        // Likewise closes the edge where the bottom layer meets the z = 31 layer, at cells (x, -1,
        // 31).
        MarchCapCellsBottomFront(ref vertCount);


        // Vertices are never shared, so the index list is just 0..vertCount-1. Because the indices
        // start at 0, they match the vertices added here only if _vertices held nothing before the
        // job ran.
        for (int i = 0; i < vertCount; ++i)
        {
            _indices.Add(i);
        }
    }

    /// <summary>
    /// Fetches two adjacent x rows at once: the ushort at MaskIndexYZ(y, z) and the one after it,
    /// which every caller uses as the row for the next y. Each row is shifted left one bit, so
    /// voxel bit n sits at bit n + 1 and bit 0 is always 0. That blank bit 0 and the blank bit 17
    /// give the mesh an empty column at both x ends.
    /// </summary>
    static unsafe void GetVoxelRowPair(NativeArray<ushort> voxels, int y, int z, out uint r0, out uint r1)
    {
        // Byte offset of the first ushort, needed because the read below goes through a byte
        // pointer.
        var voxelId = MaskIndexYZ(y, z) * UnsafeUtility.SizeOf<ushort>();
        // Reads four bytes, i.e. two consecutive ushorts, in one load through a raw pointer with
        // no bounds check. The array must therefore contain an element after MaskIndexYZ(y, z).
        uint row = *(uint*)((byte*)voxels.GetUnsafeReadOnlyPtr() + voxelId);

        // On a little-endian target the lower 16 bits are the ushort at the computed index; a row
        // 0b101 becomes 0b1010.
        r0 = (row & 0xFFFF) << 1;
        // The upper 16 bits are the following ushort, shifted the same way.
        r1 = (row >> 16) << 1;
    }

    /// <summary>
    /// Maps a cell's sample coordinates to the voxel rows under its two corners along y and along
    /// z.
    /// </summary>
    static void CalcSampleIndicies(int sampleY, int sampleZ, out int y0,out int y1, out int z0, out int z1)
    {
        // Integer division truncates toward zero, so sample -1 (the bottom and back caps) gives
        // voxel 0 rather than -1.
        y0 = sampleY / SAMPLE_MULTIPLIER;
        // An even sample gives y1 == y0, a cell inside one voxel; an odd sample gives y1 = y0 + 1,
        // a cell straddling two voxels. For example, sample 4 gives 2 and 2, and sample 5 gives 2
        // and 3.
        y1 = (sampleY + 1) / SAMPLE_MULTIPLIER;

        // Same mapping along z; sample 30 gives z0 = z1 = 15, the last row any caller reads.
        z0 = sampleZ / SAMPLE_MULTIPLIER;
        z1 = (sampleZ + 1) / SAMPLE_MULTIPLIER;
    }

    /// <summary>
    /// Marches one interior x row of cells at (sampleY, sampleZ), building an 8-bit case from the
    /// up to four voxel rows that touch the cell's corners.
    /// </summary>
    private void MarchCell(int sampleZ, int sampleY, ref int vertCount)
    {
        CalcSampleIndicies(sampleY, sampleZ, out var y0, out var y1, out var z0, out var z1);

        // r00 is row (y0, z0), and r01 is the row after it, used for y0 + 1.
        GetVoxelRowPair(_voxels, y0, z0, out var r00, out var r01);
        // r10 and r11 are the same pair at z1. When z0 == z1 both reads return the same rows, so z
        // needs no special case.
        GetVoxelRowPair(_voxels, y0, z1, out var r10, out var r11);
        // For an even sample y both corner layers lie in the same voxel row, so the following row
        // must not be used; the y1 rows are replaced by the y0 rows.
        if (y0 == y1)
        {
            r01 = r00;
            r11 = r10;
        }

        // Walks 34 cells. x = 0 reads only the blank bit 0, and x = 33 reads bit 16 (voxel 15) and
        // the blank bit 17. This closes the volume along x without separate cap passes.
        for (int x = 0; x < SAMPLE_COUNT_X; x++)
        {
            // Same truncating sample-to-voxel mapping as CalcSampleIndicies, applied to x.
            int x0 = x / SAMPLE_MULTIPLIER;
            // x1 equals x0 for even x and x0 + 1 for odd x; x = 3 reads shifted bits 1 and 2,
            // which hold voxels 0 and 1.
            int x1 = (x + 1) / SAMPLE_MULTIPLIER;

            // Case bit index is cx + 2 * cy + 4 * cz for a corner with cx, cy, cz each 0 or 1. So
            // bit 0 is (x0, y0, z0), bit 1 (x1, y0, z0), bit 2 (x0, y1, z0), bit 3 (x1, y1, z0),
            // and bits 4 to 7 repeat this at z1. Edge 0 of the offsets table, at (0.5, 0, 0), lies
            // between the corners of bits 0 and 1.
            uint caseId = 0u;
            // Each term tests one voxel bit of a row and moves it to its corner's bit. For r00 =
            // 0b110 and x = 2 (x0 = x1 = 1), bits 0 and 1 are both set.
            caseId |= ((r00 >> x0) & 0x1) << 0;
            caseId |= ((r00 >> x1) & 0x1) << 1;
            caseId |= ((r01 >> x0) & 0x1) << 2;
            caseId |= ((r01 >> x1) & 0x1) << 3;

            // Corners on the z1 face come from the rows read at z1.
            caseId |= ((r10 >> x0) & 0x1) << 4;
            caseId |= ((r10 >> x1) & 0x1) << 5;
            caseId |= ((r11 >> x0) & 0x1) << 6;
            caseId |= ((r11 >> x1) & 0x1) << 7;

            // MakeGeometryForCase turns these integer sample coordinates into the cell's world
            // origin.
            MakeGeometryForCase(new int3(x, sampleY, sampleZ), caseId, ref vertCount);
        }
    }
    
    /// <summary>
    /// Closes the top of the volume. The cell's lower corners read voxel row 15 (SAMPLE_COUNT_Z /
    /// 2) at z0 and z1, while the upper corner bits 2, 3, 6 and 7 stay 0. Any filled voxel in that
    /// row therefore gives a non-zero case here.
    /// </summary>
    void MarchCapCellsTop(int sampleY, int sampleZ, ref int vertCount)
    {
        // Only z0 and z1 are needed, because the y row is fixed.
        CalcSampleIndicies(sampleY, sampleZ, out _, out _, out var z0, out var z1);

        // y row 15 at z0.
        GetVoxelRowPair(_voxels, SAMPLE_COUNT_Z/2, z0, out var r00, out var r01);
        // y row 15 at z1; equal to the row above when z0 == z1.
        GetVoxelRowPair(_voxels, SAMPLE_COUNT_Z/2, z1, out var r10, out var r11);


        // Same 34-cell x walk as MarchCell, with the blank end bits closing the x sides.
        for (int x = 0; x < SAMPLE_COUNT_X; x++)
        {
            // The literal 2 has the same value as SAMPLE_MULTIPLIER.
            int x0 = x / 2;
            int x1 = (x + 1) / 2;

            // Only bits 0, 1, 4 and 5, the y0 face, can be set.
            uint caseId = 0u;
            caseId |= ((r00 >> x0) & 0x1) << 0;
            caseId |= ((r00 >> x1) & 0x1) << 1;
            caseId |= ((r10 >> x0) & 0x1) << 4;
            caseId |= ((r10 >> x1) & 0x1) << 5;

            // sampleY is 31, so the origin's y is 31 * 0.5 + 0.25 = 15.75.
            MakeGeometryForCase(new int3(x, sampleY, sampleZ), caseId, ref vertCount);
        }
    }

    /// <summary>
    /// Mirror of MarchCapCellsTop for the layer below the volume: voxel row 0 supplies the upper
    /// corners and the lower face stays empty.
    /// </summary>
    void MarchCapCellsBottom(int sampleY, int sampleZ, ref int vertCount)
    {
        // sampleY is -1 here; only z0 and z1 are used.
        CalcSampleIndicies(sampleY, sampleZ, out _, out _, out var z0, out var z1);

        // y row 0 at z0 and, on the next line, at z1.
        GetVoxelRowPair(_voxels, 0, z0, out var r00, out var r01);
        GetVoxelRowPair(_voxels, 0, z1, out var r10, out var r11);

        for (int x = 0; x < SAMPLE_COUNT_X; x++)
        {
            int x0 = x / 2;
            int x1 = (x + 1) / 2;

            // Row 0 fills bits 2, 3, 6 and 7, the y1 corners, because this cell sits one sample
            // below row 0.
            uint caseId = 0u;
            caseId |= ((r00 >> x0) & 0x1) << 2;
            caseId |= ((r00 >> x1) & 0x1) << 3;
            caseId |= ((r10 >> x0) & 0x1) << 6;
            caseId |= ((r10 >> x1) & 0x1) << 7;

            // The origin's y is -1 * 0.5 + 0.25 = -0.25.
            MakeGeometryForCase(new int3(x, sampleY, sampleZ), caseId, ref vertCount);
        }
    }

    /// <summary>
    /// Marches the single row of cells at sample (x, -1, -1). Only their (y1, z1) corners can be
    /// filled, from voxel row y = 0, z = 0.
    /// </summary>
    void MarchCapCellsBottomBack(ref int vertCount)
    {
        // Only the first row of this pair, y = 0 at z = 0, feeds the case.
        GetVoxelRowPair(_voxels, 0, 0, out var r10, out var r11);

        // Same 34-cell x walk, so this strip also ends in empty cells at both x ends.
        for (int x = 0; x < SAMPLE_COUNT_X; x++)
        {
            int x0 = x / 2;
            int x1 = (x + 1) / 2;

            uint caseId = 0u;
            // Bits 6 and 7 are the x0 and x1 corners at y1, z1.
            caseId |= ((r10 >> x0) & 0x1) << 6;
            caseId |= ((r10 >> x1) & 0x1) << 7;

            // The origin is (x * 0.5 - 0.5, -0.25, -0.5).
            MakeGeometryForCase(new int3(x, -1, -1), caseId, ref vertCount);
        }
    }
    /// <summary>
    /// Cells at sample (x, -1, 31): the (y1, z0) corners read voxel row y = 0, z = 15, and every
    /// other corner is empty.
    /// </summary>
    void MarchCapCellsBottomFront(ref int vertCount)
    {
        // SAMPLE_COUNT_Z / 2 = 15, the last z row.
        GetVoxelRowPair(_voxels, 0, SAMPLE_COUNT_Z / 2, out var r10, out var r11);

        for (int x = 0; x < SAMPLE_COUNT_X; x++)
        {
            int x0 = x / 2;
            int x1 = (x + 1) / 2;

            uint caseId = 0u;
            // Bits 2 and 3 are the x0 and x1 corners at y1, z0.
            caseId |= ((r10 >> x0) & 0x1) << 2;
            caseId |= ((r10 >> x1) & 0x1) << 3;

            // The origin's z is 31 * 0.5 = 15.5, one cell past the last interior cell.
            MakeGeometryForCase(new int3(x, -1, SAMPLE_COUNT_Z), caseId, ref vertCount);
        }
    }

    /// <summary>
    /// Closes the volume at sample z = -1. The z1 face reads z row 0 at both y corners, and bits 0
    /// to 3 stay 0.
    /// </summary>
    void MarchCapCellsBack(int sampleY, int sampleZ, ref int vertCount)
    {
        // Only y0 and y1 matter here, because z is fixed at row 0.
        CalcSampleIndicies(sampleY, sampleZ, out var y0, out var y1, out _, out _);
        // r10 is row (y0, 0), and r11 is the following row, used for y1.
        GetVoxelRowPair(_voxels, y0, 0, out var r10, out var r11);
        // For an even sample y the y1 row is replaced by the y0 row, as in MarchCell.
        if (y0 == y1)
        {
            r11 = r10;
        }

        for (int x = 0; x < SAMPLE_COUNT_X; x++)
        {
            int x0 = x / 2;
            int x1 = (x + 1) / 2;

            uint caseId = 0u;
            // Bits 4 and 5 come from y0, and bits 6 and 7 from y1, all on the z1 face.
            caseId |= ((r10 >> x0) & 0x1) << 4;
            caseId |= ((r10 >> x1) & 0x1) << 5;
            caseId |= ((r11 >> x0) & 0x1) << 6;
            caseId |= ((r11 >> x1) & 0x1) << 7;

            MakeGeometryForCase(new int3(x, sampleY, sampleZ), caseId, ref vertCount);
        }
    }

    /// <summary>
    /// Closes the volume at sample z = 31. The z0 face reads z row 15, and bits 4 to 7 stay 0.
    /// </summary>
    void MarchCapCellsFront(int sampleY, int sampleZ, ref int vertCount)
    {
        CalcSampleIndicies(sampleY, sampleZ, out var y0, out var y1, out _, out _);
        // SAMPLE_COUNT_Z / SAMPLE_MULTIPLIER = 31 / 2 = 15.
        GetVoxelRowPair(_voxels, y0, SAMPLE_COUNT_Z / SAMPLE_MULTIPLIER, out var r00, out var r01);

        // For an even sample y the y1 row is replaced by the y0 row, as in MarchCell.
        if (y0 == y1)
        {
            r01 = r00;
        }

        for (int x = 0; x < SAMPLE_COUNT_X; x++)
        {
            int x0 = x / 2;
            int x1 = (x + 1) / 2;

            uint caseId = 0u;
            // Bits 0 to 3 form the z0 face: 0 and 1 from y0, 2 and 3 from y1.
            caseId |= ((r00 >> x0) & 0x1) << 0;
            caseId |= ((r00 >> x1) & 0x1) << 1;
            caseId |= ((r01 >> x0) & 0x1) << 2;
            caseId |= ((r01 >> x1) & 0x1) << 3;

            MakeGeometryForCase(new int3(x, sampleY, sampleZ), caseId, ref vertCount);
        }
    }

    /// <summary>
    /// Looks up the triangles of the case and emits them at the cell's position.
    /// </summary>
    /// <param name="sampleId">3D Texture Sample Cell Index</param>
    /// <param name="caseId">Case Id</param>
    /// <param name="vertCount">The running vertex count used for index buffering</param>
    private void MakeGeometryForCase(int3 sampleId, uint caseId, ref int vertCount)
    {
        // For sampleId (33, 30, 30): (16.5, 15, 15) + (-0.5, 0.25, 0) = (16, 15.25, 15). The
        // lookup gives the index of the case's first triangle in Data._cases and its triangle
        // count. caseId stays within 0..255 because every marcher sets only bits 0 to 7, and cases
        // 0 and 255 have count 0 and emit nothing.
        var position = ((float3)sampleId * SCALE) + _offset;
        (int v0, int v1) = Data._casesLookup[caseId];

        // A case's triangles are stored contiguously: case 3 maps to (2, 2), so _cases[2] and
        // _cases[3] are emitted.
        int end = v0 + v1;
        for (int i = v0; i < end; ++i)
        {
            EdgeToBoundaryVertex(Data._cases[i], position);
        }
        // Keeps vertCount equal to the number of vertices appended, three per triangle; Execute
        // later turns that count into indices.
        vertCount += (v1 *3);
    }
    
    /// <summary>
    /// Each component of offsetIndex names one of the 12 edge midpoints in _offsets, and the
    /// triangle's corners are those midpoints moved to the cell origin. For triangle (8, 0, 3) at
    /// origin (0, 0, 0) the corners are (0, 0, 0.25), (0.25, 0, 0) and (0, 0.25, 0).
    /// </summary>
    private void EdgeToBoundaryVertex(int3 offsetIndex, float3 position)
    {
        float3 vert0 = position + _offsets[offsetIndex.x];
        float3 vert1 = position + _offsets[offsetIndex.y];
        float3 vert2 = position + _offsets[offsetIndex.z];
        // Vertices are added in table order, so each triangle's winding, and with it the direction
        // of the normal below, comes straight from Data._cases.
        _vertices.Add(vert0);
        _vertices.Add(vert1);
        _vertices.Add(vert2);

        // One flat normal per triangle gives faceted shading. It is repeated for all three
        // vertices to keep _normals parallel to _vertices.
        var normal = GenFaceNormals(vert0, vert1, vert2);
        _normals.Add(normal);
        _normals.Add(normal);
        _normals.Add(normal);
    }

    /// <summary>
    /// Crosses the two edges leaving vert0 after normalizing them, so the result has length equal
    /// to the sine of the angle at vert0. For the triangle above, the edges are (0.25, 0, -0.25)
    /// and (0, 0.25, -0.25), giving (0.5, 0.5, 0.5), of length about 0.87 for the 60-degree angle.
    /// </summary>
    static float3 GenFaceNormals(float3 vert0, float3 vert1, float3 vert2) => 
        math.cross(math.normalize(vert1 - vert0), math.normalize(vert2 - vert0));

    /// <summary>
    /// Wires the offsets table, the voxel volume and the output lists from JobData into a job. The
    /// job allocates nothing itself, so these containers must stay alive until it completes and be
    /// disposed by their owners.
    /// </summary>
    public static MarchingCubeMesherJob Create(NativeArray<float3> offsetsTable, NativeArray<ushort> volume, FogMesherManager.JobData data)
    {
        return new MarchingCubeMesherJob()
        {
            _offsets = offsetsTable,
            _voxels = volume,

            _vertices = data.Vertices,
            _normals = data.Normals,
            _indices = data.Indices
        };
    }


    /// <summary>
    /// For declaring static tables of unchanging internal data
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// The 12 edge midpoints of a cell, scaled to the sample size.
        /// </summary>
        /// <returns></returns>
        public static NativeArray<float3> GenOffsetsTable()
        {
            // Edge midpoints in unit-cell coordinates, scaled to the cell size. Entries 0 to 3 lie
            // on the z = 0 face, 4 to 7 repeat them on the z = 1 face, and 8 to 11 are the edges
            // running along z. Entry 1, (1, 0.5, 0) * 0.5 = (0.5, 0.25, 0), is the midpoint of the
            // edge between the corners of case bits 1 and 3.
            float3[] arr = new float3[]
            {
                new float3(0.5f,0, 0) * SCALE,
                new float3(1f,0.5f, 0) * SCALE,
                new float3(0.5f,1, 0) * SCALE,
                new float3(0,0.5f, 0) * SCALE,

                new float3(0.5f,0, 1) * SCALE,
                new float3(1f,0.5f, 1) * SCALE,
                new float3(0.5f,1f, 1) * SCALE,
                new float3(0,0.5f, 1) * SCALE,

                new float3(0,0, 0.5f) * SCALE,
                new float3(1f,0, 0.5f) * SCALE,
                new float3(1f,1, 0.5f) * SCALE,
                new float3(0,1, 0.5f) * SCALE
            };

            // A Persistent allocation is never freed automatically, so the receiver of this array
            // must dispose it. ClearMemory zeroes it before all twelve entries are overwritten.
            NativeArray<float3> array = new NativeArray<float3>(12, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            for (int i = 0, len = arr.Length; i < len; ++i)
            {
                array[i] = arr[i];
            }

            
            return array;
        }

        /// <summary>
        /// Cases lookup - 256 entries, each holding the first triangle and the triangle count in _cases.
        /// </summary>
        public static readonly int2[] _casesLookup = new int2[]
        {
            new int2(0, 0),
            new int2(0, 1),
            new int2(1, 1),
            new int2(2, 2),
            new int2(4, 1),
            new int2(5, 2),
            new int2(7, 2),
            new int2(9, 3),
            new int2(12, 1),
            new int2(13, 2),
            new int2(15, 2),
            new int2(17, 3),
            new int2(20, 2),
            new int2(22, 3),
            new int2(25, 3),
            new int2(28, 2),
            new int2(30, 1),
            new int2(31, 2),
            new int2(33, 2),
            new int2(35, 3),
            new int2(38, 2),
            new int2(40, 3),
            new int2(43, 3),
            new int2(46, 4),
            new int2(50, 2),
            new int2(52, 3),
            new int2(55, 3),
            new int2(58, 4),
            new int2(62, 3),
            new int2(65, 4),
            new int2(69, 4),
            new int2(73, 3),
            new int2(76, 1),
            new int2(77, 2),
            new int2(79, 2),
            new int2(81, 3),
            new int2(84, 2),
            new int2(86, 3),
            new int2(89, 3),
            new int2(92, 4),
            new int2(96, 2),
            new int2(98, 3),
            new int2(101, 3),
            new int2(104, 4),
            new int2(108, 3),
            new int2(111, 4),
            new int2(115, 4),
            new int2(119, 3),
            new int2(122, 2),
            new int2(124, 3),
            new int2(127, 3),
            new int2(130, 2),
            new int2(132, 3),
            new int2(135, 4),
            new int2(139, 4),
            new int2(143, 3),
            new int2(146, 3),
            new int2(149, 4),
            new int2(153, 4),
            new int2(157, 3),
            new int2(160, 4),
            new int2(164, 5),
            new int2(169, 5),
            new int2(174, 2),
            new int2(176, 1),
            new int2(177, 2),
            new int2(179, 2),
            new int2(181, 3),
            new int2(184, 2),
            new int2(186, 3),
            new int2(189, 3),
            new int2(192, 4),
            new int2(196, 2),
            new int2(198, 3),
            new int2(201, 3),
            new int2(204, 4),
            new int2(208, 3),
            new int2(211, 4),
            new int2(215, 4),
            new int2(219, 3),
            new int2(222, 2),
            new int2(224, 3),
            new int2(227, 3),
            new int2(230, 4),
            new int2(234, 3),
            new int2(237, 2),
            new int2(239, 4),
            new int2(243, 3),
            new int2(246, 3),
            new int2(249, 4),
            new int2(253, 4),
            new int2(257, 5),
            new int2(262, 4),
            new int2(266, 3),
            new int2(269, 5),
            new int2(274, 2),
            new int2(276, 2),
            new int2(278, 3),
            new int2(281, 3),
            new int2(284, 4),
            new int2(288, 3),
            new int2(291, 4),
            new int2(295, 4),
            new int2(299, 5),
            new int2(304, 3),
            new int2(307, 4),
            new int2(311, 4),
            new int2(315, 5),
            new int2(320, 4),
            new int2(324, 5),
            new int2(329, 5),
            new int2(334, 4),
            new int2(338, 3),
            new int2(341, 4),
            new int2(345, 4),
            new int2(349, 3),
            new int2(352, 4),
            new int2(356, 3),
            new int2(359, 5),
            new int2(364, 2),
            new int2(366, 4),
            new int2(370, 5),
            new int2(375, 5),
            new int2(380, 4),
            new int2(384, 5),
            new int2(389, 4),
            new int2(393, 2),
            new int2(395, 1),
            new int2(396, 1),
            new int2(397, 2),
            new int2(399, 2),
            new int2(401, 3),
            new int2(404, 2),
            new int2(406, 3),
            new int2(409, 3),
            new int2(412, 4),
            new int2(416, 2),
            new int2(418, 3),
            new int2(421, 3),
            new int2(424, 4),
            new int2(428, 3),
            new int2(431, 4),
            new int2(435, 4),
            new int2(439, 3),
            new int2(442, 2),
            new int2(444, 3),
            new int2(447, 3),
            new int2(450, 4),
            new int2(454, 3),
            new int2(457, 4),
            new int2(461, 4),
            new int2(465, 5),
            new int2(470, 3),
            new int2(473, 4),
            new int2(477, 4),
            new int2(481, 5),
            new int2(486, 4),
            new int2(490, 5),
            new int2(495, 5),
            new int2(500, 4),
            new int2(504, 2),
            new int2(506, 3),
            new int2(509, 3),
            new int2(512, 4),
            new int2(516, 3),
            new int2(519, 4),
            new int2(523, 4),
            new int2(527, 5),
            new int2(532, 3),
            new int2(535, 4),
            new int2(539, 2),
            new int2(541, 3),
            new int2(544, 4),
            new int2(548, 5),
            new int2(553, 3),
            new int2(556, 2),
            new int2(558, 3),
            new int2(561, 4),
            new int2(565, 4),
            new int2(569, 3),
            new int2(572, 4),
            new int2(576, 5),
            new int2(581, 5),
            new int2(586, 4),
            new int2(590, 4),
            new int2(594, 5),
            new int2(599, 3),
            new int2(602, 2),
            new int2(604, 5),
            new int2(609, 2),
            new int2(611, 4),
            new int2(615, 1),
            new int2(616, 2),
            new int2(618, 3),
            new int2(621, 3),
            new int2(624, 4),
            new int2(628, 3),
            new int2(631, 4),
            new int2(635, 4),
            new int2(639, 5),
            new int2(644, 3),
            new int2(647, 4),
            new int2(651, 4),
            new int2(655, 5),
            new int2(660, 2),
            new int2(662, 3),
            new int2(665, 3),
            new int2(668, 2),
            new int2(670, 3),
            new int2(673, 4),
            new int2(677, 4),
            new int2(681, 5),
            new int2(686, 4),
            new int2(690, 3),
            new int2(693, 5),
            new int2(698, 4),
            new int2(702, 4),
            new int2(706, 5),
            new int2(711, 5),
            new int2(716, 2),
            new int2(718, 3),
            new int2(721, 2),
            new int2(723, 4),
            new int2(727, 1),
            new int2(728, 3),
            new int2(731, 4),
            new int2(735, 4),
            new int2(739, 5),
            new int2(744, 4),
            new int2(748, 5),
            new int2(753, 5),
            new int2(758, 2),
            new int2(760, 4),
            new int2(764, 5),
            new int2(769, 3),
            new int2(772, 4),
            new int2(776, 3),
            new int2(779, 4),
            new int2(783, 2),
            new int2(785, 1),
            new int2(786, 2),
            new int2(788, 3),
            new int2(791, 3),
            new int2(794, 2),
            new int2(796, 3),
            new int2(799, 2),
            new int2(801, 4),
            new int2(805, 1),
            new int2(806, 3),
            new int2(809, 4),
            new int2(813, 2),
            new int2(815, 1),
            new int2(816, 2),
            new int2(818, 1),
            new int2(819, 1),
            new int2(820, 0)
        };

        /// <summary>
        /// Flat list of triangles, each int3 holding three indices into the edge-midpoint table. A
        /// case's triangles start at _casesLookup[case].x and run for _casesLookup[case].y entries,
        /// so the lookup starts must stay in step with any change here. Case 1 uses only _cases[0]
        /// = (8, 0, 3), the three edges meeting at the corner of bit 0. The final (-1, -1, -1)
        /// entry is index 820, which case 255 points to with count 0, so it is never read.
        /// </summary>
        public static readonly int3[] _cases = new int3[]
        {
            new int3(8, 0, 3),
            new int3(1, 0, 9),
            new int3(8, 1, 3),
            new int3(8, 9, 1),
            new int3(3, 2, 11),
            new int3(0, 2, 8),
            new int3(2, 11, 8),
            new int3(1, 0, 9),
            new int3(2, 11, 3),
            new int3(2, 9, 1),
            new int3(11, 9, 2),
            new int3(8, 9, 11),
            new int3(10, 2, 1),
            new int3(8, 0, 3),
            new int3(1, 10, 2),
            new int3(9, 2, 0),
            new int3(9, 10, 2),
            new int3(3, 8, 2),
            new int3(2, 8, 10),
            new int3(10, 8, 9),
            new int3(3, 10, 11),
            new int3(3, 1, 10),
            new int3(1, 10, 0),
            new int3(0, 10, 8),
            new int3(8, 10, 11),
            new int3(0, 11, 3),
            new int3(9, 11, 0),
            new int3(10, 11, 9),
            new int3(8, 9, 11),
            new int3(11, 9, 10),
            new int3(7, 4, 8),
            new int3(3, 7, 0),
            new int3(7, 4, 0),
            new int3(7, 4, 8),
            new int3(9, 1, 0),
            new int3(9, 1, 4),
            new int3(4, 1, 7),
            new int3(7, 1, 3),
            new int3(4, 8, 7),
            new int3(3, 2, 11),
            new int3(7, 4, 11),
            new int3(11, 4, 2),
            new int3(2, 4, 0),
            new int3(1, 0, 9),
            new int3(2, 11, 3),
            new int3(8, 7, 4),
            new int3(2, 11, 1),
            new int3(1, 11, 9),
            new int3(9, 11, 7),
            new int3(9, 7, 4),
            new int3(7, 4, 8),
            new int3(2, 1, 10),
            new int3(4, 3, 7),
            new int3(4, 0, 3),
            new int3(2, 1, 10),
            new int3(2, 0, 10),
            new int3(0, 9, 10),
            new int3(7, 4, 8),
            new int3(9, 10, 4),
            new int3(4, 10, 3),
            new int3(3, 10, 2),
            new int3(4, 3, 7),
            new int3(10, 11, 1),
            new int3(11, 3, 1),
            new int3(4, 8, 7),
            new int3(4, 0, 7),
            new int3(7, 0, 10),
            new int3(0, 1, 10),
            new int3(7, 10, 11),
            new int3(7, 4, 8),
            new int3(0, 11, 3),
            new int3(9, 11, 0),
            new int3(10, 11, 9),
            new int3(4, 11, 7),
            new int3(9, 11, 4),
            new int3(10, 11, 9),
            new int3(9, 4, 5),
            new int3(9, 4, 5),
            new int3(0, 3, 8),
            new int3(0, 5, 1),
            new int3(0, 4, 5),
            new int3(4, 3, 8),
            new int3(5, 3, 4),
            new int3(1, 3, 5),
            new int3(9, 4, 5),
            new int3(11, 3, 2),
            new int3(11, 0, 2),
            new int3(11, 8, 0),
            new int3(9, 4, 5),
            new int3(5, 1, 4),
            new int3(1, 0, 4),
            new int3(11, 3, 2),
            new int3(5, 1, 4),
            new int3(4, 1, 11),
            new int3(1, 2, 11),
            new int3(4, 11, 8),
            new int3(5, 9, 4),
            new int3(10, 2, 1),
            new int3(8, 0, 3),
            new int3(1, 10, 2),
            new int3(4, 5, 9),
            new int3(10, 4, 5),
            new int3(2, 4, 10),
            new int3(0, 4, 2),
            new int3(3, 10, 2),
            new int3(8, 10, 3),
            new int3(5, 10, 8),
            new int3(4, 5, 8),
            new int3(3, 10, 11),
            new int3(3, 1, 10),
            new int3(5, 9, 4),
            new int3(9, 4, 5),
            new int3(1, 10, 0),
            new int3(0, 10, 8),
            new int3(8, 10, 11),
            new int3(5, 0, 4),
            new int3(11, 0, 5),
            new int3(11, 3, 0),
            new int3(10, 11, 5),
            new int3(5, 10, 4),
            new int3(4, 10, 8),
            new int3(8, 10, 11),
            new int3(9, 7, 5),
            new int3(9, 8, 7),
            new int3(0, 5, 9),
            new int3(3, 5, 0),
            new int3(7, 5, 3),
            new int3(8, 7, 0),
            new int3(0, 7, 1),
            new int3(1, 7, 5),
            new int3(7, 5, 3),
            new int3(3, 5, 1),
            new int3(9, 7, 5),
            new int3(9, 8, 7),
            new int3(11, 3, 2),
            new int3(0, 2, 9),
            new int3(9, 2, 7),
            new int3(7, 2, 11),
            new int3(9, 7, 5),
            new int3(3, 2, 11),
            new int3(8, 7, 0),
            new int3(0, 7, 1),
            new int3(1, 7, 5),
            new int3(11, 1, 2),
            new int3(7, 1, 11),
            new int3(5, 1, 7),
            new int3(7, 5, 8),
            new int3(5, 9, 8),
            new int3(2, 1, 10),
            new int3(10, 2, 1),
            new int3(0, 5, 9),
            new int3(3, 5, 0),
            new int3(7, 5, 3),
            new int3(8, 2, 0),
            new int3(5, 2, 8),
            new int3(10, 2, 5),
            new int3(7, 5, 8),
            new int3(2, 3, 10),
            new int3(10, 3, 5),
            new int3(5, 3, 7),
            new int3(3, 1, 11),
            new int3(11, 1, 10),
            new int3(8, 7, 9),
            new int3(9, 7, 5),
            new int3(11, 7, 0),
            new int3(7, 5, 0),
            new int3(5, 9, 0),
            new int3(10, 11, 0),
            new int3(1, 10, 0),
            new int3(0, 5, 10),
            new int3(0, 7, 5),
            new int3(0, 8, 7),
            new int3(0, 10, 11),
            new int3(0, 11, 3),
            new int3(10, 11, 5),
            new int3(11, 7, 5),
            new int3(11, 6, 7),
            new int3(3, 8, 0),
            new int3(11, 6, 7),
            new int3(1, 0, 9),
            new int3(6, 7, 11),
            new int3(1, 3, 9),
            new int3(3, 8, 9),
            new int3(6, 7, 11),
            new int3(2, 6, 3),
            new int3(6, 7, 3),
            new int3(8, 6, 7),
            new int3(0, 6, 8),
            new int3(2, 6, 0),
            new int3(7, 2, 6),
            new int3(7, 3, 2),
            new int3(1, 0, 9),
            new int3(8, 9, 7),
            new int3(7, 9, 2),
            new int3(2, 9, 1),
            new int3(7, 2, 6),
            new int3(10, 2, 1),
            new int3(6, 7, 11),
            new int3(10, 2, 1),
            new int3(3, 8, 0),
            new int3(6, 7, 11),
            new int3(9, 2, 0),
            new int3(9, 10, 2),
            new int3(11, 6, 7),
            new int3(11, 6, 7),
            new int3(3, 8, 2),
            new int3(2, 8, 10),
            new int3(10, 8, 9),
            new int3(6, 1, 10),
            new int3(7, 1, 6),
            new int3(3, 1, 7),
            new int3(8, 0, 7),
            new int3(7, 0, 6),
            new int3(6, 0, 1),
            new int3(6, 1, 10),
            new int3(7, 3, 6),
            new int3(6, 3, 9),
            new int3(3, 0, 9),
            new int3(6, 9, 10),
            new int3(7, 8, 6),
            new int3(6, 8, 10),
            new int3(10, 8, 9),
            new int3(8, 11, 4),
            new int3(11, 6, 4),
            new int3(11, 0, 3),
            new int3(6, 0, 11),
            new int3(4, 0, 6),
            new int3(6, 4, 11),
            new int3(4, 8, 11),
            new int3(1, 0, 9),
            new int3(1, 3, 9),
            new int3(9, 3, 6),
            new int3(3, 11, 6),
            new int3(9, 6, 4),
            new int3(3, 2, 8),
            new int3(8, 2, 4),
            new int3(4, 2, 6),
            new int3(2, 4, 0),
            new int3(6, 4, 2),
            new int3(0, 9, 1),
            new int3(3, 2, 8),
            new int3(8, 2, 4),
            new int3(4, 2, 6),
            new int3(1, 2, 9),
            new int3(9, 2, 4),
            new int3(4, 2, 6),
            new int3(8, 11, 4),
            new int3(11, 6, 4),
            new int3(1, 10, 2),
            new int3(1, 10, 2),
            new int3(11, 0, 3),
            new int3(6, 0, 11),
            new int3(4, 0, 6),
            new int3(2, 9, 10),
            new int3(0, 9, 2),
            new int3(4, 11, 6),
            new int3(8, 11, 4),
            new int3(3, 4, 9),
            new int3(3, 6, 4),
            new int3(3, 11, 6),
            new int3(3, 9, 10),
            new int3(3, 10, 2),
            new int3(10, 3, 1),
            new int3(4, 3, 10),
            new int3(4, 8, 3),
            new int3(6, 4, 10),
            new int3(10, 0, 1),
            new int3(6, 0, 10),
            new int3(4, 0, 6),
            new int3(3, 10, 6),
            new int3(3, 9, 10),
            new int3(3, 0, 9),
            new int3(3, 6, 4),
            new int3(3, 4, 8),
            new int3(9, 10, 4),
            new int3(10, 6, 4),
            new int3(9, 4, 5),
            new int3(7, 11, 6),
            new int3(9, 4, 5),
            new int3(7, 11, 6),
            new int3(0, 3, 8),
            new int3(0, 5, 1),
            new int3(0, 4, 5),
            new int3(6, 7, 11),
            new int3(11, 6, 7),
            new int3(4, 3, 8),
            new int3(5, 3, 4),
            new int3(1, 3, 5),
            new int3(2, 6, 3),
            new int3(6, 7, 3),
            new int3(9, 4, 5),
            new int3(5, 9, 4),
            new int3(8, 6, 7),
            new int3(0, 6, 8),
            new int3(2, 6, 0),
            new int3(7, 3, 6),
            new int3(6, 3, 2),
            new int3(4, 5, 0),
            new int3(0, 5, 1),
            new int3(8, 1, 2),
            new int3(8, 5, 1),
            new int3(8, 4, 5),
            new int3(8, 2, 6),
            new int3(8, 6, 7),
            new int3(1, 10, 2),
            new int3(9, 4, 5),
            new int3(6, 7, 11),
            new int3(8, 0, 3),
            new int3(4, 5, 9),
            new int3(10, 2, 1),
            new int3(11, 6, 7),
            new int3(7, 11, 6),
            new int3(10, 4, 5),
            new int3(2, 4, 10),
            new int3(0, 4, 2),
            new int3(8, 2, 3),
            new int3(10, 2, 8),
            new int3(4, 10, 8),
            new int3(5, 10, 4),
            new int3(11, 6, 7),
            new int3(9, 4, 5),
            new int3(6, 1, 10),
            new int3(7, 1, 6),
            new int3(3, 1, 7),
            new int3(7, 8, 6),
            new int3(6, 8, 0),
            new int3(6, 0, 10),
            new int3(10, 0, 1),
            new int3(5, 9, 4),
            new int3(3, 0, 10),
            new int3(0, 4, 10),
            new int3(4, 5, 10),
            new int3(7, 3, 10),
            new int3(6, 7, 10),
            new int3(8, 6, 7),
            new int3(10, 6, 8),
            new int3(5, 10, 8),
            new int3(4, 5, 8),
            new int3(5, 9, 6),
            new int3(6, 9, 11),
            new int3(11, 9, 8),
            new int3(11, 6, 3),
            new int3(3, 6, 0),
            new int3(0, 6, 5),
            new int3(0, 5, 9),
            new int3(8, 11, 0),
            new int3(0, 11, 5),
            new int3(5, 11, 6),
            new int3(0, 5, 1),
            new int3(6, 3, 11),
            new int3(5, 3, 6),
            new int3(1, 3, 5),
            new int3(3, 9, 8),
            new int3(6, 9, 3),
            new int3(5, 9, 6),
            new int3(2, 6, 3),
            new int3(9, 6, 5),
            new int3(0, 6, 9),
            new int3(2, 6, 0),
            new int3(6, 5, 8),
            new int3(5, 1, 8),
            new int3(1, 0, 8),
            new int3(2, 6, 8),
            new int3(3, 2, 8),
            new int3(2, 6, 1),
            new int3(6, 5, 1),
            new int3(10, 2, 1),
            new int3(5, 9, 6),
            new int3(6, 9, 11),
            new int3(11, 9, 8),
            new int3(3, 11, 0),
            new int3(0, 11, 6),
            new int3(0, 6, 9),
            new int3(9, 6, 5),
            new int3(1, 10, 2),
            new int3(0, 8, 5),
            new int3(8, 11, 5),
            new int3(11, 6, 5),
            new int3(2, 0, 5),
            new int3(10, 2, 5),
            new int3(11, 6, 3),
            new int3(3, 6, 5),
            new int3(3, 5, 10),
            new int3(3, 10, 2),
            new int3(6, 8, 3),
            new int3(6, 9, 8),
            new int3(6, 5, 9),
            new int3(6, 3, 1),
            new int3(6, 1, 10),
            new int3(1, 10, 0),
            new int3(0, 10, 6),
            new int3(0, 6, 5),
            new int3(0, 5, 9),
            new int3(3, 0, 8),
            new int3(6, 5, 10),
            new int3(10, 6, 5),
            new int3(5, 6, 10),
            new int3(8, 0, 3),
            new int3(10, 5, 6),
            new int3(0, 9, 1),
            new int3(5, 6, 10),
            new int3(8, 1, 3),
            new int3(8, 9, 1),
            new int3(10, 5, 6),
            new int3(3, 2, 11),
            new int3(10, 5, 6),
            new int3(0, 2, 8),
            new int3(2, 11, 8),
            new int3(5, 6, 10),
            new int3(3, 2, 11),
            new int3(0, 9, 1),
            new int3(10, 5, 6),
            new int3(5, 6, 10),
            new int3(2, 9, 1),
            new int3(11, 9, 2),
            new int3(8, 9, 11),
            new int3(1, 6, 2),
            new int3(1, 5, 6),
            new int3(6, 2, 5),
            new int3(2, 1, 5),
            new int3(8, 0, 3),
            new int3(5, 6, 9),
            new int3(9, 6, 0),
            new int3(0, 6, 2),
            new int3(5, 8, 9),
            new int3(2, 8, 5),
            new int3(3, 8, 2),
            new int3(6, 2, 5),
            new int3(11, 3, 6),
            new int3(6, 3, 5),
            new int3(5, 3, 1),
            new int3(11, 8, 6),
            new int3(6, 8, 1),
            new int3(1, 8, 0),
            new int3(6, 1, 5),
            new int3(5, 0, 9),
            new int3(6, 0, 5),
            new int3(3, 0, 6),
            new int3(11, 3, 6),
            new int3(6, 9, 5),
            new int3(11, 9, 6),
            new int3(8, 9, 11),
            new int3(7, 4, 8),
            new int3(6, 10, 5),
            new int3(3, 7, 0),
            new int3(7, 4, 0),
            new int3(10, 5, 6),
            new int3(7, 4, 8),
            new int3(6, 10, 5),
            new int3(9, 1, 0),
            new int3(5, 6, 10),
            new int3(9, 1, 4),
            new int3(4, 1, 7),
            new int3(7, 1, 3),
            new int3(2, 11, 3),
            new int3(7, 4, 8),
            new int3(10, 5, 6),
            new int3(6, 10, 5),
            new int3(7, 4, 11),
            new int3(11, 4, 2),
            new int3(2, 4, 0),
            new int3(1, 0, 9),
            new int3(8, 7, 4),
            new int3(3, 2, 11),
            new int3(5, 6, 10),
            new int3(1, 2, 9),
            new int3(9, 2, 11),
            new int3(9, 11, 4),
            new int3(4, 11, 7),
            new int3(5, 6, 10),
            new int3(1, 6, 2),
            new int3(1, 5, 6),
            new int3(7, 4, 8),
            new int3(6, 1, 5),
            new int3(2, 1, 6),
            new int3(0, 7, 4),
            new int3(3, 7, 0),
            new int3(4, 8, 7),
            new int3(5, 6, 9),
            new int3(9, 6, 0),
            new int3(0, 6, 2),
            new int3(2, 3, 9),
            new int3(3, 7, 9),
            new int3(7, 4, 9),
            new int3(6, 2, 9),
            new int3(5, 6, 9),
            new int3(7, 4, 8),
            new int3(11, 3, 6),
            new int3(6, 3, 5),
            new int3(5, 3, 1),
            new int3(11, 0, 1),
            new int3(11, 4, 0),
            new int3(11, 7, 4),
            new int3(11, 1, 5),
            new int3(11, 5, 6),
            new int3(6, 9, 5),
            new int3(0, 9, 6),
            new int3(11, 0, 6),
            new int3(3, 0, 11),
            new int3(4, 8, 7),
            new int3(5, 6, 9),
            new int3(9, 6, 11),
            new int3(9, 11, 7),
            new int3(9, 7, 4),
            new int3(4, 10, 9),
            new int3(4, 6, 10),
            new int3(10, 4, 6),
            new int3(10, 9, 4),
            new int3(8, 0, 3),
            new int3(1, 0, 10),
            new int3(10, 0, 6),
            new int3(6, 0, 4),
            new int3(8, 1, 3),
            new int3(6, 1, 8),
            new int3(6, 10, 1),
            new int3(4, 6, 8),
            new int3(4, 10, 9),
            new int3(4, 6, 10),
            new int3(2, 11, 3),
            new int3(11, 8, 2),
            new int3(2, 8, 0),
            new int3(6, 10, 4),
            new int3(4, 10, 9),
            new int3(2, 11, 3),
            new int3(1, 0, 10),
            new int3(10, 0, 6),
            new int3(6, 0, 4),
            new int3(8, 4, 1),
            new int3(4, 6, 1),
            new int3(6, 10, 1),
            new int3(11, 8, 1),
            new int3(2, 11, 1),
            new int3(9, 2, 1),
            new int3(4, 2, 9),
            new int3(6, 2, 4),
            new int3(3, 8, 0),
            new int3(9, 2, 1),
            new int3(4, 2, 9),
            new int3(6, 2, 4),
            new int3(0, 4, 2),
            new int3(2, 4, 6),
            new int3(8, 2, 3),
            new int3(4, 2, 8),
            new int3(6, 2, 4),
            new int3(3, 1, 11),
            new int3(11, 1, 4),
            new int3(1, 9, 4),
            new int3(11, 4, 6),
            new int3(6, 11, 1),
            new int3(11, 8, 1),
            new int3(8, 0, 1),
            new int3(4, 6, 1),
            new int3(9, 4, 1),
            new int3(3, 0, 11),
            new int3(11, 0, 6),
            new int3(6, 0, 4),
            new int3(4, 11, 8),
            new int3(4, 6, 11),
            new int3(6, 8, 7),
            new int3(10, 8, 6),
            new int3(9, 8, 10),
            new int3(3, 7, 0),
            new int3(0, 7, 10),
            new int3(7, 6, 10),
            new int3(0, 10, 9),
            new int3(1, 6, 10),
            new int3(0, 6, 1),
            new int3(7, 6, 0),
            new int3(8, 7, 0),
            new int3(10, 1, 6),
            new int3(6, 1, 7),
            new int3(7, 1, 3),
            new int3(3, 2, 11),
            new int3(6, 8, 7),
            new int3(10, 8, 6),
            new int3(9, 8, 10),
            new int3(7, 9, 0),
            new int3(7, 10, 9),
            new int3(7, 6, 10),
            new int3(7, 0, 2),
            new int3(7, 2, 11),
            new int3(0, 10, 1),
            new int3(6, 10, 0),
            new int3(8, 6, 0),
            new int3(7, 6, 8),
            new int3(2, 11, 3),
            new int3(1, 6, 10),
            new int3(7, 6, 1),
            new int3(11, 7, 1),
            new int3(2, 11, 1),
            new int3(9, 8, 1),
            new int3(1, 8, 6),
            new int3(6, 8, 7),
            new int3(1, 6, 2),
            new int3(9, 7, 6),
            new int3(9, 3, 7),
            new int3(9, 0, 3),
            new int3(9, 6, 2),
            new int3(9, 2, 1),
            new int3(7, 6, 8),
            new int3(8, 6, 0),
            new int3(0, 6, 2),
            new int3(3, 6, 2),
            new int3(3, 7, 6),
            new int3(1, 9, 6),
            new int3(9, 8, 6),
            new int3(8, 7, 6),
            new int3(3, 1, 6),
            new int3(11, 3, 6),
            new int3(9, 0, 1),
            new int3(11, 7, 6),
            new int3(0, 11, 3),
            new int3(6, 11, 0),
            new int3(7, 6, 0),
            new int3(8, 7, 0),
            new int3(7, 6, 11),
            new int3(5, 11, 10),
            new int3(5, 7, 11),
            new int3(5, 11, 10),
            new int3(5, 7, 11),
            new int3(3, 8, 0),
            new int3(11, 10, 7),
            new int3(10, 5, 7),
            new int3(0, 9, 1),
            new int3(5, 7, 10),
            new int3(10, 7, 11),
            new int3(9, 1, 8),
            new int3(8, 1, 3),
            new int3(10, 3, 2),
            new int3(5, 3, 10),
            new int3(7, 3, 5),
            new int3(10, 0, 2),
            new int3(7, 0, 10),
            new int3(8, 0, 7),
            new int3(5, 7, 10),
            new int3(0, 9, 1),
            new int3(10, 3, 2),
            new int3(5, 3, 10),
            new int3(7, 3, 5),
            new int3(7, 8, 2),
            new int3(8, 9, 2),
            new int3(9, 1, 2),
            new int3(5, 7, 2),
            new int3(10, 5, 2),
            new int3(2, 1, 11),
            new int3(11, 1, 7),
            new int3(7, 1, 5),
            new int3(3, 8, 0),
            new int3(2, 1, 11),
            new int3(11, 1, 7),
            new int3(7, 1, 5),
            new int3(2, 0, 11),
            new int3(11, 0, 5),
            new int3(5, 0, 9),
            new int3(11, 5, 7),
            new int3(2, 9, 5),
            new int3(2, 8, 9),
            new int3(2, 3, 8),
            new int3(2, 5, 7),
            new int3(2, 7, 11),
            new int3(3, 1, 7),
            new int3(7, 1, 5),
            new int3(0, 7, 8),
            new int3(1, 7, 0),
            new int3(5, 7, 1),
            new int3(9, 5, 0),
            new int3(0, 5, 3),
            new int3(3, 5, 7),
            new int3(5, 7, 9),
            new int3(7, 8, 9),
            new int3(4, 10, 5),
            new int3(8, 10, 4),
            new int3(11, 10, 8),
            new int3(3, 4, 0),
            new int3(10, 4, 3),
            new int3(10, 5, 4),
            new int3(11, 10, 3),
            new int3(1, 0, 9),
            new int3(4, 10, 5),
            new int3(8, 10, 4),
            new int3(11, 10, 8),
            new int3(4, 3, 11),
            new int3(4, 1, 3),
            new int3(4, 9, 1),
            new int3(4, 11, 10),
            new int3(4, 10, 5),
            new int3(3, 4, 8),
            new int3(2, 4, 3),
            new int3(5, 4, 2),
            new int3(10, 5, 2),
            new int3(5, 4, 10),
            new int3(10, 4, 2),
            new int3(2, 4, 0),
            new int3(2, 8, 3),
            new int3(4, 8, 2),
            new int3(10, 4, 2),
            new int3(5, 4, 10),
            new int3(0, 9, 1),
            new int3(4, 10, 5),
            new int3(2, 10, 4),
            new int3(1, 2, 4),
            new int3(9, 1, 4),
            new int3(1, 5, 2),
            new int3(2, 5, 8),
            new int3(5, 4, 8),
            new int3(2, 8, 11),
            new int3(5, 4, 11),
            new int3(4, 0, 11),
            new int3(0, 3, 11),
            new int3(1, 5, 11),
            new int3(2, 1, 11),
            new int3(5, 11, 2),
            new int3(5, 8, 11),
            new int3(5, 4, 8),
            new int3(5, 2, 0),
            new int3(5, 0, 9),
            new int3(5, 4, 9),
            new int3(2, 3, 11),
            new int3(8, 3, 4),
            new int3(4, 3, 5),
            new int3(5, 3, 1),
            new int3(1, 5, 0),
            new int3(5, 4, 0),
            new int3(5, 0, 9),
            new int3(3, 0, 5),
            new int3(8, 3, 5),
            new int3(4, 8, 5),
            new int3(5, 4, 9),
            new int3(7, 11, 4),
            new int3(4, 11, 9),
            new int3(9, 11, 10),
            new int3(8, 0, 3),
            new int3(7, 11, 4),
            new int3(4, 11, 9),
            new int3(9, 11, 10),
            new int3(0, 4, 1),
            new int3(1, 4, 11),
            new int3(4, 7, 11),
            new int3(1, 11, 10),
            new int3(10, 1, 4),
            new int3(1, 3, 4),
            new int3(3, 8, 4),
            new int3(11, 10, 4),
            new int3(7, 11, 4),
            new int3(10, 9, 2),
            new int3(2, 9, 7),
            new int3(7, 9, 4),
            new int3(2, 7, 3),
            new int3(2, 10, 7),
            new int3(10, 9, 7),
            new int3(9, 4, 7),
            new int3(0, 2, 7),
            new int3(8, 0, 7),
            new int3(10, 4, 7),
            new int3(10, 0, 4),
            new int3(10, 1, 0),
            new int3(10, 7, 3),
            new int3(10, 3, 2),
            new int3(8, 4, 7),
            new int3(10, 1, 2),
            new int3(9, 4, 1),
            new int3(1, 4, 2),
            new int3(2, 4, 7),
            new int3(2, 7, 11),
            new int3(1, 9, 2),
            new int3(2, 9, 4),
            new int3(2, 4, 11),
            new int3(11, 4, 7),
            new int3(3, 8, 0),
            new int3(11, 4, 7),
            new int3(2, 4, 11),
            new int3(0, 4, 2),
            new int3(7, 11, 4),
            new int3(4, 11, 2),
            new int3(4, 2, 3),
            new int3(4, 3, 8),
            new int3(4, 1, 9),
            new int3(7, 1, 4),
            new int3(3, 1, 7),
            new int3(8, 0, 7),
            new int3(7, 0, 1),
            new int3(7, 1, 9),
            new int3(7, 9, 4),
            new int3(0, 7, 3),
            new int3(0, 4, 7),
            new int3(8, 4, 7),
            new int3(9, 8, 10),
            new int3(10, 8, 11),
            new int3(3, 11, 0),
            new int3(0, 11, 9),
            new int3(9, 11, 10),
            new int3(0, 10, 1),
            new int3(8, 10, 0),
            new int3(11, 10, 8),
            new int3(11, 10, 3),
            new int3(10, 1, 3),
            new int3(2, 8, 3),
            new int3(10, 8, 2),
            new int3(9, 8, 10),
            new int3(0, 2, 9),
            new int3(2, 10, 9),
            new int3(3, 2, 8),
            new int3(8, 2, 10),
            new int3(8, 10, 1),
            new int3(8, 1, 0),
            new int3(1, 2, 10),
            new int3(1, 9, 2),
            new int3(2, 9, 11),
            new int3(11, 9, 8),
            new int3(9, 2, 1),
            new int3(11, 2, 9),
            new int3(3, 11, 9),
            new int3(0, 3, 9),
            new int3(8, 2, 0),
            new int3(8, 11, 2),
            new int3(11, 2, 3),
            new int3(3, 1, 8),
            new int3(1, 9, 8),
            new int3(9, 0, 1),
            new int3(3, 0, 8),
            new int3(-1, -1, -1)
        };
    }
}
