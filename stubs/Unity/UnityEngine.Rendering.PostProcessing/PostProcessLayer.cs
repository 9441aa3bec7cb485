// Stand-in for PostProcessLayer (post-processing package): the effects on a camera, plain; draws nothing.
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessLayer : MonoBehaviour
    {
    }
}
