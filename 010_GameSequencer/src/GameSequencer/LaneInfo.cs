/*
 * LaneInfo is the abstract description of a lane kind: its channel names define the channel count,
 * and subclasses implement clip and key editing for it. Two events relay per-channel values from
 * updating clips and notice of added clips to whatever listens.
 */
using System;

namespace GameSequencer
{
    public abstract class LaneInfo
    {
        /// <summary>
        /// Computed on every read from GetChannelNames, so it follows whatever names the subclass
        /// returns.
        /// </summary>
        public int ChannelCount => GetChannelNames().Length;
        public bool Expanded;
        public abstract string[] GetChannelNames();
        public abstract void AddClip(SequencerManager data);
        public abstract void AddKey(SequencerManager data);
        public abstract void AddKeyToChannel(SequencerManager manager, int channel, float globalTime);
        public abstract void TryUpdateChannelKeyValue(SequencerManager manager, int channel, float globalTime, float value); 
        public abstract void MakeSmoothChannel(SequencerManager manager, int channel);
        public abstract void MakeLinearChannel(SequencerManager manager, int channel);

        public event Action<int, float> OnChannelValueUpdate;
        /// <summary>
        /// Raises nothing when no one has subscribed.
        /// </summary>
        public void CallChannelValueUpdate(int arg1, float arg2)
        {
            OnChannelValueUpdate?.Invoke(arg1, arg2);
        }

        public virtual void InjectClip(Clip clip)
        {
        }
        
        
        public event Action OnClipAdded;

        public void OnOnClipAdded()
        {
            OnClipAdded?.Invoke();
        }
    }
}
