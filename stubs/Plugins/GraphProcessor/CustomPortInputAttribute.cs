// Stand-in for GraphProcessor.CustomPortInputAttribute (GraphProcessor plug-in): the marked method is called with the port's edges instead of reading the field when the node pulls its inputs.
using System;

namespace GraphProcessor
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CustomPortInputAttribute : Attribute
    {
        public string fieldName;
        public Type inputType;
        public bool allowMultiple;
        public bool allowCast = true;

        public CustomPortInputAttribute(string fieldName, Type inputType, bool allowMultiple = false)
        {
            this.fieldName = fieldName;
            this.inputType = inputType;
            this.allowMultiple = allowMultiple;
        }
    }
}
