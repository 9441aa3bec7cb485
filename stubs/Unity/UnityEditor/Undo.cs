// Stand-in for UnityEditor.Undo (editor API): plain; keeps the names of the recorded changes and marks the object changed (dirty), as the editor does; undoes nothing.
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class Undo
    {
        internal static readonly List<string> s_Recorded = new List<string>();

        public static void RecordObject(Object objectToUndo, string name)
        {
            lock (s_Recorded) s_Recorded.Add(name);
            EditorUtility.SetDirty(objectToUndo);
        }

        public static void RegisterCompleteObjectUndo(Object objectToUndo, string name) => RecordObject(objectToUndo, name);
    }
}
