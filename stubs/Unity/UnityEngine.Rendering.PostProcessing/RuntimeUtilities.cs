// Stand-in for RuntimeUtilities (post-processing package): the command-buffer helpers; plain, drawing does nothing.
namespace UnityEngine.Rendering.PostProcessing
{
    public static class RuntimeUtilities
    {
        public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass) { }
    }
}
