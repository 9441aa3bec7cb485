// Stand-in for UnityEngine.AnimationCurve (engine): real; keys kept in time order, Evaluate is cubic Hermite between keys with their tangents, and the pre/post wrap modes clamp, loop or ping-pong outside them.
using System;

namespace UnityEngine
{
    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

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
