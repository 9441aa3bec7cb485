// Stand-in for GraphProcessor.InputAttribute (GraphProcessor plug-in): marks a node field as an input port; an input takes one edge unless allowMultiple.
using System;

namespace GraphProcessor
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class InputAttribute : Attribute
    {
        public string name;
        public bool allowMultiple = false;

        public InputAttribute(string name = null, bool allowMultiple = false)
        {
            this.name = name;
            this.allowMultiple = allowMultiple;
        }
    }
}
