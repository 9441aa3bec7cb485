// Stand-in for UnityEditor.AnimationUtility (editor API): real; reads and writes the float curves an AnimationClip keeps per binding.
using UnityEngine;

namespace UnityEditor
{
    public static class AnimationUtility
    {
        public static EditorCurveBinding[] GetCurveBindings(AnimationClip clip)
        {
            return clip.m_Bindings.ToArray();
        }

        /// <summary>
        /// Null when the clip has no curve for the binding.
        /// </summary>
        public static AnimationCurve GetEditorCurve(AnimationClip clip, EditorCurveBinding binding)
        {
            var i = clip.IndexOfBinding(binding);
            return i < 0 ? null : clip.m_Curves[i];
        }

        /// <summary>
        /// Adds or replaces the curve for the binding; a null curve removes it.
        /// </summary>
        public static void SetEditorCurve(AnimationClip clip, EditorCurveBinding binding, AnimationCurve curve)
        {
            var i = clip.IndexOfBinding(binding);
            if (i >= 0)
            {
                clip.m_Bindings.RemoveAt(i);
                clip.m_Curves.RemoveAt(i);
            }
            if (curve != null)
            {
                clip.m_Bindings.Add(binding);
                clip.m_Curves.Add(curve);
            }
        }
    }
}
