// Stand-in for UnityEditor.Experimental.GraphView.Orientation (editor GraphView): plain; which way a port's edges leave it.
namespace UnityEditor.Experimental.GraphView
{
    public enum Orientation
    {
        Horizontal,
        Vertical,
    }
}
