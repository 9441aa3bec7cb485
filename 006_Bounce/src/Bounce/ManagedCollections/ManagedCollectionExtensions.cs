using System.Collections.Generic;

namespace Bounce.ManagedCollections
{
    public static class ManagedCollectionExtensions
    {
        /// <summary>
        /// How many slots of the array hold an object.
        /// </summary>
        public static int CountNonNull<T>(this T[] arr) where T : class
        {
            var count = 0;
            for (var i = 0; i < arr.Length; i++)
            {
                if (arr[i] != null)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Removes every element equal to item, filling each hole with the last element, so the
        /// order is not kept. Returns how many were removed.
        /// </summary>
        public static int RemoveAllSwapBack<T>(this List<T> list, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            var removed = 0;
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (comparer.Equals(list[i], item))
                {
                    var last = list.Count - 1;
                    list[i] = list[last];
                    list.RemoveAt(last);
                    removed++;
                }
            }
            return removed;
        }
    }
}
