// Stand-in for UnityEngine.AudioClip (engine audio): plain, it holds no samples.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}
