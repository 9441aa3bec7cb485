using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// A fixed-length array of ints in native memory, shared by every copy of this struct. Written
    /// as its length (-1 when not created) followed by the values.
    /// </summary>
    public unsafe struct NativeSharedIntArray
    {
        [NativeDisableUnsafePtrRestriction]
        private NativeSharedIntArrayState* _state;

        public NativeSharedIntArray(int length, Allocator allocator)
        {
            _state = (NativeSharedIntArrayState*)UnsafeUtility.Malloc(sizeof(NativeSharedIntArrayState), UnsafeUtility.AlignOf<NativeSharedIntArrayState>(), allocator);
            _state->Length = length;
            _state->Allocator = allocator;
            _state->Values = (int*)UnsafeUtility.Malloc(sizeof(int) * (long)length, 4, allocator);
            UnsafeUtility.MemClear(_state->Values, sizeof(int) * (long)length);
        }

        /// <summary>
        /// Every value starts as initialValue.
        /// </summary>
        public NativeSharedIntArray(int length, int initialValue, Allocator allocator)
            : this(length, allocator)
        {
            for (int i = 0; i < length; i++)
                _state->Values[i] = initialValue;
        }

        /// <summary>
        /// A separate copy of src's values.
        /// </summary>
        public NativeSharedIntArray(NativeSharedIntArray src, Allocator allocator)
            : this(src._state->Length, allocator)
        {
            UnsafeUtility.MemCpy(_state->Values, src._state->Values, sizeof(int) * (long)src._state->Length);
        }

        public bool IsCreated => _state != null;

        /// <summary>
        /// Adds amount to the value at index, safe to call from several threads, and returns the
        /// new value.
        /// </summary>
        public int Add(int index, int amount) => System.Threading.Interlocked.Add(ref _state->Values[index], amount);

        public void Dispose()
        {
            var allocator = _state->Allocator;
            UnsafeUtility.Free(_state->Values, allocator);
            UnsafeUtility.Free(_state, allocator);
            _state = null;
        }

        public Unity.Jobs.JobHandle Dispose(Unity.Jobs.JobHandle dependsOn)
        {
            dependsOn.Complete();
            Dispose();
            return default;
        }

        public void SerializeAndAppend(BrSerialize.Writer writer)
        {
            if (_state == null)
            {
                writer.Write(-1);
                return;
            }
            writer.Write(_state->Length);
            writer.WriteBytes(_state->Values, sizeof(int) * _state->Length);
        }

        /// <summary>
        /// Mirrors SerializeAndAppend; a length of -1 gives a default (not created) array.
        /// </summary>
        public static void DeserializeAndAdvance(BrSerialize.Reader reader, out NativeSharedIntArray result, Allocator allocator = Allocator.Persistent)
        {
            reader.Read(out int length);
            if (length == -1)
            {
                result = default;
                return;
            }
            result = new NativeSharedIntArray(length, allocator);
            for (int i = 0; i < length; i++)
            {
                reader.Read(out result._state->Values[i]);
            }
        }
    }
}
