// Stand-in for FloatParameter (post-processing package): a number parameter of an effect, kept.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }
}
