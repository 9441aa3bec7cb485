/*
 * Immutable op value holding a float3 paste origin, a one-byte AngleI and a 64-bit DebugId, all
 * set once in the constructor.
 */
using Unity.Mathematics;

namespace DataModel
{
    public readonly struct PasteCopiedOp
    {
        public readonly float3 Origin;
        public readonly byte AngleI;
        public readonly ulong DebugId;

        public PasteCopiedOp(float3 origin, byte angleI, ulong debugId)
        {
            Origin = origin;
            AngleI = angleI;
            DebugId = debugId;
        }
    }
}
