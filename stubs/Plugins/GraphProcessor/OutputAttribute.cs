// Stand-in for GraphProcessor.OutputAttribute (GraphProcessor plug-in): marks a node field as an output port; an output takes many edges unless allowMultiple is false.
using System;

namespace GraphProcessor
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class OutputAttribute : Attribute
    {
        public string name;
        public bool allowMultiple = true;

        public OutputAttribute(string name = null, bool allowMultiple = true)
        {
            this.name = name;
            this.allowMultiple = allowMultiple;
        }
    }
}
