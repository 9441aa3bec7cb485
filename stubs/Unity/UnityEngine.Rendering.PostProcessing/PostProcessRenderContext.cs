// Stand-in for PostProcessRenderContext (post-processing package): what an effect renderer draws with, plain; the stand-in makes none.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessRenderContext
    {
    }
}
