// Stand-in for UnityEngine.SerializeField (engine core): marks a private field the engine serializes; the stand-ins copy such fields on Instantiate.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
