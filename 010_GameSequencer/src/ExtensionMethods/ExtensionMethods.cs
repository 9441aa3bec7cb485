using System;

namespace ExtensionMethods
{
    public static class ArrayExtensionMethods
    {
        /// <summary>
        /// Array.Find called on the array: the first element that matches, or default.
        /// </summary>
        public static T Find<T>(this T[] array, Predicate<T> match) => Array.Find(array, match);
    }
}
