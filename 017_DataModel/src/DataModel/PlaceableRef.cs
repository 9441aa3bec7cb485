using Bounce.Mathematics;
using UnityEngine;

namespace DataModel
{
    /// <summary>
    /// Points straight at a Placeable in its zone's memory, so it is valid only while that memory
    /// is neither resized nor freed.
    /// </summary>
    public readonly unsafe struct PlaceableRef
    {
        private readonly Placeable* _ptr;

        public PlaceableRef(Placeable* ptr)
        {
            _ptr = ptr;
        }

        public Placeable* GetUnsafePtr() => _ptr;

        public bool IsCreated => _ptr != null;

        public ref Placeable Data => ref *_ptr;

        public Bounds SelectionBounds => _ptr->SelectionBounds;

        public int ShaderStateId => _ptr->ShaderStateId;

        /// <summary>
        /// A script index of -1 means the placeable has no script.
        /// </summary>
        public bool HasScriptId => _ptr->ScriptIndex != -1;

        /// <summary>
        /// The zone that holds the placeable: the one its origin lies in.
        /// </summary>
        public short3 ComputeZoneCoord() => BoardMath.PosToZoneCoord(_ptr->WorldOrigin);
    }
}
