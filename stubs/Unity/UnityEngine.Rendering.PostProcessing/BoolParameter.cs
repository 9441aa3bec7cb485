// Stand-in for BoolParameter (post-processing package): an on/off switch parameter of an effect, kept.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class BoolParameter : ParameterOverride<bool>
    {
    }
}
