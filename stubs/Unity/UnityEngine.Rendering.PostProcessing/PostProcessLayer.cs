// Stand-in for PostProcessLayer (post-processing package): the effects on a camera, plain; keeps its anti-aliasing mode and fog switch, draws nothing.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing,
            SubpixelMorphologicalAntialiasing,
            TemporalAntialiasing
        }

        [Serializable]
        public sealed class Fog
        {
            public bool enabled = true;
        }

        public Antialiasing antialiasingMode = Antialiasing.None;

        public Fog fog = new Fog();
    }
}
