// Stand-in for UnityEngine.RectTransformUtility (engine core, UI): screen and rectangle math over RectTransforms.

namespace UnityEngine
{
    public static class RectTransformUtility
    {
    }
}
