// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute (engine core): plain attribute keeping a field's old name.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; }

        public FormerlySerializedAsAttribute(string oldName) => this.oldName = oldName;
    }
}
