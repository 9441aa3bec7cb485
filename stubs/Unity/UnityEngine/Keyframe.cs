// Stand-in for UnityEngine.Keyframe (engine): plain; one key of an AnimationCurve (time, value, the slopes into and out of it and their weights).
namespace UnityEngine
{
    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0;
            outTangent = 0;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
            : this(time, value, inTangent, outTangent)
        {
            this.inWeight = inWeight;
            this.outWeight = outWeight;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        /// <summary>Kept only: the stand-in evaluates every key unweighted.</summary>
        public float inWeight { get; set; }
        public float outWeight { get; set; }
    }
}
