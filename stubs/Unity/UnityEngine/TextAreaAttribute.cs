// Stand-in for UnityEngine.TextAreaAttribute (engine core): plain attribute (multi-line text field in the inspector).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class TextAreaAttribute : PropertyAttribute
    {
    }
}
