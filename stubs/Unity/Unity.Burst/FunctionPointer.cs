// Stand-in for Unity.Burst.FunctionPointer<T> (Unity.Burst): holds a real native pointer to a delegate; Invoke gives the delegate itself, which calls the managed method.
using System;

namespace Unity.Burst
{
    public readonly struct FunctionPointer<T> where T : class
    {
        readonly IntPtr _ptr;
        readonly T _delegate;

        internal FunctionPointer(IntPtr ptr, T @delegate)
        {
            _ptr = ptr;
            _delegate = @delegate;
        }

        public IntPtr Value => _ptr;

        public bool IsCreated => _ptr != IntPtr.Zero;

        public T Invoke => _delegate;
    }
}
