// Stand-in for GraphProcessor.CustomPortBehaviorAttribute (GraphProcessor plug-in): names the port field whose ports the marked method lists (one PortData per port).
using System;

namespace GraphProcessor
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class CustomPortBehaviorAttribute : Attribute
    {
        public string fieldName;

        public CustomPortBehaviorAttribute(string fieldName)
        {
            this.fieldName = fieldName;
        }
    }
}
