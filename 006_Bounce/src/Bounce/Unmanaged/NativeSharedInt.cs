using System.Threading;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// One int in native memory, shared by every copy of this struct (e.g. a counter written by a
    /// job and read after it). The state records the allocator it came from.
    /// </summary>
    public unsafe struct NativeSharedInt
    {
        [NativeDisableUnsafePtrRestriction]
        private NativeSharedIntState* _state;

        public NativeSharedInt(int value, Allocator allocator)
        {
            _state = (NativeSharedIntState*)UnsafeUtility.Malloc(sizeof(NativeSharedIntState), UnsafeUtility.AlignOf<NativeSharedIntState>(), allocator);
            _state->Value = value;
            _state->Allocator = allocator;
        }

        /// <summary>
        /// Starts at zero.
        /// </summary>
        public NativeSharedInt(Allocator allocator) : this(0, allocator)
        {
        }

        public bool IsCreated => _state != null;

        public int Value => Volatile.Read(ref _state->Value);

        /// <summary>
        /// Adds one atomically and returns the new value.
        /// </summary>
        public int Increment() => Interlocked.Increment(ref _state->Value);

        /// <summary>
        /// Adds amount atomically and returns the new value.
        /// </summary>
        public int Add(int amount) => Interlocked.Add(ref _state->Value, amount);

        public void Dispose()
        {
            UnsafeUtility.Free(_state, _state->Allocator);
            _state = null;
        }

        /// <summary>
        /// Frees once the jobs in inputDeps are done.
        /// </summary>
        public JobHandle Dispose(JobHandle inputDeps)
        {
            inputDeps.Complete();
            Dispose();
            return default;
        }
    }
}
