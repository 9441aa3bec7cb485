// Stand-in for Shapes.Draw (Shapes): immediate-mode drawing of lines, polylines, discs and spheres. Plain: it keeps the draw
// state and draws nothing.
using UnityEngine;

namespace Shapes
{
    public static class Draw
    {
        public static LineGeometry LineGeometry { get; set; } = LineGeometry.Billboard;

        public static ThicknessSpace LineThicknessSpace { get; set; } = ThicknessSpace.Meters;

        public static float LineThickness { get; set; } = 0.05f;

        public static DashStyle LineDashStyle { get; set; }

        public static void ResetAllDrawStates()
        {
            LineGeometry = LineGeometry.Billboard;
            LineThicknessSpace = ThicknessSpace.Meters;
            LineThickness = 0.05f;
            LineDashStyle = null;
        }

        /// <summary>Draws into the camera until disposed.</summary>
        public static DrawCommand Command(Camera cam) => new DrawCommand(cam);

        public static void Line(Vector3 start, Vector3 end) { }

        public static void Line(Vector3 start, Vector3 end, float thickness, Color color) { }

        public static void Polyline(PolylinePath path, bool closed, float thickness, Color color) { }

        public static void Disc(Vector3 pos, Vector3 normal, float radius, Color color) { }

        public static void Sphere(Vector3 pos, float radius, Color color) { }
    }
}
