/*
 * Defines the camera-curve lane: it supplies the names of the seven channels that
 * `CameraCurveClip` maps to camera settings and creates camera clips at the playhead. It records
 * camera poses into the active clip and adds channel keys to clips covering the current time. It
 * also overwrites a channel key near a time and passes smooth or linear requests to the camera
 * clip collection.
 */
using UnityEngine;

namespace GameSequencer
{
    // External Camera
    public class CameraCurveClipLane : LaneInfo
    {
        /// <summary>
        /// Names listed in the same order as the channel numbers that `CameraCurveClip` handles (0
        /// is aperture, 6 is wobble).
        /// </summary>
        private readonly string[] _channels = { "Aperture", "Focus Distance", "Vignette", "Chromatic Aberration", "Field of view", "Hide Plane", "Camera Wobble" };

        public override string[] GetChannelNames()
        {
            return _channels;
        }
        public override void AddClip(SequencerManager manager)
        {
            if (manager.CutsceneData == null)
            {
                return;
            }

            // A new clip starts at the playhead, lasts one second and immediately records the
            // current camera pose as its first key.
            CameraCurveClip keyframe = Clip.Create<CameraCurveClip>(manager, manager.CutsceneData.cameraCurveClips.LaneInfo);
            keyframe.StartTime = manager.CutsceneData.CurrentTime;
            keyframe.Duration = 1.0f;

            manager.CutsceneData.cameraCurveClips.Add(keyframe);
            keyframe.KeyMovement(manager.CutsceneData.CurrentTime);
        }

        public override void AddKey(SequencerManager data)
        {
            if (data.CutsceneData == null)
            {
                return;
            }
            // Records the camera into whichever clip `GetCurrentActiveClip` returns at the
            // playhead; with none, nothing is recorded.
            float time = data.CutsceneData.CurrentTime;
            CameraCurveClip clip = data.CutsceneData.cameraCurveClips.GetCurrentActiveClip(time);
            if (clip != null)
            {
                clip.KeyMovement(time);
            }
        }

        public override void AddKeyToChannel(SequencerManager manager, int channel, float globalTime)
        {
            if (manager.CutsceneData == null)
            {
                return;
            }
            if (channel == -1)
            {
                return;
            }
            // Every camera clip whose window contains the current time gets a key for the channel.
            for (int i = 0; i < manager.CutsceneData.cameraCurveClips.Count; ++i)
            {
                CameraCurveClip clip = manager.CutsceneData.cameraCurveClips.clips[i];
                if (clip.IsInTimeWindow(manager.CutsceneData.CurrentTime))
                {
                    clip.AddChannelKeyLocalTime(channel, clip.LocalTime(globalTime));
                }
            }
        }

        public override void TryUpdateChannelKeyValue(SequencerManager manager, int channel, float globalTime, float value)
        {
            var currentClip = manager.CutsceneData.cameraCurveClips.GetCurrentActiveClip(globalTime);
            if (currentClip != null)
            {
                float localTime = currentClip.LocalTime(globalTime);
                var keys = currentClip.animChannels[channel].curve.keys;
                for (int i = 0; i < keys.Length; ++i)
                {
                    // Keys within 0.05 of the local time count as a match. The first match is
                    // overwritten and the cutscene resampled; with no match, nothing changes.
                    if (Mathf.Abs(keys[i].time - localTime) < 0.05f)
                    {
                        currentClip.animChannels[channel].ChangeValue(i, value);
                        manager.CutsceneData.SampleAtCurrentTime(globalTime);
                        return;
                    }
                }
            }
        }

        public override void MakeSmoothChannel(SequencerManager manager, int channel)
        {
            manager.CutsceneData.cameraCurveClips.MakeSmoothChannel(channel);
        }

        public override void MakeLinearChannel(SequencerManager manager, int channel)
        {
            manager.CutsceneData.cameraCurveClips.MakeLinearChannel(channel);
        }
    }
}
