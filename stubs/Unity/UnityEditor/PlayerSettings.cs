// Stand-in for UnityEditor.PlayerSettings (editor API): plain; keeps the project's colour space.
using UnityEngine;

namespace UnityEditor
{
    public static class PlayerSettings
    {
        public static ColorSpace colorSpace { get; set; } = ColorSpace.Gamma;
    }
}
