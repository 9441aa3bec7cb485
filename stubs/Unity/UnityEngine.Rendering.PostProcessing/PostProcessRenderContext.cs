// Stand-in for PostProcessRenderContext (post-processing package): what an effect renderer draws with, plain; keeps its command buffer, source, destination and property sheets.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessRenderContext
    {
        public CommandBuffer command { get; set; }
        public RenderTargetIdentifier source { get; set; }
        public RenderTargetIdentifier destination { get; set; }
        public PropertySheetFactory propertySheets { get; set; }
    }
}
