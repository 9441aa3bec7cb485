// Stand-in for UnityEngine.Audio.AudioMixerGroup (engine audio): plain, mixes nothing; each group has a mixer of its own.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; } = new AudioMixer();
    }
}
