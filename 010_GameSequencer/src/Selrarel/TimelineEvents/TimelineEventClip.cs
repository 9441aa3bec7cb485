/*
 * Timeline clip asset whose playable runs a TimelineEventBehaviour built from the template and
 * given the GameObject bound to the owning track.
 */
using System;

using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;


namespace Selrarel.TimelineEvents
{
    [Serializable]
    public class TimelineEventClip : PlayableAsset, ITimelineClipAsset
    {
        public TimelineEventBehaviour template = new TimelineEventBehaviour();

        /// <summary>
        /// TimelineEventTrack sets this when it builds its mixer; Unity does not serialize an
        /// auto-property, so the value is not saved with the asset.
        /// </summary>
        public GameObject TrackTargetObject
        {
            get;
            set;
        }

        public ClipCaps clipCaps
        {
            get { return ClipCaps.None; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<TimelineEventBehaviour>.Create(graph, template);

            playable.GetBehaviour().TargetObject = this.TrackTargetObject;

            return playable;
        }
    }
}
