// Stand-in for Shapes.LineGeometry (Shapes): how a line is shaped.
namespace Shapes
{
    public enum LineGeometry
    {
        Flat2D,
        Billboard,
        Volumetric3D
    }
}
