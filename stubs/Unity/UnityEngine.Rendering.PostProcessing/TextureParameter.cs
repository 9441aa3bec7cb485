// Stand-in for TextureParameter (post-processing package): a texture parameter of an effect, kept.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class TextureParameter : ParameterOverride<Texture>
    {
    }
}
