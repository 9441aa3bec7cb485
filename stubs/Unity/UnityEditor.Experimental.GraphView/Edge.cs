// Stand-in for UnityEditor.Experimental.GraphView.Edge (editor GraphView): plain; the output and input port a drawn edge joins.
using UnityEngine.UIElements;

namespace UnityEditor.Experimental.GraphView
{
    public class Edge : VisualElement
    {
        public Port input { get; set; }
        public Port output { get; set; }
    }
}
