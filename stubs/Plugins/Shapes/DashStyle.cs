// Stand-in for Shapes.DashStyle (Shapes): how a line is dashed; plain, it keeps its size and spacing.
namespace Shapes
{
    public class DashStyle
    {
        public static DashStyle DefaultDashStyleLine => new DashStyle { size = 4f, spacing = 4f };

        public float size = 4f;
        public float spacing = 4f;
    }
}
