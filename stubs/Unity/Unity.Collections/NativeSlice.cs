// Stand-in for Unity.Collections.NativeSlice<T> (Unity engine): a real strided view on native memory of a NativeArray or another slice.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Collections
{
    /// <summary>
    /// The slice keeps only a raw pointer and has no safety handle, so using it after its source
    /// NativeArray is disposed, or writing through it to a read-only array, is not caught here,
    /// unlike Unity, whose safety checks throw in those cases.
    /// </summary>
    public unsafe struct NativeSlice<T> : IEnumerable<T>, IEquatable<NativeSlice<T>> where T : struct
    {
        [NativeDisableUnsafePtrRestriction]
        internal byte* m_Buffer;
        internal int m_Stride;
        internal int m_Length;

        public NativeSlice(NativeSlice<T> slice, int start) : this(slice, start, slice.Length - start)
        {
        }

        public NativeSlice(NativeSlice<T> slice, int start, int length)
        {
            CheckRange(slice.m_Length, start, length);
            m_Stride = slice.m_Stride;
            m_Buffer = slice.m_Buffer + (long)m_Stride * start;
            m_Length = length;
        }

        public NativeSlice(NativeArray<T> array) : this(array, 0, array.Length)
        {
        }

        public NativeSlice(NativeArray<T> array, int start) : this(array, start, array.Length - start)
        {
        }

        public NativeSlice(NativeArray<T> array, int start, int length)
        {
            CheckRange(array.Length, start, length);
            m_Stride = UnsafeUtility.SizeOf<T>();
            m_Buffer = (byte*)array.m_Buffer + (long)m_Stride * start;
            m_Length = length;
        }

        static void CheckRange(int sourceLength, int start, int length)
        {
            if (start < 0 || length < 0 || start + length > sourceLength)
                throw new ArgumentOutOfRangeException(nameof(start), $"Slice {start}..{start + length} is outside the source of length {sourceLength}.");
        }

        public static implicit operator NativeSlice<T>(NativeArray<T> array) => new NativeSlice<T>(array);

        public int Length => m_Length;

        public int Stride => m_Stride;

        public T this[int index]
        {
            get
            {
                CheckIndex(index);
                return System.Runtime.CompilerServices.Unsafe.Read<T>(m_Buffer + (long)m_Stride * index);
            }
            set
            {
                CheckIndex(index);
                System.Runtime.CompilerServices.Unsafe.Write(m_Buffer + (long)m_Stride * index, value);
            }
        }

        void CheckIndex(int index)
        {
            if ((uint)index >= (uint)m_Length)
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
        }

        public void CopyFrom(NativeSlice<T> slice)
        {
            if (slice.Length != m_Length)
                throw new ArgumentException($"slice.Length ({slice.Length}) does not match the Length of this instance ({m_Length}).", nameof(slice));
            UnsafeUtility.MemCpyStride(m_Buffer, m_Stride, slice.m_Buffer, slice.m_Stride, UnsafeUtility.SizeOf<T>(), m_Length);
        }

        public void CopyFrom(T[] array)
        {
            if (array.Length != m_Length)
                throw new ArgumentException($"array.Length ({array.Length}) does not match the Length of this instance ({m_Length}).", nameof(array));
            for (int i = 0; i < m_Length; i++)
                this[i] = array[i];
        }

        public void CopyTo(NativeArray<T> array)
        {
            if (array.Length != m_Length)
                throw new ArgumentException($"array.Length ({array.Length}) does not match the Length of this instance ({m_Length}).", nameof(array));
            int size = UnsafeUtility.SizeOf<T>();
            UnsafeUtility.MemCpyStride(array.m_Buffer, size, m_Buffer, m_Stride, size, m_Length);
        }

        public void CopyTo(T[] array)
        {
            if (array.Length != m_Length)
                throw new ArgumentException($"array.Length ({array.Length}) does not match the Length of this instance ({m_Length}).", nameof(array));
            for (int i = 0; i < m_Length; i++)
                array[i] = this[i];
        }

        public T[] ToArray()
        {
            var result = new T[m_Length];
            CopyTo(result);
            return result;
        }

        /// <summary>
        /// Unlike Unity, which returns a NativeSlice&lt;T&gt;.Enumerator struct, this stub's
        /// GetEnumerator returns a boxed iterator, so code that names the struct enumerator type
        /// will not build against it.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_Length; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(NativeSlice<T> other) => m_Buffer == other.m_Buffer && m_Stride == other.m_Stride && m_Length == other.m_Length;

        public override bool Equals(object obj) => obj is NativeSlice<T> other && Equals(other);

        public override int GetHashCode() => HashCode.Combine((long)m_Buffer, m_Stride, m_Length);

        public static bool operator ==(NativeSlice<T> left, NativeSlice<T> right) => left.Equals(right);

        public static bool operator !=(NativeSlice<T> left, NativeSlice<T> right) => !left.Equals(right);
    }
}
