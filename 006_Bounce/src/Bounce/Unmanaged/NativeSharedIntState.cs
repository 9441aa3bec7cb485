/*
 * A single int value paired with the allocator recorded for it.
 */
using Unity.Collections;
using Unity.Mathematics;

namespace Bounce.Unmanaged
{
    internal struct NativeSharedIntState
    {
        public int Value;
        public Allocator Allocator;
    }
}
