// Stand-in for UnityEngine.ReflectionProbe (engine rendering): plain; renders nothing, keeps its texture.
namespace UnityEngine
{
    public class ReflectionProbe : Behaviour
    {
        public Texture texture { get; set; }

        public int RenderProbe() => 0;
    }
}
