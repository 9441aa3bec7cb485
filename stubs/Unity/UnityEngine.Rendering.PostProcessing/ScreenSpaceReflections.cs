// Stand-in for ScreenSpaceReflections (post-processing package): settings of the screen-space reflections effect, plain; keeps its values, draws nothing.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class ScreenSpaceReflections : PostProcessEffectSettings
    {
    }
}
