// Stand-in for TMPro.EditorUtilities.DropdownEditor (TextMeshPro editor): the stock inspector of a dropdown, plain: the default inspector of its serialized fields.
using UnityEditor;

namespace TMPro.EditorUtilities
{
    public class DropdownEditor : Editor
    {
    }
}
