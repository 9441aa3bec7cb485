// Stand-in for Unity.Rendering.AABBExtensions (Hybrid Renderer): real; a Bounds as an AABB of the same centre and extents.
using Unity.Mathematics;
using UnityEngine;

namespace Unity.Rendering
{
    public static class AABBExtensions
    {
        public static AABB ToAABB(this Bounds bounds) => new AABB { Center = bounds.center, Extents = bounds.extents };
    }
}
