using System;
using System.Collections.Generic;

namespace Bounce.ManagedCollections
{
    /// <summary>
    /// Folds over lists read by index.
    /// </summary>
    public static class IReadOnlyMap
    {
        /// <summary>
        /// Passes the accumulator through f with each item in order and returns what the last call
        /// gave (the initial value for an empty list).
        /// </summary>
        public static A Reduce<T, A>(this IReadOnlyList<T> list, Func<A, T, A> f, A initial)
        {
            var acc = initial;
            for (int count = list.Count, i = 0; i < count; i++)
                acc = f(acc, list[i]);
            return acc;
        }
    }
}
