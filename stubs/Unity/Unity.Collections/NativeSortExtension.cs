// Stand-in for Unity.Collections.NativeSortExtension (Unity.Collections): real in-place sort of native memory and removal of adjacent duplicates.
using System;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Collections
{
    public static unsafe class NativeSortExtension
    {
        public static void Sort<T>(this NativeArray<T> array) where T : struct, IComparable<T> =>
            new Span<T>(array.m_Buffer, array.Length).Sort();

        public static void Sort<T, U>(this NativeArray<T> array, U comp) where T : struct where U : System.Collections.Generic.IComparer<T> =>
            new Span<T>(array.m_Buffer, array.Length).Sort(comp);

        // Moves the first of each run of equal neighbours to the front and returns how many there are.
        public static int Unique<T>(this NativeArray<T> array) where T : struct, IEquatable<T>
        {
            if (array.Length == 0)
                return 0;
            int first = 0;
            for (int i = 1; i < array.Length; i++)
            {
                var item = array[i];
                if (!array[first].Equals(item))
                    array[++first] = item;
            }
            return first + 1;
        }
    }
}
