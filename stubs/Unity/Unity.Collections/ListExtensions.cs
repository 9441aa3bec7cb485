// Stand-in for Unity.Collections.ListExtensions (com.unity.collections): swap-back removal on managed lists; real.
using System.Collections.Generic;

namespace Unity.Collections
{
    public static class ListExtensions
    {
        /// <summary>The last element takes the removed one's place; order is not kept.</summary>
        public static void RemoveAtSwapBack<T>(this List<T> list, int index)
        {
            int last = list.Count - 1;
            list[index] = list[last];
            list.RemoveAt(last);
        }

        /// <summary>The first element equal to item, removed as RemoveAtSwapBack does; false if none.</summary>
        public static bool RemoveSwapBack<T>(this List<T> list, T item)
        {
            int index = list.IndexOf(item);
            if (index < 0) return false;
            list.RemoveAtSwapBack(index);
            return true;
        }
    }
}
