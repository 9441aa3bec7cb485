// Stand-in for VideoClip (engine core): a video asset, plain.
using UnityEngine;

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
    }
}
