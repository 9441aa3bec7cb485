/*
 * Holds the next 64-bit id together with its recorded allocator.
 */
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Bounce.Unmanaged
{
    internal struct NativeIdGeneratorInt64State
    {
        public long NextId;
        public Allocator Allocator;
    }
}
