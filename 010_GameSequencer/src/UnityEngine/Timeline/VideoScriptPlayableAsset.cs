using System;
using UnityEngine.Playables;
using UnityEngine.Video;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// A clip of the video track: the video to play and how long before the clip's start it is
    /// prepared. The track's scheduler reads preloadTime from the behaviour made here.
    /// </summary>
    [Serializable]
    public class VideoScriptPlayableAsset : PlayableAsset
    {
        public VideoPlayer videoPlayer;
        public double preloadTime = 0.3;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<VideoPlayableBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            behaviour.videoPlayer = videoPlayer;
            behaviour.preloadTime = preloadTime;
            return playable;
        }
    }

    /// <summary>
    /// Prepares its clip's video ahead of time and stops it, as the track's scheduler tells it.
    /// </summary>
    public class VideoPlayableBehaviour : PlayableBehaviour
    {
        public VideoPlayer videoPlayer;
        public double preloadTime;

        public void PrepareVideo()
        {
            if (videoPlayer != null && !videoPlayer.isPrepared)
                videoPlayer.Prepare();
        }

        public void StopVideo()
        {
            if (videoPlayer != null)
                videoPlayer.Stop();
        }
    }
}
