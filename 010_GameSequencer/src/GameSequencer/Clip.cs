/*
 * Clip is the base for timeline clips: a clip covers a time window from StartTime to EndTime and
 * holds one AnimCurve per channel of its lane, keyed in local time (seconds since StartTime).
 * Clip.Create builds a clip and calls Initialize, which binds it to its manager and LaneInfo and
 * pads the channel curves. After that, a lane drives each clip through the enter, update and exit
 * hooks while the playhead is inside its window. Editor edits slide or scale every channel's keys,
 * so key times stay consistent with the clip's bounds. AnimCurve wraps a Unity AnimationCurve with
 * editing helpers for record, move, slide, scale, tangent and key search operations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameSequencer
{
    [Serializable]
    public abstract class Clip
    {
        /// <summary>
        /// Not serialized, so a clip loaded from JSON has no lane here until Initialize runs;
        /// UpdateAnimChannels depends on it being set.
        /// </summary>
        [NonSerialized] private LaneInfo _laneInfo;
        public LaneInfo LaneInfo => _laneInfo;
        public List<AnimCurve> animChannels = new List<AnimCurve>();


        public float StartTime;
        public float EndTime;
        protected SequencerManager _manager;

        protected Clip()
        {
        }

        /// <summary>
        /// Needs a parameterless constructor, and returns an already initialized clip, so its
        /// channel curves exist before the caller sets times.
        /// </summary>
        public static T Create<T>(SequencerManager manager, LaneInfo laneInfo) where T : Clip, new()
        {
            var obj = new T();
            obj.Initialize(manager, laneInfo);
            return obj;
        }

        public float GetAnimChannelValue(int index, float globalTime)
        {
            return 0;
        }

        public int lane;
        public virtual Color ClipColor => Color.white;

        /// <summary>
        /// Setting Duration moves only EndTime, so StartTime must be set first; for example,
        /// StartTime 3 and then Duration 1 gives EndTime 4.
        /// </summary>
        public float Duration
        {
            get => EndTime - StartTime;
            set => EndTime = StartTime + value;
        }

        /// <summary>
        /// Converts to the clip-relative time that every channel key uses; for example, global 5.5
        /// with StartTime 4 gives 1.5.
        /// </summary>
        public float LocalTime(float globalTime)
        {
            return globalTime - StartTime;
        }

        /// <summary>
        /// The lane is stored before padding because the channel count is read from it. Curves are
        /// only ever added, never removed, so a clip loaded with more curves keeps them, and
        /// existing keys survive.
        /// </summary>
        public void Initialize(SequencerManager manager, LaneInfo laneInfo)
        {
            _laneInfo = laneInfo;
            if (animChannels.Count < _laneInfo.ChannelCount)
            {
                for (int i = animChannels.Count; i < _laneInfo.ChannelCount; i++)
                {
                    animChannels.Add(new AnimCurve());
                }
            }
            _manager = manager;
            OnInitialize();
        }

        public virtual bool UIShouldDrawKeys => false;
        
        public virtual AnimCurve GetKeysForViewing => null;

        public virtual void DeleteKey(int index)
        {
        }

        public virtual void SetKeyLocalTime(int index, float localTime)
        {
        }

        public virtual void SetChannelKeyLocalTime(int index, int channel, float localTime)
        {
            animChannels[channel].ChangeTime(index, localTime);
        }

        public virtual void AddChannelKeyLocalTime(int channel, float localTime)
        {
        }

        /// <summary>
        /// Moves the start without moving keys on the global timeline: keys shift by the opposite
        /// amount. For StartTime 2 and a new start of 3, diff is -1, and a key at local 1.5 (global
        /// 3.5) becomes local 0.5, which is still global 3.5.
        /// </summary>
        public void MoveStartTimeWithoutEffectingKeys(float startTime)
        {
            float diff = StartTime - startTime;
            for (int i = 0; i < animChannels.Count; i++)
            {
                animChannels[i].SlideKeys(diff);
            }

            OnKeysSlide(diff);
            StartTime = startTime;
        }

        public void MoveEndTimeWithScaling(float endTime)
        {
            // Returns when the new or current duration is zero, which guards the division below
            // and keeps all keys from collapsing onto time 0.
            if (endTime - StartTime == 0f|| Duration == 0) return;
            // Key times are scaled about the clip start; for start 2, end 4 and a new end of 5,
            // scaling is 3/2 = 1.5, so a key at local 1 moves to 1.5.
            var scaling = (endTime - StartTime) / Duration;
            
            for (int i = 0; i < animChannels.Count; i++)
            {
                animChannels[i].ScaleKeys(scaling);
            }
            
            OnScaleKeys(scaling);
            EndTime = endTime;
        }

        public abstract void OnKeysSlide(float slideAmount);

        public abstract void OnScaleKeys(float scaleFactor);

        public virtual void OnInitialize()
        {
        }

        public virtual void OnEnter(float globalTime)
        {
        }

        public virtual void OnUpdate(float globalTime, bool isPlaying)
        {
        }

        /// <summary>
        /// Empty curves are skipped. Each other channel is evaluated at local time, handed first to
        /// the subclass hook and then to the lane's listeners.
        /// </summary>
        public void UpdateAnimChannels(float globalTime, bool isPlaying)
        {
            for (int i = 0; i < animChannels.Count; i++)
            {
                if (animChannels[i].curve.length > 0)
                {
                    var value = animChannels[i].Evaluate(globalTime - StartTime);
                    OnAnimChannelUpdate(i, value, globalTime);
                    _laneInfo.CallChannelValueUpdate(i, value);
                }
            }
        }

        public virtual float GetValue(float globalTime, int index)
        {
            return 0f;
        }

        public virtual void OnExit(float globalTime)
        {
        }

        /// <summary>
        /// Both bounds are exclusive, so at exactly StartTime or EndTime the clip counts as
        /// outside; a clip starting at 0 is not entered when sampled at time 0.
        /// </summary>
        public bool IsInTimeWindow(float time)
        {
            return time > StartTime && time < EndTime;
        }

        protected virtual void OnAnimChannelUpdate(int channel, float value, float globalTime)
        {
        }

        public virtual void DrawWorldGizmos(float globalTime, bool isPlaying)
        {
        }

        public virtual void HandleToolInteraction(float globalTime, bool isPlaying, Camera cam)
        {
        }
    }

    [Serializable]
    public class AnimCurve
    {
        public AnimationCurve curve = new AnimationCurve();

        public void Record(float time, float value)
        {
            curve.AddKey(time, value);
        }

        /// <summary>
        /// The key gets zero in and out tangents and weights.
        /// </summary>
        public void RecordLinear(float time, float value)
        {
            curve.AddKey(new Keyframe(time, value, 0, 0, 0, 0));
        }

        public void ClearCurve()
        {
            curve = new AnimationCurve();
        }

        public float Evaluate(float time)
        {
            return curve.Evaluate(time);
        }

        public void ChangeValue(int index, float value)
        {
            if (curve.length > index)
            {
                var key = curve[index];
                key.value = value;
                if (curve.MoveKey(index, key) == -1)
                {
                    Debug.Log($"Unable To Add Key");
                }
            }
        }

        /// <summary>
        /// Returns the key's index after the move, since a new time can reorder keys, or -1 when
        /// the index is past the end.
        /// </summary>
        public int ChangeTime(int index, float time)
        {
            if (curve.length > index)
            {
                var key = curve[index];
                key.time = time;
                return curve.MoveKey(index, key);
            }

            return -1;
        }

        public void SlideKeys(float slideAmount)
        {
            // All keys are shifted in a copy and written back together, so their order is kept.
            var keys = curve.keys;
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i].time += slideAmount;
            }
            curve.keys = keys;
        }

        /// <summary>
        /// Times are multiplied, so a key at local 0 stays put; a positive factor keeps the key
        /// order.
        /// </summary>
        public void ScaleKeys(float scaleAmount)
        {
            var keys = curve.keys;
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i].time *= scaleAmount;
            }
            curve.keys = keys;
        }

        public float GetTimeAtIndex(int index)
        {
            return curve.keys[index].time;
        }

        public void DeleteKey(int index)
        {
            curve.RemoveKey(index);
        }

        public void SmoothAll()
        {
            for (int i = 0; i < curve.length; i++)
            {
                curve.SmoothTangents(i, 0);
            }
        }

        /// <summary>
        /// Flattens every key's tangents to zero and clears the weights; the key times are
        /// unchanged, so each index stays valid through MoveKey.
        /// </summary>
        public void SetAllLinear()
        {
            for (int i = 0; i < curve.length; i++)
            {
                var key = curve.keys[i];
                key.inTangent = 0;
                key.outTangent = 0;
                key.inWeight = 0;
                key.outWeight = 0;
                curve.MoveKey(i, key);
            }
        }

        /// <summary>
        /// Same as above, but with in and out weights of 0.3.
        /// </summary>
        public void SetAllInOutSmooth()
        {
            for (int i = 0; i < curve.length; i++)
            {
                var key = curve.keys[i];
                key.inTangent = 0;
                key.outTangent = 0;
                key.inWeight = 0.3f;
                key.outWeight = 0.3f;
                curve.MoveKey(i, key);
            }
        }

        /// <summary>
        /// Returns the first key in index order within the strict threshold, not the nearest one.
        /// With threshold 0.1, keys at 1.0 and 1.05 and a local time of 1.04, it returns the key at
        /// 1.0.
        /// </summary>
        public bool TryFindCloseKey(float localTime, float threshold, out int index)
        {
            index = -1;
            for (int i = 0; i < curve.length; i++)
            {
                if (Mathf.Abs(curve.keys[i].time - localTime) < threshold)
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }
    }
}
