/*
 * Defines the atmosphere lane: it supplies this lane's channel names, creates atmosphere clips at
 * the playhead and adds channel keys to clips covering the current time. It can also overwrite the
 * value of a key that lies near a given time, then resample the cutscene, and it passes smooth or
 * linear channel requests to the atmosphere clip collection. Every method works on
 * `manager.CutsceneData.atmosphereClips`.
 */
using UnityEngine;

namespace GameSequencer
{
    // Global Atmosphere Properties
    public class AtmosphereClipLane : LaneInfo
    {
        /// <summary>
        /// `GetChannelNames` returns this array itself, not a copy, so a caller that writes into it
        /// changes the names this lane reports.
        /// </summary>
        private readonly string[] _channels = { "Day Time", "Sun Dir", "Post Effect Amount", "Exposure", "Fog Amount", "Set Water Height" };

        public override string[] GetChannelNames()
        {
            return _channels;
        }

        public override void AddClip(SequencerManager manager)
        {
            // With no cutscene loaded there is no clip list to add to, so nothing is created.
            if (manager.CutsceneData == null)
            {
                return;
            }

            // The clip is created with the collection's `LaneInfo` and then bound to this lane by
            // `Initialize`; it starts at the playhead and lasts one second.
            AtmosphereClip clip = Clip.Create<AtmosphereClip>(manager, manager.CutsceneData.atmosphereClips.LaneInfo);
            clip.Initialize(manager, this);
            clip.StartTime = manager.CutsceneData.CurrentTime;
            clip.Duration = 1.0f;
            manager.CutsceneData.atmosphereClips.Add(clip);
        }

        public override void AddKey(SequencerManager data)
        {

        }

        public override void AddKeyToChannel(SequencerManager manager, int channel, float globalTime)
        {
            if (manager.CutsceneData == null)
            {
                return;
            }
            // A channel of -1 means no channel, so no key is added.
            if (channel == -1)
            {
                return;
            }
            // Every clip whose window contains the current time gets a key, so overlapping clips
            // each receive one. The key's local time is computed from `globalTime` by each clip.
            for (int i = 0; i < manager.CutsceneData.atmosphereClips.Count; ++i)
            {
                AtmosphereClip clip = manager.CutsceneData.atmosphereClips.clips[i];
                if (clip.IsInTimeWindow(manager.CutsceneData.CurrentTime))
                {
                        clip.AddChannelKeyLocalTime(channel, clip.LocalTime(globalTime));
                }
            }
        }

        public override void TryUpdateChannelKeyValue(SequencerManager manager, int channel, float globalTime, float value)
        {
            var currentClip = manager.CutsceneData.atmosphereClips.GetCurrentActiveClip(globalTime);
            if (currentClip != null)
            {
                float localTime = currentClip.LocalTime(globalTime);
                var keys = currentClip.animChannels[channel].curve.keys;
                for (int i = 0; i < keys.Length; ++i)
                {
                    // A key matches when it lies within 0.05 of the local time. For example, with
                    // a key at 2.00, local time 2.03 matches and 2.06 does not. The first match is
                    // changed and the cutscene is resampled so the new value shows; if no key is
                    // close, nothing changes.
                    if (Mathf.Abs(keys[i].time - localTime) < 0.05f)
                    {
                        currentClip.animChannels[channel].ChangeValue(i, value);
                        manager.CutsceneData.SampleAtCurrentTime(globalTime);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Smoothing is applied by the clip collection for the given channel index.
        /// </summary>
        public override void MakeSmoothChannel(SequencerManager manager, int channel)
        {
            manager.CutsceneData.atmosphereClips.MakeSmoothChannel(channel);
        }

        public override void MakeLinearChannel(SequencerManager manager, int channel)
        {
            manager.CutsceneData.atmosphereClips.MakeLinearChannel(channel);
        }
    }
}
