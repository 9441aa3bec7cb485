// Stand-in for GraphProcessor.NodePortContainer (GraphProcessor plug-in): a node's input or output ports in order.
using System.Collections.Generic;

namespace GraphProcessor
{
    public class NodePortContainer : List<NodePort>
    {
    }
}
