// Stand-in for UnityEditor.Animations.AnimatorController (editor API): plain, an editable controller that keeps its clips.
using UnityEngine;

namespace UnityEditor.Animations
{
    public class AnimatorController : RuntimeAnimatorController
    {
    }
}
