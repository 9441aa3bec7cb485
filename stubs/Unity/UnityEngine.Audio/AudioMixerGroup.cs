// Stand-in for UnityEngine.Audio.AudioMixerGroup (engine audio): plain, mixes nothing.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
