using System;

namespace DataModel
{
    /// <summary>
    /// Marks a network op that is written and read as it lies in memory (an unmanaged struct), so
    /// it needs no Serialize or DeserializeAndAdvance of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class SerializedAttribute : Attribute
    {
    }
}
