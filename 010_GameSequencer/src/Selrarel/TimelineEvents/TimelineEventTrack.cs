/*
 * Timeline track for TimelineEventClip assets. While building its mixer, it assigns the GameObject
 * bound to the track on the owner's PlayableDirector to every event clip, so their playables can
 * reach it. It then returns the empty mixer behaviour.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Selrarel.TimelineEvents
{
    [TrackColor(0.4448276f, 0f, 1f)]
    [TrackClipType(typeof(TimelineEventClip))]
    [TrackBindingType(typeof(GameObject))]
    public class TimelineEventTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            // Find the object bound to this track on the PlayableDirector
            GameObject binding = go.GetComponent<PlayableDirector>().GetGenericBinding(this) as GameObject;

            // Set the targetObject of all clips to it
            foreach (var c in GetClips()) 
            {
                TimelineEventClip ce = c.asset as TimelineEventClip;
                // Clips of other asset types are skipped, and with no bound object each clip keeps
                // whatever target it held before.
                if (ce && binding) 
                {                  
                    ce.TrackTargetObject = binding;
                }
            }

            return ScriptPlayable<TimelineEventMixerBehaviour>.Create(graph, inputCount);
        }
    }
}
