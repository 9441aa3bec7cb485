// Stand-in for UnityEngine.SerializeReference (engine core): marks a field whose objects are serialized by reference with their own types, so a field (or list) of a base type keeps objects of derived types; the JsonUtility stand-in writes each one's type with its fields.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute
    {
    }
}
