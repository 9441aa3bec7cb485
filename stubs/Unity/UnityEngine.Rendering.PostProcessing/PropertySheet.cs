// Stand-in for PropertySheet (post-processing package): a material with the property block set on it, plain; keeps values.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PropertySheet
    {
        internal PropertySheet(Material material)
        {
            this.material = material;
            properties = new MaterialPropertyBlock();
        }

        public MaterialPropertyBlock properties { get; }

        public Material material { get; }
    }
}
