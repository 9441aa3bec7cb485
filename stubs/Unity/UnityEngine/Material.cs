// Stand-in for UnityEngine.Material (engine rendering): plain, it keeps its shader and draws nothing.
namespace UnityEngine
{
    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy of the source's name and shader.</summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
        }

        public Shader shader { get; set; }

        public bool enableInstancing { get; set; }
    }
}
