// Stand-in for UnityEngine.Renderer (engine rendering): plain, it draws nothing and keeps the bounds, materials, flags and property block set on it.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();
        private Material _material;

        public Bounds bounds { get; set; }
        public Material sharedMaterial { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool enabled { get; set; } = true;

        /// <summary>The renderer's own copy of its shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (_material == null && sharedMaterial != null) _material = new Material(sharedMaterial);
                return _material;
            }
            set => _material = sharedMaterial = value;
        }

        /// <summary>The renderer's own copies of its materials (the same ones each time).</summary>
        public Material[] materials => material != null ? new[] { material } : new Material[0];

        public void GetPropertyBlock(MaterialPropertyBlock properties) => _block.CopyTo(properties);

        public void SetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyTo(_block);
    }
}
