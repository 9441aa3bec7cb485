// Stand-in for PostProcessEffectSettings (post-processing package): base of an effect's settings, plain; keeps whether it is on.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true };

        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context) => enabled.value;
    }
}
