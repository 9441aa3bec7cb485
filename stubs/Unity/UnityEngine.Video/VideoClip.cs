// Stand-in for VideoClip (engine core): a video asset, plain; holds no frames.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
    }
}
