/*
 * Keeps a fixed-capacity stack in one native allocation: a state header padded to 16 bytes, then
 * the item slots. Push, TryPop and Clear run on one thread and assert that no parallel handle is
 * live. GetParallelPusher and GetParallelPopper raise a ref count in the header, and each handle
 * lowers it again on Dispose, so the plain methods are usable only between handles. The handles
 * move Head with interlocked operations so jobs can share it. Dispose frees the allocation for
 * every copy.
 */
using System;
using System.Threading;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// A stack of fixed capacity in native memory, shared by every copy of this struct. The state
    /// (head, parallel ref count, length, allocator) sits at the front of the one allocation and
    /// the items follow it.
    /// </summary>
    public unsafe struct NativeFixedStack<T> where T : unmanaged
    {
        [NativeDisableUnsafePtrRestriction]
        private NativeFixedStackState* _state;

        public NativeFixedStack(int length, Allocator allocator)
        {
            // The header is rounded up to 16 bytes, then the item slots follow; the multiply is
            // done in long so a large length cannot overflow int.
            var size = ItemsOffset + (long)sizeof(T) * length;
            // The 16-byte alignment matches the rounding in ItemsOffset, so the first item also
            // starts on a 16-byte boundary.
            _state = (NativeFixedStackState*)UnsafeUtility.Malloc(size, 16, allocator);
            *_state = new NativeFixedStackState(0, 0, length, allocator);
        }

        public NativeFixedStack(int length, Allocator allocator, NativeArrayOptions options)
            : this(length, allocator)
        {
            // Without ClearMemory the slots keep whatever the allocator left there; pops only read
            // slots below Head, which were written by a push.
            if (options == NativeArrayOptions.ClearMemory)
            {
                UnsafeUtility.MemClear(Items, (long)sizeof(T) * length);
            }
        }

        private T* Items => (T*)((byte*)_state + ItemsOffset);

        public int Count => _state->Head;

        public void Push(T item)
        {
            BDebug.AssertHard(NativeFixedStackState.RefCountRef(_state) == 0, "NativeFixedStack pushed while a parallel pusher or popper is live");
            BDebug.AssertHard(_state->Head < _state->Length, "NativeFixedStack is full");
            // Writes into the slot at the old Head, then advances Head past it.
            Items[_state->Head++] = item;
        }

        public bool TryPop(out T item)
        {
            BDebug.AssertHard(NativeFixedStackState.RefCountRef(_state) == 0, "NativeFixedStack popped while a parallel pusher or popper is live");
            if (_state->Head == 0)
            {
                item = default;
                return false;
            }
            // The top item sits at Head - 1, so Head is lowered first and that slot is read.
            item = Items[--_state->Head];
            return true;
        }

        public void Clear()
        {
            BDebug.AssertHard(NativeFixedStackState.RefCountRef(_state) == 0, "NativeFixedStack cleared while a parallel pusher or popper is live");
            _state->Head = 0;
        }

        /// <summary>
        /// The pushed items, bottom first, in place: the array is valid until the next push or pop.
        /// </summary>
        public NativeArray<T> AsArray() => NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(Items, _state->Head, Allocator.None);

        public ParallelPusher GetParallelPusher()
        {
            // The count is raised before the handle exists, so the plain methods' asserts fire for
            // as long as it lives; each Get must be matched by one Dispose.
            Interlocked.Increment(ref NativeFixedStackState.RefCountRef(_state));
            return new ParallelPusher(_state);
        }

        public ParallelPopper GetParallelPopper()
        {
            Interlocked.Increment(ref NativeFixedStackState.RefCountRef(_state));
            return new ParallelPopper(_state);
        }

        /// <summary>
        /// Pushes from several jobs at once; the stack itself may not be used until it is disposed.
        /// </summary>
        public struct ParallelPusher : IDisposable
        {
            [NativeDisableUnsafePtrRestriction]
            private NativeFixedStackState* _state;

            internal ParallelPusher(NativeFixedStackState* state)
            {
                _state = state;
            }

            public void Push(T item)
            {
                // Increment returns the new Head, so minus one is a slot no other pusher can get.
                // Example: with Head at 3, two racing pushers receive 3 and 4.
                var index = Interlocked.Increment(ref _state->Head) - 1;
                BDebug.AssertHard(index < _state->Length, "NativeFixedStack is full");
                ((T*)((byte*)_state + ItemsOffset))[index] = item;
            }

            public void Dispose()
            {
                Interlocked.Decrement(ref NativeFixedStackState.RefCountRef(_state));
                _state = null;
            }

            public JobHandle Dispose(JobHandle dependsOn)
            {
                // Waits for the dependency on this thread before releasing, so the returned handle
                // has nothing left to wait on.
                dependsOn.Complete();
                Dispose();
                return default;
            }
        }

        /// <summary>
        /// Pops from several jobs at once; the stack itself may not be used until it is disposed.
        /// </summary>
        public struct ParallelPopper : IDisposable
        {
            [NativeDisableUnsafePtrRestriction]
            private NativeFixedStackState* _state;

            internal ParallelPopper(NativeFixedStackState* state)
            {
                _state = state;
            }

            /// <summary>
            /// Pops at most n items into dst from dstOffset on; popped says how many there were.
            /// </summary>
            public void PopUpToN(int n, NativeArray<T> dst, int dstOffset, out int popped)
            {
                int head, newHead;
                do
                {
                    head = Volatile.Read(ref _state->Head);
                    // Claims up to n items by lowering Head, but never below 0; the loop retries
                    // if another popper moved Head in between. Example: with head 5 and n 3,
                    // newHead is 2 and popped is 3.
                    newHead = Math.Max(0, head - n);
                } while (Interlocked.CompareExchange(ref _state->Head, newHead, head) != head);

                popped = head - newHead;
                var items = (T*)((byte*)_state + ItemsOffset);
                for (var i = 0; i < popped; i++)
                {
                    // Copies top first: in the example above, slots 4, 3, 2 go to dst[dstOffset],
                    // dst[dstOffset + 1], dst[dstOffset + 2].
                    dst[dstOffset + i] = items[head - 1 - i];
                }
            }

            /// <summary>
            /// Writes into the list's existing elements and does not grow it, so its length must
            /// already cover dstOffset + n.
            /// </summary>
            public void PopUpToN(int n, NativeList<T> dst, int dstOffset, out int popped) => PopUpToN(n, dst.AsArray(), dstOffset, out popped);

            public bool TryPop(out T item)
            {
                int head;
                do
                {
                    head = Volatile.Read(ref _state->Head);
                    // An empty stack returns false and leaves Head as it is.
                    if (head == 0)
                    {
                        item = default;
                        return false;
                    }
                } while (Interlocked.CompareExchange(ref _state->Head, head - 1, head) != head);

                // The claimed slot is head - 1, the top at the moment this popper's exchange
                // succeeded.
                item = ((T*)((byte*)_state + ItemsOffset))[head - 1];
                return true;
            }

            public void Dispose()
            {
                Interlocked.Decrement(ref NativeFixedStackState.RefCountRef(_state));
                _state = null;
            }

            public JobHandle Dispose(JobHandle dependsOn)
            {
                dependsOn.Complete();
                Dispose();
                return default;
            }
        }

        /// <summary>
        /// Rounds the header size up to the next multiple of 16: for example, a 20-byte header
        /// gives 32.
        /// </summary>
        private static int ItemsOffset => (sizeof(NativeFixedStackState) + 15) & ~15;

        public bool IsCreated => _state != null;

        public void Dispose()
        {
            // The allocator is read from the header before that memory is freed; other copies keep
            // the old pointer afterwards.
            UnsafeUtility.Free(_state, _state->Allocator);
            _state = null;
        }
    }
}
