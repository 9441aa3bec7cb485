// Stand-in for GraphProcessor.EdgeView (GraphProcessor plug-in, editor side): the drawn edge of one SerializableEdge of the graph (null until the graph has it).
using UnityEditor.Experimental.GraphView;

namespace GraphProcessor
{
    public class EdgeView : Edge
    {
        public SerializableEdge serializedEdge;
    }
}
