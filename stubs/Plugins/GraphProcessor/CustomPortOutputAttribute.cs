// Stand-in for GraphProcessor.CustomPortOutputAttribute (GraphProcessor plug-in): the marked method is called with the port's edges instead of writing the field when the node pushes its outputs.
using System;

namespace GraphProcessor
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CustomPortOutputAttribute : Attribute
    {
        public string fieldName;
        public Type outputType;
        public bool allowMultiple;
        public bool allowCast = true;

        public CustomPortOutputAttribute(string fieldName, Type outputType, bool allowMultiple = false)
        {
            this.fieldName = fieldName;
            this.outputType = outputType;
            this.allowMultiple = allowMultiple;
        }
    }
}
