/*
 * Raw int pointer with its length and allocator; reading it needs unsafe code.
 */
using Unity.Collections;

namespace Bounce.Unmanaged
{
    internal struct NativeSharedIntArrayState
    {
        public int Length;
        public unsafe int* Values;
        public Allocator Allocator;
    }
}
