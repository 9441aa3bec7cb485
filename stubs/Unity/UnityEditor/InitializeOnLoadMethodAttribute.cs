// Stand-in for UnityEditor.InitializeOnLoadMethodAttribute (editor API): plain marker attribute.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method)]
    public class InitializeOnLoadMethodAttribute : Attribute
    {
    }
}
