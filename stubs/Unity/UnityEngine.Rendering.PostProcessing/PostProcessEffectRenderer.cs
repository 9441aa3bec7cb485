// Stand-in for PostProcessEffectRenderer<T> (post-processing package): draws an effect with its settings; the stand-in calls no renderer.
namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }

        public abstract void Render(PostProcessRenderContext context);
    }
}
