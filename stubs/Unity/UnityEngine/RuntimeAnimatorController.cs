// Stand-in for UnityEngine.RuntimeAnimatorController (engine animation): plain, it keeps the clips set on it.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
