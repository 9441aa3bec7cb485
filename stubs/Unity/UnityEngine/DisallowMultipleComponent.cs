// Stand-in for UnityEngine.DisallowMultipleComponent (engine core): plain attribute.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}
