// Stand-in for VideoPlayer (engine core): plays a video, plain; keeps its clip, shows nothing.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }

        public bool isPrepared { get; private set; }

        public void Play()
        {
        }

        public void Prepare() => isPrepared = clip != null;

        public void Stop() => isPrepared = false;
    }
}
