// Stand-in for UnityEngine.Gradient (engine core): a colour gradient kept as serialized keys; Evaluate really blends between them.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// These are plain fields holding the arrays themselves, while Unity's colorKeys and
        /// alphaKeys properties hand out and take copies, so editing an element here changes the
        /// gradient directly.
        /// </summary>
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>The colour at time (0..1): each channel blended linearly between the keys around it.</summary>
        public Color Evaluate(float time)
        {
            Color c = default;
            int n = colorKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n - 1 && colorKeys[i + 1].time < time) i++;
                var a = colorKeys[i];
                var b = colorKeys[Math.Min(i + 1, n - 1)];
                float t = b.time > a.time ? Mathf.Clamp01((time - a.time) / (b.time - a.time)) : 0f;
                if (time <= colorKeys[0].time) { b = a = colorKeys[0]; }
                c = Color.LerpUnclamped(a.color, b.color, t);
            }
            float alpha = 1f;
            n = alphaKeys.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n - 1 && alphaKeys[i + 1].time < time) i++;
                var a = alphaKeys[i];
                var b = alphaKeys[Math.Min(i + 1, n - 1)];
                float t = b.time > a.time ? Mathf.Clamp01((time - a.time) / (b.time - a.time)) : 0f;
                if (time <= alphaKeys[0].time) { b = a = alphaKeys[0]; }
                alpha = a.alpha + (b.alpha - a.alpha) * t;
            }
            c.a = alpha;
            return c;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }
}
