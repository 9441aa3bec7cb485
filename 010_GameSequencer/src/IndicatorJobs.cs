/*
 * Declares a nested segment type that holds a mesh and native vertex and index buffers.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;

public class IndicatorJobs : MonoBehaviour
{
    public class IndicatorSegment
    {
        private Mesh mesh;
        private NativeArray<float3> verts;
        private NativeArray<int> tris;
    }
}
