// Stand-in for ColorGrading (post-processing package): settings of the colour grading effect, plain; keeps its values, draws nothing.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class ColorGrading : PostProcessEffectSettings
    {
    }
}
