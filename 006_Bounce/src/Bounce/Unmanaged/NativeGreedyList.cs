using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// A list in native memory, shared by every copy of this struct, whose items [0, ActiveLength)
    /// are live and [ActiveLength, FullLength) are dropped but kept in place, so growing
    /// ActiveLength again brings them back. Appending writes at ActiveLength and so overwrites
    /// the dropped items.
    /// </summary>
    public unsafe struct NativeGreedyList<T> where T : unmanaged
    {
        private struct State
        {
            public T* Items;
            public int FullLength;
            public int ActiveLength;
            public int Capacity;
            public Allocator Allocator;
        }

        [NativeDisableUnsafePtrRestriction]
        private State* _state;

        public NativeGreedyList(int fullLength, int activeLength, Allocator allocator)
        {
            _state = (State*)UnsafeUtility.Malloc(sizeof(State), UnsafeUtility.AlignOf<State>(), allocator);
            _state->Allocator = allocator;
            _state->Capacity = fullLength;
            _state->FullLength = fullLength;
            _state->ActiveLength = activeLength;
            _state->Items = (T*)UnsafeUtility.Malloc((long)sizeof(T) * fullLength, UnsafeUtility.AlignOf<T>(), allocator);
            UnsafeUtility.MemClear(_state->Items, (long)sizeof(T) * fullLength);
        }

        public NativeGreedyList(int capacity, Allocator allocator)
            : this(capacity, 0, allocator)
        {
            _state->FullLength = 0;
        }

        public NativeGreedyList(Allocator allocator)
            : this(0, allocator)
        {
        }

        public bool IsCreated => _state != null;

        public T this[int index]
        {
            get => _state->Items[index];
            set => _state->Items[index] = value;
        }

        public ref T UnsafeElementRef(int index) => ref _state->Items[index];

        public ref T ElementReadOnlyRef(int index) => ref _state->Items[index];

        /// <summary>
        /// Growing keeps every item, live and dropped; shrinking below FullLength is ignored.
        /// </summary>
        public int Capacity
        {
            get => _state->Capacity;
            set
            {
                if (value > _state->Capacity)
                {
                    Grow(value);
                }
            }
        }

        private void Grow(int capacity)
        {
            var items = (T*)UnsafeUtility.Malloc((long)sizeof(T) * capacity, UnsafeUtility.AlignOf<T>(), _state->Allocator);
            UnsafeUtility.MemCpy(items, _state->Items, (long)sizeof(T) * _state->FullLength);
            UnsafeUtility.Free(_state->Items, _state->Allocator);
            _state->Items = items;
            _state->Capacity = capacity;
        }

        /// <summary>
        /// The live items [0, ActiveLength) viewed in place (no copy).
        /// </summary>
        public NativeArray<T> ActiveAsArray()
        {
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(_state->Items, _state->ActiveLength, Allocator.None);
        }

        public void Add(T item) => AddRange(&item, 1);

        public void AddRange(NativeArray<T> items) => AddRange(items.GetUnsafeReadOnlyPtr(), items.Length);

        /// <summary>
        /// Appends count items of src from start on.
        /// </summary>
        public void AddRange(NativeArray<T> src, int start, int count) => AddRange((T*)src.GetUnsafeReadOnlyPtr() + start, count);

        /// <summary>
        /// Drops every item, live and dropped.
        /// </summary>
        public void Clear()
        {
            _state->ActiveLength = 0;
            _state->FullLength = 0;
        }

        public void Dispose()
        {
            UnsafeUtility.Free(_state->Items, _state->Allocator);
            UnsafeUtility.Free(_state, _state->Allocator);
            _state = null;
        }

        public JobHandle Dispose(JobHandle dependsOn)
        {
            dependsOn.Complete();
            Dispose();
            return default;
        }

        public int FullLength => _state->FullLength;

        /// <summary>
        /// Setting it past FullLength (into capacity reserved beforehand, as the unpack jobs do
        /// before writing the items in place) makes the list that long.
        /// </summary>
        public int ActiveLength
        {
            get => _state->ActiveLength;
            set
            {
                _state->ActiveLength = value;
                if (value > _state->FullLength)
                    _state->FullLength = value;
            }
        }

        public void* GetUnsafePtr() => _state->Items;

        /// <summary>
        /// All FullLength items, live and dropped, viewed in place (no copy).
        /// </summary>
        public NativeArray<T> FullAsArray()
        {
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(_state->Items, _state->FullLength, Allocator.None);
        }

        /// <summary>
        /// Writes count items at ActiveLength; they become live and the list ends after them.
        /// </summary>
        public void AddRange(void* ptr, int count)
        {
            var newLength = _state->ActiveLength + count;
            if (newLength > _state->Capacity)
            {
                var capacity = System.Math.Max(newLength, _state->Capacity * 2);
                var items = (T*)UnsafeUtility.Malloc((long)sizeof(T) * capacity, UnsafeUtility.AlignOf<T>(), _state->Allocator);
                UnsafeUtility.MemCpy(items, _state->Items, (long)sizeof(T) * _state->ActiveLength);
                UnsafeUtility.Free(_state->Items, _state->Allocator);
                _state->Items = items;
                _state->Capacity = capacity;
            }
            UnsafeUtility.MemCpy(_state->Items + _state->ActiveLength, ptr, (long)sizeof(T) * count);
            _state->ActiveLength = newLength;
            _state->FullLength = newLength;
        }
    }
}
