// Stand-in for UnityEngine.Audio.AudioMixer (engine audio): plain, it mixes nothing and accepts every exposed parameter.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public bool SetFloat(string name, float value)
        {
            return true;
        }
    }
}
