// Stand-in for UnityEngine.Renderer (engine rendering): plain, it draws nothing and keeps the bounds, materials, flags and property block set on it; a mesh renderer's bounds not set are its mesh's, in world space.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();
        private Material _material;

        private Bounds? _bounds;

        /// <summary>
        /// Unless set, a MeshRenderer's bounds are those of its MeshFilter's mesh, the corners taken through
        /// the transform to world space, as the engine computes them.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                if (_bounds.HasValue || !(this is MeshRenderer)) return _bounds ?? default;
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter == null ? null : filter.sharedMesh;
                if (mesh == null) return default;
                Matrix4x4 toWorld = transform.localToWorldMatrix;
                Bounds local = mesh.bounds;
                var world = new Bounds(toWorld.MultiplyPoint3x4(local.min), Vector3.zero);
                for (int corner = 1; corner < 8; corner++)
                    world.Encapsulate(toWorld.MultiplyPoint3x4(new Vector3(
                        (corner & 1) != 0 ? local.max.x : local.min.x,
                        (corner & 2) != 0 ? local.max.y : local.min.y,
                        (corner & 4) != 0 ? local.max.z : local.min.z)));
                return world;
            }
            set => _bounds = value;
        }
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
