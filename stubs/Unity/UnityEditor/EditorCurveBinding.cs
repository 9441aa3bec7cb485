// Stand-in for UnityEditor.EditorCurveBinding (editor API): plain; names the object (path under the animated root) and property a curve animates.
using System;

namespace UnityEditor
{
    public struct EditorCurveBinding
    {
        public string path;
        public Type type;
        public string propertyName;
    }
}
