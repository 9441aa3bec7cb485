// Stand-in for TMP_FontAsset (TextMeshPro package): a font asset, plain; holds no glyphs.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
