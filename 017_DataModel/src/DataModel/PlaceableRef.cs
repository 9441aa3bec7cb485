using Bounce.Mathematics;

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

        /// <summary>
        /// The zone that holds the placeable: the one its origin lies in.
        /// </summary>
        public short3 ComputeZoneCoord() => BoardMath.PosToZoneCoord(_ptr->WorldOrigin);
    }
}
