// Stand-in for UnityEngine.HideInInspector (engine core): plain attribute (no inspector).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
