// Stand-in for UnityEngine.ExecuteInEditMode (engine core): plain attribute (there is no edit mode).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
