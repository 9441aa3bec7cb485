// Stand-in for UnityEditor.DefaultAsset (editor API): plain; an asset the editor has no type for, such as a folder.
namespace UnityEditor
{
    public class DefaultAsset : UnityEngine.Object
    {
    }
}
