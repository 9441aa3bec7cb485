// Stand-in for UnityEngine.Rendering.BatchCullingContext (engine rendering): plain; what a culling callback is given to fill.
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public struct BatchCullingContext
    {
        public NativeArray<Plane> cullingPlanes;
        public NativeArray<BatchVisibility> batchVisibility;
        public NativeArray<int> visibleIndices;
    }
}
