// Stand-in for DepthOfField (post-processing package): settings of the depth-of-field effect, plain; keeps its values, draws nothing.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter { value = 10f };

        public FloatParameter aperture = new FloatParameter { value = 5.6f };
    }
}
