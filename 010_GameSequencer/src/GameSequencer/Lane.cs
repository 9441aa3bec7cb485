/*
 * A lane is a typed list of clips plus the set of clips active at the last sampled time.
 * ProcessClipLists compares each clip's window with that time, calls OnEnter or OnExit on
 * transitions and keeps the active set current; UpdateActiveClips then drives only those clips.
 * The LaneInfo passed in gives the channel count and receives clip-added notifications.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace GameSequencer
{
    [Serializable]
    public class Lane<T> where T : Clip
    {
        [NonSerialized]
        private LaneInfo _laneInfo;
        public LaneInfo LaneInfo => _laneInfo;

        public List<T> clips = new List<T>();
        /// <summary>
        /// The list keeps entry order for updates, and the hash set gives fast membership checks;
        /// the two are always changed together.
        /// </summary>
        private readonly List<Clip> _activeClips = new List<Clip>();
        private readonly HashSet<Clip> _activeClipHash = new HashSet<Clip>();
        public string name;

        public Lane(string name, LaneInfo laneInfo)
        {
            this.name = name;
            _laneInfo = laneInfo;
        }

        public int Count => clips.Count;
        public int ChannelCount => _laneInfo.ChannelCount;

        public event Action<int, float> OnChannelValueUpdate;

        /// <summary>
        /// When windows overlap, the first clip in list order wins; returns null when none contains
        /// the time.
        /// </summary>
        public T GetCurrentActiveClip(float globalTime)
        {
            for (int i = 0; i < clips.Count; i++)
            {
                if (clips[i].IsInTimeWindow(globalTime))
                {
                    return clips[i];
                }
            }
            return null;
        }

        public void ProcessClipLists(float time)
        {
            for (int i = 0; i < clips.Count; i++)
            {
                var clip = clips[i];
                
                if (clip.IsInTimeWindow(time))
                {
                    //check to see if it doesn't already exist in the list
                    if (!_activeClipHash.Contains(clip))
                    {
                        _activeClips.Add(clip);
                        _activeClipHash.Add(clip);
                        clip.OnEnter(time);
                    }
                }
                else
                {
                    if (_activeClipHash.Contains(clip))
                    {
                        // OnExit runs before the clip leaves the active collections.
                        clip.OnExit(time);
                        _activeClips.Remove(clip);
                        _activeClipHash.Remove(clip);
                    }
                }
            }
        }

        public void InitializeList(SequencerManager manager)
        {
            for (int i = 0; i < clips.Count; i++)
            {
                clips[i].Initialize(manager, _laneInfo);
            }
        }

        /// <summary>
        /// Uses each clip's window directly rather than the active set, so it reflects the given
        /// time even if ProcessClipLists has not run for it.
        /// </summary>
        public void RunDrawGizmos(float time, UnityEngine.Camera cam, bool isPlaying)
        {
            for (int i = 0; i < clips.Count; i++)
            {
                var clip = clips[i];
                if (clip.IsInTimeWindow(time))
                {
                    clip.DrawWorldGizmos(time, isPlaying);
                    clip.HandleToolInteraction(time, isPlaying, cam);
                }
            }
        }

        /// <summary>
        /// Removes the clip from the active set without calling OnExit. A clip of another type
        /// casts to null and matches nothing.
        /// </summary>
        public void DeleteClipFromList(Clip clip)
        {
            if (_activeClipHash.Contains(clip))
            {
                _activeClips.Remove(clip);
                _activeClipHash.Remove(clip);
            }
            clips.Remove(clip as T);
        }

        public void UpdateActiveClips(float time, bool isPlaying)
        {
            for (int i = 0; i < _activeClips.Count; i++)
            {
                var clip = _activeClips[i];
                clip.OnUpdate(time, isPlaying);
                clip.UpdateAnimChannels(time, isPlaying);
            }
        }

        /// <summary>
        /// Indexes the same channel on every clip, which relies on Initialize having padded each
        /// clip to the lane's channel count.
        /// </summary>
        public void MakeSmoothChannel(int channel)
        {
            for (int i = 0; i < clips.Count; i++)
            {
                clips[i].animChannels[channel].SetAllInOutSmooth();
            }
        }

        public void MakeLinearChannel(int channel)
        {
            for (int i = 0; i < clips.Count; i++)
            {
                clips[i].animChannels[channel].SetAllLinear();
            }
        }

        public void Add(T clip)
        {
            clips.Add(clip);
            // LaneInfo must be set, since adding raises its clip-added event.
            LaneInfo.OnOnClipAdded();
        }
    }
}
