namespace Bounce.Unmanaged
{
    /// <summary>
    /// Combines the hash codes of several values into one. Unlike System.HashCode it has no random
    /// seed, so the same values give the same result in every run.
    /// </summary>
    public static class HashCode
    {
        const uint SEED = 2166136261;
        const uint PRIME = 16777619;

        static uint Add(uint hash, int value)
        {
            unchecked
            {
                // Each of the four bytes is folded in on its own, so values that differ in any byte
                // give different results.
                var v = (uint)value;
                hash = (hash ^ (v & 0xFF)) * PRIME;
                hash = (hash ^ ((v >> 8) & 0xFF)) * PRIME;
                hash = (hash ^ ((v >> 16) & 0xFF)) * PRIME;
                hash = (hash ^ (v >> 24)) * PRIME;
                return hash;
            }
        }

        static int Of<T>(T value) => value == null ? 0 : value.GetHashCode();

        public static int Combine<T1, T2>(T1 value1, T2 value2)
            => (int)Add(Add(SEED, Of(value1)), Of(value2));

        public static int Combine<T1, T2, T3>(T1 value1, T2 value2, T3 value3)
            => (int)Add(Add(Add(SEED, Of(value1)), Of(value2)), Of(value3));

        public static int Combine<T1, T2, T3, T4, T5, T6, T7, T8, T9>(T1 value1, T2 value2, T3 value3, T4 value4,
            T5 value5, T6 value6, T7 value7, T8 value8, T9 value9)
        {
            var hash = Add(Add(Add(SEED, Of(value1)), Of(value2)), Of(value3));
            hash = Add(Add(Add(hash, Of(value4)), Of(value5)), Of(value6));
            hash = Add(Add(Add(hash, Of(value7)), Of(value8)), Of(value9));
            return (int)hash;
        }

        public static int Combine<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(T1 value1, T2 value2, T3 value3,
            T4 value4, T5 value5, T6 value6, T7 value7, T8 value8, T9 value9, T10 value10)
            => (int)Add((uint)Combine(value1, value2, value3, value4, value5, value6, value7, value8, value9), Of(value10));

        public static int Combine<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(T1 value1, T2 value2, T3 value3,
            T4 value4, T5 value5, T6 value6, T7 value7, T8 value8, T9 value9, T10 value10, T11 value11)
            => (int)Add((uint)Combine(value1, value2, value3, value4, value5, value6, value7, value8, value9, value10), Of(value11));
    }
}
