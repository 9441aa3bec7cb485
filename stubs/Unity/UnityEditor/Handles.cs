// Stand-in for UnityEditor.Handles (editor API): plain; keeps its color, draws nothing.
using UnityEngine;

namespace UnityEditor
{
    public sealed class Handles
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 p1, Vector3 p2)
        {
        }

        public static void SphereHandleCap(int controlID, Vector3 position, Quaternion rotation, float size, EventType eventType)
        {
        }
    }
}
