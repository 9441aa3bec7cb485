/*
 * Adds an Assets/Create menu entry that creates a DataFormatGraph and lets the project window save
 * it, with SomeData.asset as the default name.
 */
using Object = UnityEngine.Object;
using UnityEditor;

namespace BrDataFormat
{
    public class DataFormatAssetHooks
    {
        [MenuItem("Assets/Create/BrDataFormat/Format", false, 10)]
        public static void CreateDataFormatGraph()
        {
            var graph = UnityEngine.ScriptableObject.CreateInstance<DataFormatGraph>();
            ProjectWindowUtil.CreateAsset(graph, "SomeData.asset");
        }
    }
}
