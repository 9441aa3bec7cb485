// Stand-in for UnityEditor.EditorJsonUtility (editor API): reads JSON into an existing object through the JsonUtility stand-in.
using UnityEngine;

namespace UnityEditor
{
    public static class EditorJsonUtility
    {
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonUtility.FromJsonOverwrite(json, objectToOverwrite);
        }
    }
}
