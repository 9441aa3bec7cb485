// Stand-in for VideoPlayer (engine core): plays a video, plain; keeps its clip, shows nothing.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }

        public void Play()
        {
        }
    }
}
