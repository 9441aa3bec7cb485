using System;

namespace Bounce.ManagedCollections
{
    /// <summary>
    /// List-style searches on plain arrays.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// Index of the first element that matches, or -1 when none does.
        /// </summary>
        public static int FindIndex<T>(this T[] arr, Predicate<T> match)
        {
            return Array.FindIndex(arr, match);
        }
    }
}
