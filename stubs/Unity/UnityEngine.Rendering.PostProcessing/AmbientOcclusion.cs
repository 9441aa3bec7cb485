// Stand-in for AmbientOcclusion (post-processing package): settings of the ambient occlusion effect, plain; keeps its values, draws nothing.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
    }
}
