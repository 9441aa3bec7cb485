// Stand-in for UnityEngine.AnimationClip (engine): plain; keeps its frame rate, wrap mode and the float curves that UnityEditor.AnimationUtility reads and writes per binding.
using System.Collections.Generic;
using UnityEditor;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        internal readonly List<EditorCurveBinding> m_Bindings = new List<EditorCurveBinding>();
        internal readonly List<AnimationCurve> m_Curves = new List<AnimationCurve>();

        public float frameRate { get; set; } = 60;

        public WrapMode wrapMode { get; set; }

        internal int IndexOfBinding(EditorCurveBinding binding)
        {
            return m_Bindings.FindIndex(b => b.path == binding.path && b.type == binding.type && b.propertyName == binding.propertyName);
        }
    }
}
