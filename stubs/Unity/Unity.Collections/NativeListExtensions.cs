// Stand-in for the NativeList and NativeArray search extensions of Unity.Collections (NativeArrayExtensions in the package): a real linear search with Equals.
using System;

namespace Unity.Collections
{
    public static class NativeListExtensions
    {
        public static int IndexOf<T, U>(this NativeList<T> list, U value) where T : unmanaged, IEquatable<U>
        {
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].Equals(value))
                    return i;
            }
            return -1;
        }

        public static bool Contains<T, U>(this NativeList<T> list, U value) where T : unmanaged, IEquatable<U> => list.IndexOf(value) != -1;

        public static int IndexOf<T, U>(this NativeArray<T> array, U value) where T : unmanaged, IEquatable<U>
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].Equals(value))
                    return i;
            }
            return -1;
        }

        public static bool Contains<T, U>(this NativeArray<T> array, U value) where T : unmanaged, IEquatable<U> => array.IndexOf(value) != -1;
    }
}
