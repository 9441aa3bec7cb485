/*
 * Adds a Timeline script track that prepares and stops video clips ahead of playback.
 * CreateTrackMixer builds a scheduler playable with one input per clip. It gives the scheduler the
 * PlayableDirector found on the track's GameObject and the track's clips. Each frame, the
 * scheduler compares the director's time with every clip's window, extended earlier by that clip's
 * preload time. Outside the window it stops the video, and inside it prepares it.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace UnityEngine.Timeline
{
    public sealed class VideoSchedulerPlayableBehaviour : PlayableBehaviour
    {
        private IEnumerable<TimelineClip> m_Clips;

        private PlayableDirector m_Director;

        internal PlayableDirector director
        {
            get
            {
                return this.m_Director;
            }
            set
            {
                this.m_Director = value;
            }
        }

        internal IEnumerable<TimelineClip> clips
        {
            get
            {
                return this.m_Clips;
            }
            set
            {
                this.m_Clips = value;
            }
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (this.m_Clips == null)
            {
                return;
            }
            int num = 0;
            // The counter pairs each clip with the input at the same index, so the mixer's inputs
            // must follow GetClips order.
            foreach (TimelineClip current in this.m_Clips)
            {
                ScriptPlayable<VideoPlayableBehaviour> scriptPlayable = (ScriptPlayable<VideoPlayableBehaviour>)playable.GetInput(num);
                VideoPlayableBehaviour behaviour = scriptPlayable.GetBehaviour();
                if (behaviour != null)
                {
                    // A negative preload time is treated as 0. Example: a clip with start 10,
                    // duration 5 and preload 2 stops at director time 7. It prepares at 8.5 and at
                    // 12, and stops again at 15 or later. Exactly 8 also stops, because the lower
                    // test uses <=.
                    double t = System.Math.Max(0.0, behaviour.preloadTime);
                    if (this.m_Director.time >= current.start + current.duration || this.m_Director.time <= current.start - t)
                    {
                        behaviour.StopVideo();
                    }
                    else if (this.m_Director.time > current.start - t)
                    {
                        behaviour.PrepareVideo();
                    }
                }
                num++;
            }
        }
    }
    
    [Serializable]
    [TrackColor(0.0080f, 0.6980f, 0.6550f)]
    [TrackClipType(typeof(VideoScriptPlayableAsset))]
    [TrackMediaType(TimelineAsset.MediaType.Script)]
    public class VideoScriptPlayableTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            // The director comes from the GameObject the graph is built for, and the scheduler
            // reads its time every frame.
            var director = go.GetComponent<PlayableDirector>();
            // Creates one input slot per clip. Timeline connects the clip playables into these
            // slots.
            var scriptPlayable = ScriptPlayable<VideoSchedulerPlayableBehaviour>.Create(graph, inputCount);
            var behaviour = scriptPlayable.GetBehaviour();
            if (behaviour != null)
            {
                behaviour.director = director;
                behaviour.clips = GetClips();
            }

            return scriptPlayable;
        }
    }
}
