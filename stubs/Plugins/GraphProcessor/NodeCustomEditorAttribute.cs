// Stand-in for GraphProcessor.NodeCustomEditorAttribute (GraphProcessor plug-in, editor side): names the node type whose view the marked class is.
using System;

namespace GraphProcessor
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class NodeCustomEditorAttribute : Attribute
    {
        public Type nodeType;

        public NodeCustomEditorAttribute(Type nodeType)
        {
            this.nodeType = nodeType;
        }
    }
}
