// Stand-in for ChromaticAberration (post-processing package): settings of the chromatic aberration effect, plain; keeps its values, draws nothing.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class ChromaticAberration : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
    }
}
