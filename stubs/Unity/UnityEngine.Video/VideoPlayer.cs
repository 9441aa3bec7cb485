// Stand-in for VideoPlayer (engine core): plays a video, plain; keeps its clip, URL and state, plays nothing.
using UnityEngine;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
    }
}
