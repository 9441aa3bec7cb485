// Stand-in for UnityEngine.AnimationCurve (engine): real; keys kept in time order (added, moved and removed as the engine does), Evaluate is cubic Hermite between keys with their tangents, and the pre/post wrap modes clamp, loop or ping-pong outside them. A serialized curve is never null (an unset one has no keys).
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve() : this(Array.Empty<Keyframe>())
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// A copy of the keys; setting them sorts a copy by time.
        /// </summary>
        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set
            {
                m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => m_Keys.Length;

        public Keyframe this[int index] => m_Keys[index];

        /// <summary>Puts the key in time order; -1, and no key added, when a key already sits at its time.</summary>
        public int AddKey(Keyframe key)
        {
            var index = 0;
            foreach (var k in m_Keys)
            {
                if (k.time == key.time)
                    return -1;
                if (k.time < key.time)
                    index++;
            }
            var keys = new Keyframe[m_Keys.Length + 1];
            Array.Copy(m_Keys, keys, index);
            keys[index] = key;
            Array.Copy(m_Keys, index, keys, index + 1, m_Keys.Length - index);
            m_Keys = keys;
            return index;
        }

        /// <summary>A key with smooth tangents.</summary>
        public int AddKey(float time, float value)
        {
            var index = AddKey(new Keyframe(time, value));
            if (index >= 0)
                SmoothTangents(index, 0);
            return index;
        }

        public void RemoveKey(int index)
        {
            var keys = new Keyframe[m_Keys.Length - 1];
            Array.Copy(m_Keys, keys, index);
            Array.Copy(m_Keys, index + 1, keys, index, keys.Length - index);
            m_Keys = keys;
        }

        /// <summary>Replaces the key at index with key, in time order; the key's new index, or -1 (and the curve
        /// unchanged) when another key already sits at its time.</summary>
        public int MoveKey(int index, Keyframe key)
        {
            var old = m_Keys;
            RemoveKey(index);
            var moved = AddKey(key);
            if (moved < 0)
                m_Keys = old;
            return moved;
        }

        /// <summary>Both tangents of the key take the slope between its neighbours (or to its one neighbour);
        /// the weight is not used.</summary>
        public void SmoothTangents(int index, float weight)
        {
            var prev = m_Keys[Math.Max(index - 1, 0)];
            var next = m_Keys[Math.Min(index + 1, m_Keys.Length - 1)];
            var dt = next.time - prev.time;
            var slope = dt > 0 ? (next.value - prev.value) / dt : 0;
            m_Keys[index].inTangent = slope;
            m_Keys[index].outTangent = slope;
        }

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public float Evaluate(float time)
        {
            var n = m_Keys.Length;
            if (n == 0)
                return 0;
            if (n == 1)
                return m_Keys[0].value;

            var start = m_Keys[0].time;
            var end = m_Keys[n - 1].time;
            var length = end - start;
            if (time < start)
                time = Wrap(time, start, length, preWrapMode);
            else if (time > end)
                time = Wrap(time, start, length, postWrapMode);

            if (time <= start)
                return m_Keys[0].value;
            if (time >= end)
                return m_Keys[n - 1].value;

            // Last key whose time is not after the given time.
            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                var mid = (lo + hi) / 2;
                if (m_Keys[mid].time <= time)
                    lo = mid;
                else
                    hi = mid;
            }

            var k0 = m_Keys[lo];
            var k1 = m_Keys[hi];
            var dt = k1.time - k0.time;
            if (dt <= 0)
                return k1.value;
            // An infinite tangent makes the segment a step holding the first key's value.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                return k0.value;

            var s = (time - k0.time) / dt;
            var s2 = s * s;
            var s3 = s2 * s;
            var h00 = 2 * s3 - 3 * s2 + 1;
            var h10 = s3 - 2 * s2 + s;
            var h01 = -2 * s3 + 3 * s2;
            var h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        private static float Wrap(float time, float start, float length, WrapMode mode)
        {
            if (length <= 0)
                return start;
            switch (mode)
            {
                case WrapMode.Loop:
                {
                    var t = (time - start) % length;
                    if (t < 0)
                        t += length;
                    return start + t;
                }
                case WrapMode.PingPong:
                {
                    var t = (time - start) % (2 * length);
                    if (t < 0)
                        t += 2 * length;
                    return start + (t > length ? 2 * length - t : t);
                }
                default:
                    return time;
            }
        }
    }
}
