/*
 * Lane description for creature lanes: it has no channels, and it forwards new or injected clips
 * into the Lane<CreatureClip> it is bound to. SetCreatureClipLane must be called before AddClip,
 * InjectClip or the channel methods, because they all use that lane.
 */
using System;

namespace GameSequencer
{
    public class CreatureClipLane : LaneInfo
    {
        private Lane<CreatureClip> _lane;

        public void SetCreatureClipLane(Lane<CreatureClip> lane)
        {
            _lane = lane;
        }

        /// <summary>
        /// With no names, ChannelCount is 0, so creature clips get no channel curves at Initialize.
        /// </summary>
        private readonly string[] _channels = Array.Empty<string>();

        public override string[] GetChannelNames()
        {
            return _channels;
        }

        /// <summary>
        /// Does nothing without a loaded cutscene; otherwise it creates a one-second clip starting
        /// at the playhead and adds it, which raises the lane's clip-added event.
        /// </summary>
        public override void AddClip(SequencerManager manager)
        {
            if (manager.CutsceneData == null) return;
            var startTime = manager.CutsceneData.CurrentTime;
            var clip = Clip.Create<CreatureClip>(manager, this);

            clip.Initialize(manager, this);
            clip.StartTime = startTime;
            clip.Duration = 1f;
            _lane.Add(clip);
        }

        public override void AddKey(SequencerManager data)
        {
        }

        public override void AddKeyToChannel(SequencerManager manager, int channel, float globalTime)
        {
        }

        public override void TryUpdateChannelKeyValue(SequencerManager manager, int channel, float globalTime, float value)
        {
        }

        public override void InjectClip(Clip clip)
        {
            // Clips of any other type are ignored.
            if (clip is CreatureClip creatureClip)
            {
                _lane.Add(creatureClip);
            }
        }

        public override void MakeSmoothChannel(SequencerManager manager, int channel)
        {
            _lane.MakeSmoothChannel(channel);
        }

        public override void MakeLinearChannel(SequencerManager manager, int channel)
        {
            _lane.MakeLinearChannel(channel);
        }
    }
}
