/*
 * Defines a Timeline track, bound to a GameObject, whose clips play an AudioEvent through
 * AudioManager. The sound plays once, on the first processed frame of each activation. It plays at
 * the bound object's position, or at the world origin when there is no binding. Pausing re-arms
 * the behaviour, so the clip plays again when it is entered again.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Bounce.ActionTracks
{
    [Serializable]
    public class AudioEventClipBehaviour : PlayableBehaviour
    {
        [SerializeField] private AudioEvent clip;
        [SerializeField] private float pitch = 0;
        [SerializeField] private float volumeScale = 1;
        /// <summary>
        /// Guards against playing on every frame. It is set after the first play and cleared only
        /// in OnBehaviourPause.
        /// </summary>
        private bool hasPlayed = false;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (!hasPlayed)
            {
                GameObject trackBinding = playerData as GameObject;
                AudioManager.Play(clip, trackBinding != null ? trackBinding.transform.position : Vector3.zero, volumeScale, pitch);
                hasPlayed = true;
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            hasPlayed = false;
        }
    }

    [Serializable]
    public class AudioEventClip : PlayableAsset, ITimelineClipAsset
    {
        public ClipCaps clipCaps => ClipCaps.None;
        [SerializeField] private AudioEventClipBehaviour template = new AudioEventClipBehaviour();

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // The clip playable is created with zero inputs.
            return ScriptPlayable<AudioEventClipBehaviour>.Create(graph, template, 0);
        }
    }

    [TrackBindingType(typeof(GameObject))]
    [TrackClipType(typeof(AudioEventClip))]
    [TrackColor(0, 0.2f, 0.6f)]
    public class AudioEventTrack : TrackAsset
    {
    }
}
