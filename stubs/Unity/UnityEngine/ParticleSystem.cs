// Stand-in for UnityEngine.ParticleSystem (engine particles): plain; keeps whether it plays, emits nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Clear() { }
    }
}
