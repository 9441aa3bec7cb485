// Stand-in for UnityEditor.Experimental.GraphView.Direction (editor GraphView): plain; whether a port takes or gives values.
namespace UnityEditor.Experimental.GraphView
{
    public enum Direction
    {
        Input,
        Output,
    }
}
