// Stand-in for GraphProcessor.NodeMenuItemAttribute (GraphProcessor plug-in): plain menu path under which a node type is offered.
using System;

namespace GraphProcessor
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class NodeMenuItemAttribute : Attribute
    {
        public string menuTitle;

        public NodeMenuItemAttribute(string menuTitle = null)
        {
            this.menuTitle = menuTitle;
        }
    }
}
