// Stand-in for Shapes.ThicknessSpace (Shapes): the unit of a thickness.
namespace Shapes
{
    public enum ThicknessSpace
    {
        Meters,
        Pixels,
        Noots
    }
}
