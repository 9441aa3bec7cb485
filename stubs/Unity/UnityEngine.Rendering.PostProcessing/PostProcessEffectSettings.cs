// Stand-in for PostProcessEffectSettings (post-processing package): base of an effect's settings, plain; keeps its values.
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
    }
}
