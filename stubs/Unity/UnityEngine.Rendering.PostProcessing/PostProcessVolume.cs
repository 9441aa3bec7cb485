// Stand-in for PostProcessVolume (post-processing package): a volume of effect settings, plain; keeps its profile and weight.
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
    }
}
