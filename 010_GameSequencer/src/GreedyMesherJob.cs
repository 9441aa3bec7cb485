#region

using System.Diagnostics;
using Bounce.TaleSpire.AssetManagement;
using DataModel;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;
using BurstCompileAttribute = Unity.Burst.BurstCompileAttribute;
using Debug = UnityEngine.Debug;
using Unity;

#endregion

/// <summary>
/// Greedy mesher that turns a fog-of-war mask into merged quads.
/// </summary>
[BurstCompile(CompileSynchronously = true)]
// ReSharper disable once InconsistentNaming
public struct GreedyMesherJob : IJob
{
    /// <summary>
    /// The zone is 16 voxels per side; the mask holds one 16x16 slice as 256 bools.
    /// </summary>
    private const           int _sideLenMinusOne = 15;
    private const           int _faceLen = 256;
    
    [ReadOnly]  public NativeArray<ushort>    Voxels;
    [WriteOnly] public NativeList<Vector3>    Vertices;
    [WriteOnly] public NativeList<Vector3>    Normals;
    [WriteOnly] public NativeList<int>        Indices;

    public static GreedyMesherJob Create(NativeArray<ushort> volume, FogMesherManager.JobData data)
    {
        return new GreedyMesherJob { 
            Voxels = volume,
            Vertices = data.Vertices,
            Normals = data.Normals,
            Indices = data.Indices
        };
    }
    
    /// <summary>
    /// Each mask ushort is one row along x, indexed by (y, z); bit x marks that voxel as set.
    /// </summary>
    private static bool GetVoxelFace(NativeArray<ushort> voxels, int3 v) => (voxels[FogOfWarMath.MaskIndexYZ(v.y, v.z)] & (1 << v.x)) != 0;
    
    public void Execute()
    {
        var mask = new NativeArray<bool>(_faceLen, Allocator.Temp, NativeArrayOptions.ClearMemory);

        // Vertices are added in the order v0, v3, v1, v2, so (2,0,1) and (1,3,2) form the two
        // triangles of each quad, offset by 4 per quad.
        var indices0 = int3(2, 0, 1);
        var indices1 = int3(1, 3, 2);
        RunFacePass(true, mask, ref indices0, ref indices1);
        
        // The back pass gives (2,3,1) and (1,0,2), the reverse winding, so back faces point the
        // other way.
        indices0 += int3(0, 3, 0);
        indices1 += int3(0, -3, 0); //different sign to keep face facing outwards
        RunFacePass(false, mask, ref indices0, ref indices1);
    }
    

    private void RunFacePass(bool backFace, NativeArray<bool> mask, ref int3 indices0, ref int3 indices1)
    {

        bool isFrontFace = !backFace;
    
    int normalDir = backFace ? -1 : 1;
    // C, the side, passes 0,1,2 and is relative to the axis to create the mask
    for (var c = 0; c < 3; c++)
    {
        var d = (c + 1) % 3;
        var e = (c + 2) % 3;
        
        var cStep = int3(0);
        cStep[c] = 1;
        
        var vertPos = float3(0);
        vertPos[c] = normalDir;

        var voxelPos  = int3(0);
        // Starting at -1 yields the boundary plane before the first slice; a voxel outside the
        // zone counts as empty.
        voxelPos[c] = -1; // start -1, represents previus side, planes start off the grid.

        // C = axis integer for the voxel positions
        while(voxelPos[c] < 16)
        {
            // This is the first loop, it goes over both the "right" and "up" in one big loop, 
            // and builds the mask with it. we are building the mask, which is the a 2d array of voxels

            // U stands for U axis in UV coordinates (aka the x axis), and V stands for the V axis (aka the y axis) 
            int n = 0;
            for (voxelPos[e] = 0; voxelPos[e] < 16; ++voxelPos[e]) //v axis
            {
                for (voxelPos[d] = 0; voxelPos[d] < 16; ++voxelPos[d])  // u axis forward
                {
                    // Cell (d, e) of the slice is visible when exactly one of slice c and slice
                    // c+1 is set: front faces where the current one is set, back faces where the
                    // next one is.
                    bool curVoxelIsPresent = voxelPos[c] >= 0 && GetVoxelFace(Voxels, voxelPos);
                    bool behindVoxelIsPresent = voxelPos[c] < _sideLenMinusOne && GetVoxelFace(Voxels, voxelPos + cStep);
            
                    // if it's out of bounds consider that it's opaque
                    // if current block is opaque then check there's the reverse face there 
                    // if it's facing back then check there's no opaque face there
                    var show1 = !(curVoxelIsPresent && behindVoxelIsPresent);
                    var show2 = backFace && behindVoxelIsPresent;
                    var show3 = isFrontFace && curVoxelIsPresent;
                    mask[n] = show1 && (show2 || show3);
                    
                    // increment the mask
                    ++n;
                }
            }
            
            // The plane lies between slices, so after the increment side is the shared coordinate;
            // for example, slices 3 and 4 meet at side 4.
            ++voxelPos[c];

            var side = voxelPos[c];

            // This, the second loop, loops back over the rows combining side by side voxels
            var index = 0;
            for (int v = 0; v < 16; ++v)
            {
                for (int u = 0; u < 16;) {
                
                    if(mask[index])
                    {
                        // compute rectangle width
                        int rectWidth;
                        int rectHeight;
                        
                        // calculates width
                        {
                            rectWidth = 1;
                            // Grows right while cells stay set and never past the row end; for
                            // example, with u=13 the width is at most 3.
                            while (u + rectWidth < 16 && mask[index + rectWidth] && mask[index])
                                ++rectWidth;
                        }
                        
                        // computes height
                        {
                            rectHeight = 1;
                            
                            bool done = false;
                            // Adds rows while every cell under the current width is set; the first
                            // gap stops it.
                            while (v + rectHeight < 16)
                            {
                                // checks for the full area of the mask in the rect height direction
                                for (int uRect = 0; uRect < rectWidth; ++uRect)
                                {
                                    // Aka (uRect + 0,1,2,3,4) + (v + rectHeight) * the flattened array width
                                    var rectIndex = index + uRect + rectHeight * 16;
                                    // if empty then we've hit height max, so break out
                                    if (!mask[rectIndex] || !mask[rectIndex] || !mask[index])
                                    {
                                        done = true;
                                        break;
                                    }
                                }
                                if (done)
                                    break;
                                ++rectHeight;
                            }
                        }
                        
                        // add a quad of height rect and width rect from current u v position
                        {
                            var widthVec = int3(0);
                            widthVec[d] = rectWidth;
                            
                            var heightVec = int3(0);
                            heightVec[e] = rectHeight;
                            
                            var v0 = float3(0);
                            // Quad corners in zone voxel units, with v0 at (side, u, v) on axes
                            // (c, d, e).
                            v0[c] = side;
                            v0[d] = u;
                            v0[e] = v;
                            
                            
                            var v1 = float3(v0 + widthVec);
                            var v2 = float3(v0 + widthVec + heightVec);
                            var v3 = float3(v0 + heightVec);

                            Vertices.Add(v0);
                            Vertices.Add(v3);
                            Vertices.Add(v1);
                            Vertices.Add(v2);
                            
                            Normals.Add(vertPos);
                            Normals.Add(vertPos);
                            Normals.Add(vertPos);
                            Normals.Add(vertPos);
                                                        
                            Indices.Add(indices0.x);
                            Indices.Add(indices0.y);
                            Indices.Add(indices0.z);
                            Indices.Add(indices1.x);
                            Indices.Add(indices1.y);
                            Indices.Add(indices1.z);
                            
                            {
                                indices0 += 4;
                                indices1 += 4;
                            }
                        }
                        
                        // clear the mask 
                        for (int vOffset = 0; vOffset < rectHeight; ++vOffset)
                            for (int uOffset = 0; uOffset < rectWidth; ++uOffset)
                                mask[index + uOffset + vOffset * 16] = false;
                            
                        u += rectWidth;
                        index += rectWidth;
                    }
                    else
                    {
                        ++u;
                        ++index;
                    }
                }
            }
        }
    }
    }
}
