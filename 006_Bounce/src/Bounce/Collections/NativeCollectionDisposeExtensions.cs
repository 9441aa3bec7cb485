/*
 * Each overload gives one native container type the same teardown. Dispose runs only while
 * IsCreated is true, and then the caller's own variable is overwritten with default. A later
 * IsCreated check on that variable therefore reads false, and a second call does nothing.
 */
using Bounce.Unmanaged;
using Unity.Collections;

namespace Bounce.Collections
{
    /// <summary>
    /// Extension forms of "dispose if created, then leave the default": safe to call twice, and on
    /// a collection that was never created.
    /// </summary>
    public static class NativeCollectionDisposeExtensions
    {
        /// <summary>
        /// The ref receiver is what lets the final assignment reach the caller's field or local;
        /// without it only a copy of the handle would be cleared.
        /// </summary>
        public static void MaybeDisposeAndSetDefault<T>(this ref NativeList<T> list) where T : unmanaged
        {
            if (list.IsCreated)
                list.Dispose();
            list = default;
        }

        public static void MaybeDisposeAndSetDefault<T>(this ref NativeArray<T> arr) where T : struct
        {
            if (arr.IsCreated)
                arr.Dispose();
            arr = default;
        }

        public static void MaybeDisposeAndSetDefault<K, V>(this ref NativeParallelHashMap<K, V> map)
            where K : struct, System.IEquatable<K> where V : struct
        {
            if (map.IsCreated)
                map.Dispose();
            map = default;
        }

        public static void MaybeDisposeAndSetDefault<K, V>(this ref NativeHashMap<K, V> map)
            where K : struct, System.IEquatable<K> where V : struct
        {
            if (map.IsCreated)
                map.Dispose();
            map = default;
        }

        public static void MaybeDisposeAndSetDefault(this ref NativeSharedIntArray arr)
        {
            if (arr.IsCreated)
                arr.Dispose();
            arr = default;
        }
    }
}
