// Stand-in for UnityEngine.Rendering.AsyncGPUReadback (engine rendering): reads a compute buffer's bytes back, at once.
namespace UnityEngine.Rendering
{
    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(ComputeBuffer src) => new AsyncGPUReadbackRequest(src.data);
    }
}
