// Stand-in for UnityEngine.MultilineAttribute (engine core): plain attribute (multi-line text field in the inspector).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class MultilineAttribute : PropertyAttribute
    {
    }
}
