// Stand-in for TMP_SpriteAsset (TextMeshPro package): sprites placed in text, plain; holds none.
using UnityEngine;

namespace TMPro
{
    public class TMP_SpriteAsset : ScriptableObject
    {
    }
}
