// Stand-in for the NativeArray search extensions of Unity.Collections (NativeArrayExtensions): a real linear search with Equals.
using System;

namespace Unity.Collections
{
    public static class NativeArrayExtensions
    {
        public static int IndexOf<T, U>(this NativeArray<T> array, U value) where T : struct, IEquatable<U>
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Equals(value))
                    return i;
            }
            return -1;
        }

        public static bool Contains<T, U>(this NativeArray<T> array, U value) where T : struct, IEquatable<U> => array.IndexOf(value) != -1;
    }
}
