using System.Threading;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// Hands out increasing long ids from one counter in native memory, shared by every copy of
    /// this struct (e.g. a job and its owner). The state records the allocator it came from.
    /// </summary>
    public unsafe struct NativeIdGeneratorInt64 : System.IDisposable
    {
        [NativeDisableUnsafePtrRestriction]
        private NativeIdGeneratorInt64State* _state;

        public NativeIdGeneratorInt64(Allocator allocator)
            : this(0, allocator)
        {
        }

        /// <summary>
        /// nextId is the first id GenId returns.
        /// </summary>
        public NativeIdGeneratorInt64(long nextId, Allocator allocator)
        {
            _state = (NativeIdGeneratorInt64State*)UnsafeUtility.Malloc(sizeof(NativeIdGeneratorInt64State), UnsafeUtility.AlignOf<NativeIdGeneratorInt64State>(), allocator);
            _state->NextId = nextId;
            _state->Allocator = allocator;
        }

        public bool IsCreated => _state != null;

        public long GenId() => Interlocked.Increment(ref _state->NextId) - 1;

        public void Dispose()
        {
            UnsafeUtility.Free(_state, _state->Allocator);
            _state = null;
        }
    }
}
