/*
 * Encodes unmanaged values, native and managed collections, strings and dictionaries into a flat
 * byte layout and reads them back, and also provides helpers for disposing native containers, raw
 * allocation, spans and stream I/O. Writers either append to a growing NativeList<byte> (the
 * Append methods) or write into a preallocated NativeArray<byte> at a ref byteOffset (the Advance
 * methods). Readers take a NativeArray<byte> and the same kind of ref offset, and move it past
 * each record. Every record is a length prefix followed by raw element bytes in memory order, so
 * values must be read back with the matching Deserialize methods in exactly the order they were
 * written. Null is marked inside the data: -1 for int prefixes, 0xFFFF for ushort string prefixes
 * and SMALL_COLLECTION_NULL_TOKEN for one-byte prefixes.
 */
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// Stateless helpers grouped into appending serializers, offset-advancing serializers,
    /// deserializers, conditional disposal and pointer, span and stream utilities. Copies are raw
    /// memory, so the byte layout follows sizeof(T), struct padding and the machine's byte order.
    /// </summary>
    public static class NativeHelpers
    {
        /// <summary>
		/// So for lists that use byte length to represent their length, this value cannot be used as a length.<br/>
        /// It is a signaling token to indicate that the length was NULL.
        /// </summary>
		public const int SMALL_COLLECTION_NULL_TOKEN = 0xFF;
        /// <summary>
        /// One below the null token, so any length from 0 up to this value fits in a one-byte
        /// prefix without being mistaken for null.
        /// </summary>
        public const int SMALL_COLLECTION_MAX_LENGTH = 0xFE;


        /// <summary>
        /// Byte count of len elements of T, computed in int: for example, len 10 with an 8-byte T
        /// gives 80.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public unsafe static int CalcNativeArrayByteSize<T>(int len) where T : unmanaged { return len * sizeof(T); }
        /// <summary>
        /// The argument is used only to infer T, so a caller can get the size of a value whose type
        /// it does not spell out.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public unsafe static int CalcValByteSize<T>(T ignoredValue) where T : unmanaged => sizeof(T);
        /// <summary>
        /// Returns the value's raw in-memory bytes, padding included, in a new managed array
        /// exactly sizeof(T) long.
        /// </summary>
        public unsafe static byte[] UnmanagedToByteArray<T>(ref T value) where T : unmanaged
        {
            int size = sizeof(T);
            byte[] arr = new byte[size];
            // Pinning stops the GC from moving the array while the typed pointer writes the whole
            // struct into its first bytes.
            fixed (byte* dst = arr)
                *((T*)dst) = value;

            return arr;
        }
        /// <summary>
        /// Extension overload for by-value use; it passes a reference to its own parameter copy, so
        /// the caller's variable is never touched.
        /// </summary>
        public unsafe static byte[] UnmanagedToByteArray<T>(this T value) where T : unmanaged => UnmanagedToByteArray<T>(ref value);

        /// <summary>
        /// Reinterprets the first sizeof(T) bytes as a T and ignores any trailing bytes. A shorter
        /// array throws before anything is read, so a 3-byte array never yields a 4-byte int.
        /// </summary>
        public unsafe static T ByteArrayToUnmanaged<T>(this byte[] arr) where T : unmanaged
        {
            int size = sizeof(T);
            if (arr.Length < size)
                throw new System.Exception($"ByteArrayToUnmanaged: array is {arr.Length} bytes long, but {typeof(T).Name} is {size} bytes long");
            // The dereference copies the struct out of the pinned array, so the result does not
            // alias the array's memory.
            fixed (byte* src = arr)
                return *((T*)src);
        }

        /// <summary>
        /// Overwrites only the first sizeof(T) bytes of arr and leaves the rest of the array as it
        /// was; the length is checked through BDebug.AssertHard before writing.
        /// </summary>
        public unsafe static void WriteUnmanagedIntoByteArray<T>(T value, byte[] arr) where T : unmanaged
        {
            int size = sizeof(T);
            BDebug.AssertHard(arr.Length >= size, "Writing the given value would exceed the size of the array");
            fixed (byte* dst = arr)
                *((T*)dst) = value;
        }

        /// <summary>
        /// Same write as the by-value overload, but the value is passed by reference so a large
        /// struct is not copied into the call.
        /// </summary>
        public unsafe static void WriteUnmanagedIntoByteArray<T>(ref T value, byte[] arr) where T : unmanaged
        {
            int size = sizeof(T);
            BDebug.AssertHard(arr.Length >= size, "Writing the given value would exceed the size of the array");
            fixed (byte* dst = arr)
                *((T*)dst) = value;
        }

        #region SERIALIZE
        /// <summary>
        /// A byte goes in as one list element. This is how one-byte prefixes such as
        /// SMALL_COLLECTION_NULL_TOKEN are written.
        /// </summary>
        public static void SerializeUnmanagedAndAppend(this NativeList<byte> dst, byte thing) => dst.Add(ref thing);
        /// <summary>
        /// Appends the raw bytes of any unmanaged value. Every prefix and scalar write in the
        /// Append methods goes through this, so a literal -1 is an int and takes four bytes.
        /// </summary>
        public static void SerializeUnmanagedAndAppend<T>(this NativeList<byte> dst, T thing) where T : unmanaged
            => dst.AddAsBytes(thing);
        public static void SerializeUnmanagedAndAppend<T>(this NativeList<byte> dst, ref T thing) where T : unmanaged
            => dst.AddAsBytes(ref thing);
        /// <summary>
        /// Layout: an int element count, then Length * sizeof(T) bytes copied straight from the
        /// array's buffer. Three floats take 4 + 12 = 16 bytes, and an empty array writes only the
        /// 0 prefix. The NativeArray and NativeList DeserializeAndAdvance overloads and
        /// DeserializeAppendAndAdvance into a NativeList read this layout.
        /// </summary>
        public unsafe static void SerializeAndAppend<T>(NativeList<byte> dst, NativeArray<T> arrOfThings) where T : unmanaged
        {
            SerializeUnmanagedAndAppend(dst, arrOfThings.Length);
            int size = sizeof(T) * arrOfThings.Length;
            var arrPtr = arrOfThings.GetUnsafeReadOnlyPtr();
            dst.AddRange(arrPtr, size);
        }
        /// <summary>
        /// Writes FullLength and ActiveLength as two ints, then every element up to FullLength,
        /// including those past ActiveLength, so the NativeGreedyList DeserializeAndAdvance
        /// overload can rebuild both lengths.
        /// </summary>
        public unsafe static void SerializeAndAppend<T>(NativeList<byte> dst, NativeGreedyList<T> arrOfThings) where T : unmanaged
        {
            SerializeUnmanagedAndAppend(dst, arrOfThings.FullLength);
            SerializeUnmanagedAndAppend(dst, arrOfThings.ActiveLength);

            int size = sizeof(T) * arrOfThings.FullLength;
            var arrPtr = arrOfThings.GetUnsafePtr();
            dst.AddRange(arrPtr, size);
        }
        /// <summary>
        /// Produces the same two-int layout as the whole-list overload, but for a window of count
        /// elements starting at element start, so the same deserializer reads it.
        /// </summary>
        public unsafe static void SerializeAndAppend<T>(NativeList<byte> dst, NativeGreedyList<T> arrOfThings, int start, int count, bool makeActiveEqualCount = true) where T : unmanaged
        {
            // The window is bounded by FullLength, not ActiveLength, so it may include inactive
            // elements.
            if ((start + count) > arrOfThings.FullLength)
            {
                throw new System.Exception("range extends outside the bounds of the source NativeGreedyList");
            }
            SerializeUnmanagedAndAppend(dst, count);

            // With makeActiveEqualCount false, the stored active length is the part of the window
            // that lies inside the active region. With ActiveLength 10, start 8 and count 5 it is
            // clamp(2, 0, 5) = 2; with start 12 the negative difference clamps to 0.
            int activeLength = makeActiveEqualCount ? count : math.clamp(arrOfThings.ActiveLength - start, 0, count);
            SerializeUnmanagedAndAppend(dst, activeLength);

            int size = sizeof(T) * count;
            // Pointer arithmetic on T* moves by whole elements, so start is an element index, not
            // a byte offset.
            var arrPtr = (T*)arrOfThings.GetUnsafePtr() + start;
            dst.AddRange(arrPtr, size);
        }
        /// <summary>
        /// Writes only the list's current elements, in the NativeArray layout; capacity is not
        /// recorded.
        /// </summary>
        public static void SerializeAndAppend<T>(NativeList<byte> dst, NativeList<T> listOfThings) where T : unmanaged
            => SerializeAndAppend(dst, listOfThings.AsArray());

        /// <summary>
        /// Managed-array form of the int-prefixed layout: null becomes the int -1, otherwise the
        /// length and the pinned array's bytes follow. DeserializeAndAdvanceManagedArrayOfUnmanaged
        /// reads it back.
        /// </summary>
        public unsafe static void SerializeAndAppendManagedArrayOfUnmanaged<T>(NativeList<byte> dst, T[] arrOfThings) where T : unmanaged
        {
            if (arrOfThings is null)
            {
                SerializeUnmanagedAndAppend(dst, -1);
                return;
            }
            SerializeUnmanagedAndAppend(dst, arrOfThings.Length);
            int size = sizeof(T) * arrOfThings.Length;
            fixed (T* src = arrOfThings)
                dst.AddRange(src, size);
        }
        /// <summary>
        /// A null array becomes a single SMALL_COLLECTION_NULL_TOKEN byte. Anything else goes
        /// through the span overload, which enforces maxLength and writes a one-byte length.
        /// </summary>
        public unsafe static void SerializeAndAppendSmallManagedArrayOfUnmanaged<T>(NativeList<byte> dst, T[] arrOfThings, byte maxLength) where T : unmanaged
        {
            if (arrOfThings is null)
            {
                SerializeUnmanagedAndAppend(dst, (byte)SMALL_COLLECTION_NULL_TOKEN);
                return;
            }
            System.ReadOnlySpan<T> span = new System.ReadOnlySpan<T>(arrOfThings);
            SerializeAndAppendSmallCollection(dst, span, maxLength);
        }
        /// <summary>
        /// A NativeList that was never created is encoded as null. Otherwise its elements are
        /// viewed as a span over the native buffer, without copying, and written by the span
        /// overload.
        /// </summary>
        public unsafe static void SerializeAndAppendSmallCollection<T>(NativeList<byte> dst, NativeList<T> src, byte maxLength) where T : unmanaged
        {
            if (!src.IsCreated)
            {
                SerializeUnmanagedAndAppend(dst, (byte)SMALL_COLLECTION_NULL_TOKEN);
                return;
            }
            System.ReadOnlySpan<T> span = src.AsArray().AsUnsafeReadOnlySpan();
            SerializeAndAppendSmallCollection(dst, span, maxLength);
        }
        /// <summary>
        /// Small layout: one length byte, then the raw elements. A span equal to default is encoded
        /// as the null token.
        /// </summary>
        public unsafe static void SerializeAndAppendSmallCollection<T>(NativeList<byte> dst, System.ReadOnlySpan<T> src, byte maxLength) where T : unmanaged
        {
            if (src == default)
            {
                SerializeUnmanagedAndAppend(dst, (byte)SMALL_COLLECTION_NULL_TOKEN);
                return;
            }
            // 255 is refused as a limit because a length byte of 255 would be read back as null.
            if (maxLength == SMALL_COLLECTION_NULL_TOKEN)
                throw new System.Exception("SerializeSmallCollection: invalid maxLength " + maxLength + ", must be >= 0 and < " + SMALL_COLLECTION_NULL_TOKEN);
            // maxLength counts elements, not bytes: with maxLength 10, ten ints are accepted and
            // take 1 + 40 bytes.
            if (src.Length > maxLength)
            {
                throw new System.Exception("SerializeAndAppendSmallManagedArrayOfUnmanaged: array has length of " + src.Length + " however maxLength is " + maxLength);
            }
            SerializeUnmanagedAndAppend(dst, (byte)src.Length);
            int size = sizeof(T) * src.Length;
            // Pins the span's first element so its contiguous block can be appended in one copy.
            fixed (T* srcPtr = &src.GetPinnableReference())
                dst.AddRange(srcPtr, size);
        }
        /// <summary>
        /// Same int-prefixed layout as the array overloads, with null as -1. The elements of the
        /// List are appended one by one through AddAsBytes instead of in one block copy.
        /// </summary>
        public unsafe static void SerializeAndAppendMangedListOfUnmanaged<T>(NativeList<byte> dst, System.Collections.Generic.List<T> arrOfThings) where T : unmanaged
        {
            if (arrOfThings is null)
            {
                SerializeUnmanagedAndAppend(dst, -1);
                return;
            }
            var len = arrOfThings.Count;
            SerializeUnmanagedAndAppend(dst, len);
            int newByteSize = sizeof(T) * arrOfThings.Count;
            // dst.Length already includes the count just written, so this capacity is exactly the
            // final size and the loop never grows the list again. math.max keeps any larger
            // capacity that is already there.
            dst.Capacity = math.max(dst.Capacity, dst.Length + newByteSize);
            for (int i = 0; i < len; i++)
            {
                dst.AddAsBytes(arrOfThings[i]);
            }
        }
        /// <summary>
        /// Gets the BList's buffer and element count through GetBufferUnsafe and copies only the
        /// first len elements in one block. The output has the same layout as the List&lt;T&gt;
        /// overload, so either list type can read it.
        /// </summary>
        public unsafe static void SerializeAndAppendMangedListOfUnmanaged<T>(NativeList<byte> dst, Bounce.ManagedCollections.BList<T> arrOfThings) where T : unmanaged
        {
            if (arrOfThings is null)
            {
                SerializeUnmanagedAndAppend(dst, -1);
                return;
            }
            var buffer = arrOfThings.GetBufferUnsafe(out int len);
            SerializeUnmanagedAndAppend(dst, len);
            int size = sizeof(T) * len;
            fixed (T* src = buffer)
                dst.AddRange(src, size);
        }
        /// <summary>
        /// Writes a ushort UTF-8 byte count followed by the encoded bytes, with no terminator; null
        /// is the ushort 0xFFFF. The prefix counts bytes, not chars, so 100 chars that each encode
        /// to two bytes need 200. DeserializeAndAdvance with an out string reads it.
        /// </summary>
        public unsafe static void SerializeAndAppend(this NativeList<byte> dst, string str)
        {
            // https://docs.microsoft.com/en-us/dotnet/api/system.string.copyto?redirectedfrom=MSDN&view=net-5.0#System_String_CopyTo_System_Int32_System_Char___System_Int32_System_Int32_
            if (str is null)
            {
                SerializeUnmanagedAndAppend(dst, (ushort)0xFFFF);
                return;
            }
            fixed (char* src = str)
            {
                // Measuring first lets the prefix be written before the payload and the list be
                // grown by exactly the payload size.
                int byteCount = System.Text.Encoding.UTF8.GetByteCount(src, str.Length);
                // 0xFFFF itself is excluded because it marks null, so the largest accepted payload
                // is 65534 bytes.
                if (!(byteCount < 0xFFFF))
                    throw new System.Exception("String too long to use with SerializeAndAppend.\nThe max string size allowed is 65kb. Byte length = " + byteCount);
                SerializeUnmanagedAndAppend(dst, (ushort)byteCount);
                var prevLength = dst.Length;
                // The list grows without zeroing because GetBytes overwrites every new byte. The
                // pointer is taken after the resize, since growing may move the buffer.
                dst.ResizeUninitialized(prevLength + byteCount);
                var theDest = (byte*)dst.GetUnsafePtr() + prevLength;
                System.Text.Encoding.UTF8.GetBytes(src, str.Length, theDest, byteCount);
            }
        }
        /// <summary>
        /// Serializes at most <paramref name="limit"/> characters of the string.
        /// </summary>
        /// <param name="str">the string</param>
        /// <param name="limit">how many characters of the string we will use, at most. If limit is 5 and the string length is 10, only the first five characters will be in the result</param>
        public unsafe static void SerializeAndAppend(this NativeList<byte> dst, string str, int limit)
        {
            // https://docs.microsoft.com/en-us/dotnet/api/system.string.copyto?redirectedfrom=MSDN&view=net-5.0#System_String_CopyTo_System_Int32_System_Char___System_Int32_System_Int32_
            if (str is null)
            {
                SerializeUnmanagedAndAppend(dst, (ushort)0xFFFF);
                return;
            }
            // limit and str.Length count UTF-16 chars, so the byte count written below can exceed
            // limit: five chars that each encode to two bytes give 10 bytes.
            int strLength = math.min(limit, str.Length);
            fixed (char* src = str)
            {
                int byteCount = System.Text.Encoding.UTF8.GetByteCount(src, strLength);
                if (!(byteCount < 0xFFFF))
                    throw new System.Exception("String too long to use with SerializeAndAppend.\nThe max string size allowed is 65kb. Byte length = " + byteCount);
                // Apart from how much of the string is encoded, the output matches the unlimited
                // overload, so the same reader decodes it.
                SerializeUnmanagedAndAppend(dst, (ushort)byteCount);
                var prevLength = dst.Length;
                dst.ResizeUninitialized(prevLength + byteCount);
                var theDest = (byte*)dst.GetUnsafePtr() + prevLength;
                System.Text.Encoding.UTF8.GetBytes(src, strLength, theDest, byteCount);
            }
        }



        /// <summary>
        /// This has an option to cut the string short so that it cannot be longer than maxLength
        /// </summary>
        public unsafe static void SerializeSmallAndAppend(NativeList<byte> dst, string str, byte maxLength)
        {
            // https://docs.microsoft.com/en-us/dotnet/api/system.string.copyto?redirectedfrom=MSDN&view=net-5.0#System_String_CopyTo_System_Int32_System_Char___System_Int32_System_Int32_
            if (maxLength == SMALL_COLLECTION_NULL_TOKEN)
                throw new System.Exception("SerializeSmallAndAppend: maxLength must be >=0 and < " + SMALL_COLLECTION_NULL_TOKEN);
            // maxLength is checked first, so an invalid maxLength throws even when the string is
            // null. A null string becomes one SMALL_COLLECTION_NULL_TOKEN byte.
            if (str is null)
            {
                SerializeUnmanagedAndAppend(dst, (byte)SMALL_COLLECTION_NULL_TOKEN);
                return;
            }

            // maxLength is a byte budget. Each char encodes to at least one UTF-8 byte, so capping
            // the char count at maxLength is a safe first cut before the trimming loop.
            int strLength = math.min(maxLength, str.Length);
            fixed (char* src = str)
            {
                int byteCount = System.Text.Encoding.UTF8.GetByteCount(src, strLength);
                // Each pass drops one char, and a second if the new last char is a high surrogate,
                // so a surrogate pair is never split. With maxLength 4 and "ab€" (1 + 1 + 3 = 5
                // bytes), one pass drops '€' and leaves 2 bytes.
                while (byteCount > maxLength)
                {
                    strLength--;
                    if (strLength > 0 && char.IsHighSurrogate(src[strLength - 1]))
                        strLength--;
                    byteCount = System.Text.Encoding.UTF8.GetByteCount(src, strLength);
                }
                if (byteCount >= SMALL_COLLECTION_NULL_TOKEN)
                    throw new System.Exception("String too long to use with SerializeAndAppend.\nThe max string size allowed is 255b. Byte length = " + byteCount);
                // The prefix is the trimmed byte count, at most maxLength, so a reader given the
                // same maxLength accepts it.
                SerializeUnmanagedAndAppend(dst, (byte)byteCount);
                var prevLength = dst.Length;
                dst.ResizeUninitialized(prevLength + byteCount);
                var theDest = (byte*)dst.GetUnsafePtr() + prevLength;
                System.Text.Encoding.UTF8.GetBytes(src, strLength, theDest, byteCount);
            }
        }
        /// <summary>
        /// No count is written up front. An int placeholder is reserved, elements are appended
        /// while the set is enumerated, and the counted total is then written over the placeholder,
        /// so the prefix always matches what was written. A set that was never created writes -1.
        /// </summary>
        public static void SerializeAndAppend<V>(NativeList<byte> dst, NativeParallelHashSet<V> set) where V : unmanaged, System.IEquatable<V>
        {
            if (!set.IsCreated)
            {
                SerializeUnmanagedAndAppend(dst, -1);
                return;
            }

            // Reserving before the first element puts the placeholder directly in front of the
            // elements, where the int-prefixed readers expect the count.
            var lengthRes = ReserveSpaceForSerialize<int>(dst);
            var enumerator = set.GetEnumerator();
            int len = 0;
            while (enumerator.MoveNext())
            {
                SerializeUnmanagedAndAppend(dst, enumerator.Current);
                len++;
            }
            lengthRes.SetValue(len);
        }
        /// <summary>
        /// Layout: an int entry count, then each key's bytes immediately followed by its value's
        /// bytes, in enumeration order. DeserializeAndAdvanceManagedDictOfUnmanaged and its append
        /// variant read it.
        /// </summary>
        public static void SerializeAndAppendManagedDictOfUnmanaged<K, V>(NativeList<byte> dst, System.Collections.Generic.Dictionary<K, V> dict)
            where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            if (dict is null)
            {
                SerializeUnmanagedAndAppend(dst, -1);
                return;
            }

            SerializeUnmanagedAndAppend(dst, dict.Count);
            var enr = dict.GetEnumerator();
            while (enr.MoveNext())
            {
                var (k, v) = enr.Current;

                SerializeUnmanagedAndAppend(dst, k);
                SerializeUnmanagedAndAppend(dst, v);
            }
        }
        /// <summary>
        /// Each value is a nested int-prefixed NativeArray record after its key, so entries vary in
        /// size and can only be read in sequence.
        /// </summary>
        public static void SerializeAndAppendManagedDictOfNative<K, V>(NativeList<byte> dst, System.Collections.Generic.Dictionary<K, NativeArray<V>> dict)
            where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            if (dict is null)
            {
                SerializeUnmanagedAndAppend(dst, -1);
                return;
            }

            SerializeUnmanagedAndAppend(dst, dict.Count);
            var enr = dict.GetEnumerator();
            while (enr.MoveNext())
            {
                var (k, v) = enr.Current;

                SerializeUnmanagedAndAppend(dst, k);
                SerializeAndAppend(dst, v);
            }
        }
        /// <summary>
        /// NativeList values use the NativeArray layout, so this output can be read as a dictionary
        /// of either NativeArray or NativeList values.
        /// </summary>
        public static void SerializeAndAppendManagedDictOfNative<K, V>(NativeList<byte> dst, System.Collections.Generic.Dictionary<K, NativeList<V>> dict)
            where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            if (dict is null)
            {
                SerializeUnmanagedAndAppend(dst, -1);
                return;
            }

            SerializeUnmanagedAndAppend(dst, dict.Count);
            var enr = dict.GetEnumerator();
            while (enr.MoveNext())
            {
                var (k, v) = enr.Current;

                SerializeUnmanagedAndAppend(dst, k);
                SerializeAndAppend(dst, v);
            }
        }
        /// <summary>
        /// Throws if the enumerator yields a different number of entries than the Count taken
        /// before the loop. Bytes appended before the throw stay in dst.
        /// </summary>
        public static void SerializeAndAppendManagedDictOfNative<K0, K1, V>(NativeList<byte> dst, System.Collections.Generic.Dictionary<K0, NativeHashMap<K1, V>> dict)
            where K0 : unmanaged, System.IEquatable<K0> where K1 : unmanaged, System.IEquatable<K1> where V : unmanaged
        {
            if (dict is null)
            {
                SerializeUnmanagedAndAppend(dst, -1);
                return;
            }
            var lenCheck = dict.Count;
            SerializeUnmanagedAndAppend(dst, lenCheck);
            var enr = dict.GetEnumerator();
            int iterations = 0;
            while (enr.MoveNext())
            {
                var (k, v) = enr.Current;
                SerializeUnmanagedAndAppend(dst, k);
                // Each nested map uses the NativeHashMap overload: -1 if it was never created,
                // otherwise its count and key/value pairs.
                SerializeAndAppend(dst, v);
                iterations++;
            }
            if (iterations != lenCheck)
            {
                throw new System.Exception(string.Format("Enumerator stepped {0} times but lenth was {1}", iterations, lenCheck));
            }
        }

        /// <summary>
        /// Uses the same reserve-then-patch count as the set overload, with each key written before
        /// its value.
        /// </summary>
        public static void SerializeAndAppend<K, V>(NativeList<byte> dst, NativeParallelHashMap<K, V> map) where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            if (!map.IsCreated)
            {
                SerializeUnmanagedAndAppend(dst, -1);
                return;
            }

            var lengthRes = ReserveSpaceForSerialize<int>(dst);
            var enumerator = map.GetEnumerator();
            int len = 0;
            while (enumerator.MoveNext())
            {
                var (k, v) = enumerator.Current;
                SerializeUnmanagedAndAppend(dst, k);
                SerializeUnmanagedAndAppend(dst, v);
                len++;
            }
            lengthRes.SetValue(len);
        }

        /// <summary>
        /// Here the count comes from Count() before enumeration and is not patched afterwards.
        /// </summary>
        public static void SerializeAndAppend<K, V>(NativeList<byte> dst, NativeHashMap<K, V> map) where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            if (!map.IsCreated)
            {
                SerializeUnmanagedAndAppend(dst, -1);
                return;
            }

            SerializeUnmanagedAndAppend(dst, map.Count());
            foreach (var (k, v) in map)
            {
                SerializeUnmanagedAndAppend(dst, k);
                SerializeUnmanagedAndAppend(dst, v);
            }
        }

        /// <summary>
        /// Appends sizeof(T) zero bytes as a placeholder and returns a ReservedSpace holding dst
        /// and the placeholder's starting offset, so SetValue can fill in the real value later,
        /// after more data has been appended.
        /// </summary>
        public static ReservedSpace<T> ReserveSpaceForSerialize<T>(NativeList<byte> dst)
            where T : unmanaged
        {
            // The length before the append is the byte offset of the placeholder's first byte.
            var thePos = dst.Length;
            SerializeUnmanagedAndAppend(dst, default(T));
            return new ReservedSpace<T>(dst, thePos);
        }
        #endregion
        #region <ADVANCE>
        /// <summary>
        /// Writes at byteOffset in a preallocated array, then moves byteOffset past the bytes
        /// written, so consecutive calls pack values back to back: an int then a ushort from offset
        /// 0 leaves the offset at 6. The caller sizes the array beforehand, and each write's end is
        /// checked with BDebug.AssertHard.
        /// </summary>
        public unsafe static void SerializeUnmanagedAndAdvance<T>(NativeArray<byte> dst, ref int byteOffset, T thing) where T : unmanaged
        {
            int size = sizeof(T);
            BDebug.AssertHard(byteOffset + size <= dst.Length, "Value would exceed the size of the NativeArray");
            var toPtr = (byte*)dst.GetUnsafePtr() + byteOffset;
            *((T*)toPtr) = thing;

            byteOffset += size;
        }
        /// <summary>
        /// Same int-prefixed layout as the NativeList&lt;byte&gt; Append overload, so the output of
        /// either writer is read by the same Deserialize method.
        /// </summary>
        public unsafe static void SerializeAndAdvance<T>(NativeArray<byte> dst, ref int byteOffset, NativeArray<T> arrOfThings) where T : unmanaged
        {
            // The prefix is written first, so the room check below is made after the four prefix
            // bytes.
            SerializeUnmanagedAndAdvance(dst, ref byteOffset, arrOfThings.Length);
            int size = sizeof(T) * arrOfThings.Length;
            BDebug.AssertHard(byteOffset + size <= dst.Length, "given NativeArray would exceed the size of the NativeArray");
            var toPtr = (byte*)dst.GetUnsafePtr() + byteOffset;
            var fromPtr = arrOfThings.GetUnsafeReadOnlyPtr();
            Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(toPtr, fromPtr, size);
            byteOffset += size;
        }
        /// <summary>
        /// Writes the same FullLength, ActiveLength and full-element layout as the appending
        /// NativeGreedyList overload.
        /// </summary>
        public unsafe static void SerializeAndAdvance<T>(NativeArray<byte> dst, ref int byteOffset, NativeGreedyList<T> arrOfThings) where T : unmanaged
        {
            SerializeUnmanagedAndAdvance(dst, ref byteOffset, arrOfThings.FullLength);
            SerializeUnmanagedAndAdvance(dst, ref byteOffset, arrOfThings.ActiveLength);

            int size = sizeof(T) * arrOfThings.FullLength;
            BDebug.AssertHard(byteOffset + size <= dst.Length, "given NativeGreedyList would exceed the size of the NativeArray");
            var toPtr = (byte*)dst.GetUnsafePtr() + byteOffset;
            var fromPtr = arrOfThings.GetUnsafePtr();
            Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(toPtr, fromPtr, size);

            byteOffset += size;
        }
        /// <summary>
        /// Writes the list's current elements in the NativeArray layout.
        /// </summary>
        public static void SerializeAndAdvance<T>(NativeArray<byte> dst, ref int byteOffset, NativeList<T> listOfThings) where T : unmanaged
            => SerializeAndAdvance(dst, ref byteOffset, listOfThings.AsArray());
        /// <summary>
        /// Null becomes the int -1, matching the managed-array Append overload and
        /// DeserializeAndAdvanceManagedArrayOfUnmanaged.
        /// </summary>
        public unsafe static void SerializeAndAdvance<T>(NativeArray<byte> dst, ref int byteOffset, T[] arrOfThings) where T : unmanaged
        {
            if (arrOfThings is null)
            {
                SerializeUnmanagedAndAdvance(dst, ref byteOffset, -1);
                return;
            }
            SerializeUnmanagedAndAdvance(dst, ref byteOffset, arrOfThings.Length);
            int size = sizeof(T) * arrOfThings.Length;
            BDebug.AssertHard(byteOffset + size <= dst.Length, "given array would exceed the size of the NativeArray");
            fixed (T* src = arrOfThings)
            {
                var toPtr = (byte*)dst.GetUnsafePtr() + byteOffset;
                var fromPtr = (byte*)src;
                Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(toPtr, fromPtr, size);
            }
            byteOffset += size;
        }
        /// <summary>
        /// Same ushort-prefixed UTF-8 layout as the appending string overload, with 0xFFFF for
        /// null.
        /// </summary>
        public unsafe static void SerializeAndAdvance(NativeArray<byte> dst, ref int byteOffset, string str)
        {
            // https://docs.microsoft.com/en-us/dotnet/api/system.string.copyto?redirectedfrom=MSDN&view=net-5.0#System_String_CopyTo_System_Int32_System_Char___System_Int32_System_Int32_
            if (str is null)
            {
                SerializeUnmanagedAndAdvance(dst, ref byteOffset, (ushort)0xFFFF);
                return;
            }
            fixed (char* src = str)
            {
                int byteCount = System.Text.Encoding.UTF8.GetByteCount(src, str.Length);
                if (!(byteCount < 0xFFFF))
                    throw new System.Exception("String too long to use with SerializeAndAdvance.\nThe max string size allowed is 65kb. Byte length = " + byteCount);
                SerializeUnmanagedAndAdvance(dst, ref byteOffset, (ushort)byteCount);
                // Encodes straight into the destination just after the two-byte prefix, then moves
                // the offset by the encoded length.
                var destPtr = (byte*)dst.GetUnsafePtr() + byteOffset;
                System.Text.Encoding.UTF8.GetBytes(src, str.Length, destPtr, byteCount);
                byteOffset += byteCount;
            }
        }
        #endregion
        #region <DESERIALIZE>
        /// <summary>
        /// Reads sizeof(T) bytes at byteOffset as a T and moves past them. Every reader below uses
        /// it for its prefixes and scalar elements, so reading an int where a ushort was written
        /// shifts every later read.
        /// </summary>
        public unsafe static void DeserializeUnmanagedAndAdvance<T>(this NativeArray<byte> src, ref int byteOffset, out T thing) where T : unmanaged
        {
            int size = sizeof(T);
            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");

            var fromPtr = (byte*)src.GetUnsafePtr() + byteOffset;
            thing = *((T*)fromPtr);
            byteOffset += size;
        }
        /// <summary>
        /// Reads an int count and copies that many elements into a newly allocated NativeArray,
        /// which the caller owns and must dispose. It is left uninitialized because the MemCpy
        /// overwrites all of it.
        /// </summary>
        public unsafe static void DeserializeAndAdvance<T>(NativeArray<byte> src, ref int byteOffset, out NativeArray<T> arrOfThings, Allocator allocator = Allocator.Persistent) where T : unmanaged
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out int theLength);
            int size = sizeof(T) * theLength;

            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");

            arrOfThings = new NativeArray<T>(theLength, allocator, NativeArrayOptions.UninitializedMemory);
            var fromPtr = ((byte*)src.GetUnsafePtr()) + byteOffset;
            var toPtr = arrOfThings.GetUnsafePtr();
            Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(toPtr, fromPtr, size);
            byteOffset += size;
        }
        /// <summary>
        /// Reads both lengths, builds the list with them, and copies all FullLength elements into
        /// the full backing range that FullAsArray exposes, so the inactive tail is restored as
        /// well.
        /// </summary>
        public unsafe static void DeserializeAndAdvance<T>(NativeArray<byte> src, ref int byteOffset, out NativeGreedyList<T> listOfThings, Allocator allocator = Allocator.Persistent) where T : unmanaged
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out int theFullLength);
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out int theActiveLength);
            int size = sizeof(T) * theFullLength;

            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");
            NativeGreedyList<T> result = new NativeGreedyList<T>(theFullLength, theActiveLength, allocator);
            var fromPtr = ((byte*)src.GetUnsafePtr()) + byteOffset;
            var toPtr = result.FullAsArray().GetUnsafePtr();
            Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(toPtr, fromPtr, size);
            byteOffset += size;
            listOfThings = result;
        }
        /// <summary>
        /// Appends the deserialized items to the end of the given list.
        /// </summary>
        public unsafe static void DeserializeAppendAndAdvance<T>(NativeArray<byte> src, ref int byteOffset, NativeGreedyList<T> listOfThings) where T : unmanaged
        {
            // The active length is read to step over its four bytes; all FullLength elements are
            // then appended.
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out int theFullLength);
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out int theActiveLength);
            int size = sizeof(T) * theFullLength;

            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");

            var fromPtr = ((byte*)src.GetUnsafePtr()) + byteOffset;
            listOfThings.AddRange(fromPtr, theFullLength);
            byteOffset += size;
        }
        /// <summary>
        /// Appends the stored elements after the list's existing ones; the list must already be
        /// created.
        /// </summary>
        public unsafe static void DeserializeAppendAndAdvance<T>(NativeArray<byte> src, ref int byteOffset, NativeList<T> listOfThings) where T : unmanaged
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out int theLength);
            int size = sizeof(T) * theLength;

            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");

            var fromPtr = ((byte*)src.GetUnsafePtr()) + byteOffset;
            listOfThings.AddRange(fromPtr, theLength);
            byteOffset += size;
        }
        /// <summary>
        /// A -1 prefix leaves the list unchanged. Otherwise the elements are read one at a time
        /// through a typed pointer that walks the source bytes, and the offset moves past them in
        /// one step at the end.
        /// </summary>
        public unsafe static void DeserializeAppendAndAdvance<T>(NativeArray<byte> src, ref int byteOffset, System.Collections.Generic.List<T> listOfThings) where T : unmanaged
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out int theLength);
            if (theLength == -1) return;
            int size = sizeof(T) * theLength;

            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");

            var fromPtr = ((byte*)src.GetUnsafePtr()) + byteOffset;
            var f = (T*)fromPtr;
            for (int i = 0; i < theLength; ++i)
            {
                listOfThings.Add(*f++);
            }
            byteOffset += size;
        }
        /// <summary>
        /// Same element-by-element append as the List&lt;T&gt; overload, with -1 also leaving the
        /// BList unchanged.
        /// </summary>
        public unsafe static void DeserializeAppendAndAdvance<T>(NativeArray<byte> src, ref int byteOffset, Bounce.ManagedCollections.BList<T> listOfThings) where T : unmanaged
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out int theLength);
            if (theLength == -1) return;
            int size = sizeof(T) * theLength;

            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");

            var fromPtr = ((byte*)src.GetUnsafePtr()) + byteOffset;
            var f = (T*)fromPtr;
            for (int i = 0; i < theLength; ++i)
            {
                listOfThings.Add(*f++);
            }
            byteOffset += size;
        }

        /// <summary>
        /// Adds the stored entries to an existing dictionary. Dictionary.Add throws on a key that
        /// is already present, and byteOffset is then left inside the record.
        /// </summary>
        public static void DeserializeAppendAndAdvanceManagedDictOfUnmanaged<K, V>(NativeArray<byte> data, ref int byteOffset, System.Collections.Generic.Dictionary<K, V> dict)
            where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1) return;

            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K k);
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out V v);
                dict.Add(k, v);
            }
        }
        /// <summary>
        /// Each value is a new NativeArray from allocator, so the dictionary ends up holding native
        /// memory that its owner must dispose.
        /// </summary>
        public static void DeserializeAppendAndAdvanceManagedDictOfNative<K, V>(NativeArray<byte> data, ref int byteOffset, System.Collections.Generic.Dictionary<K, NativeArray<V>> dict, Allocator allocator = Allocator.Persistent)
            where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1) return;

            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K k);
                DeserializeAndAdvance(data, ref byteOffset, out NativeArray<V> v, allocator);
                dict.Add(k, v);
            }
        }
        /// <summary>
        /// Values are new NativeLists from allocator and read the same layout as NativeArray
        /// values.
        /// </summary>
        public static void DeserializeAppendAndAdvanceManagedDictOfNative<K, V>(NativeArray<byte> data, ref int byteOffset, System.Collections.Generic.Dictionary<K, NativeList<V>> dict, Allocator allocator = Allocator.Persistent)
            where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1) return;

            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K k);
                DeserializeAndAdvance(data, ref byteOffset, out NativeList<V> v, allocator);
                dict.Add(k, v);
            }
        }
        /// <summary>
        /// Each value is a new NativeHashMap from allocator, read by the NativeHashMap overload of
        /// DeserializeAndAdvance.
        /// </summary>
        public static void DeserializeAppendAndAdvanceManagedDictOfNative<K0, K1, V>(NativeArray<byte> data, ref int byteOffset, System.Collections.Generic.Dictionary<K0, NativeHashMap<K1, V>> dict, Allocator allocator = Allocator.Persistent)
            where K0 : unmanaged, System.IEquatable<K0>
            where K1 : unmanaged, System.IEquatable<K1>
            where V : unmanaged
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                return;
            }

            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K0 k);
                DeserializeAndAdvance(data, ref byteOffset, out NativeHashMap<K1, V> v, allocator);
                dict.Add(k, v);
            }
        }
        /// <summary>
        /// Creates a list whose capacity and length both equal the stored count, then block-copies
        /// into its buffer. The list is resized to that count before copying, so AsArray covers
        /// every slot.
        /// </summary>
        public unsafe static void DeserializeAndAdvance<T>(NativeArray<byte> src, ref int byteOffset, out NativeList<T> listOfThings, Allocator allocator = Allocator.Persistent) where T : unmanaged
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out int theLength);
            int size = sizeof(T) * theLength;

            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");
            listOfThings = new NativeList<T>(theLength, allocator);
            listOfThings.ResizeUninitialized(theLength);
            var fromPtr = ((byte*)src.GetUnsafePtr()) + byteOffset;
            var toPtr = listOfThings.AsArray().GetUnsafePtr();
            Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(toPtr, fromPtr, size);

            byteOffset += size;
        }
        /// <summary>
        /// A -1 prefix gives a null array. Otherwise an array of exactly the stored length is
        /// filled by one pinned copy.
        /// </summary>
        public unsafe static void DeserializeAndAdvanceManagedArrayOfUnmanaged<T>(NativeArray<byte> src, ref int byteOffset, out T[] arrOfThings) where T : unmanaged
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out int theLength);
            if (theLength == -1)
            {
                arrOfThings = null;
                return;
            }
            int size = sizeof(T) * theLength;

            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");
            arrOfThings = new T[theLength];
            var fromPtr = ((byte*)src.GetUnsafePtr()) + byteOffset;
            fixed (T* toPtr = arrOfThings)
                Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(toPtr, fromPtr, size);
            byteOffset += size;
        }
        /// <summary>
        /// Reads a one-byte length; the token gives null, and a length above maxLength throws, so
        /// the reader must pass the writer's maxLength. A prefix of 3 with an 8-byte T consumes 1 +
        /// 24 bytes.
        /// </summary>
        public unsafe static void DeserializeAndAdvanceSmallManagedArrayOfUnmanaged<T>(NativeArray<byte> src, byte maxLength, ref int byteOffset, out T[] arrOfThings) where T : unmanaged
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out byte theLength);
            if (theLength == SMALL_COLLECTION_NULL_TOKEN)
            {
                arrOfThings = null;
                return;
            }
            if (theLength > maxLength)
                throw new System.Exception("DeserializeSmallAndAdvance: arr length was too high. Should have been <= " + maxLength + " instead length was " + theLength);
            int size = sizeof(T) * theLength;

            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");
            arrOfThings = new T[theLength];
            var fromPtr = ((byte*)src.GetUnsafePtr()) + byteOffset;
            fixed (T* toPtr = arrOfThings)
                Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(toPtr, fromPtr, size);
            byteOffset += size;
        }
        /// <summary>
        /// Appends the deserialized items to the end of dst by resizing it and copying into the new part.
        /// </summary>
        public unsafe static void DeserializeAndAppendSmallCollectionInto<T>(NativeArray<byte> src, byte maxLength, ref int byteOffset, NativeList<T> dst) where T : unmanaged
        {
            // A null token leaves dst unchanged, the same as an empty collection, so after this
            // call null and empty look alike.
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out byte theLength);
            if (theLength == SMALL_COLLECTION_NULL_TOKEN)
            {
                return;
            }
            if (theLength > maxLength)
                throw new System.Exception("DeserializeSmallAndAdvance: arr length was too high. Should have been <= " + maxLength + " instead length was " + theLength);
            int size = sizeof(T) * theLength;

            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");
            int start = dst.Length;
            // The new slots are zeroed, then overwritten. start was taken before the resize and
            // marks where the appended elements begin.
            dst.Resize(dst.Length + theLength, NativeArrayOptions.ClearMemory);
            var toPart = dst.AsArray().GetSubArray(start, theLength);
            var fromPtr = ((byte*)src.GetUnsafePtr()) + byteOffset;
            var toPtr = toPart.GetUnsafePtr();
            Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(toPtr, fromPtr, size);
            byteOffset += size;
        }
        /// <summary>
        /// A -1 prefix gives null. Otherwise a List with capacity for exactly the stored count is
        /// filled element by element.
        /// </summary>
        public unsafe static void DeserializeAndAdvanceManagedListOfUnmanaged<T>(NativeArray<byte> src, ref int byteOffset, out System.Collections.Generic.List<T> listOfThings) where T : unmanaged
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out int theLength);
            if (theLength == -1)
            {
                listOfThings = null;
                return;
            }
            int size = sizeof(T) * theLength;

            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");
            listOfThings = new System.Collections.Generic.List<T>(theLength);
            var fromPtr = ((byte*)src.GetUnsafePtr()) + byteOffset;
            var f = (T*)fromPtr;
            for (int i = 0; i < theLength; ++i)
            {
                listOfThings.Add(*f++);
            }
            byteOffset += size;
        }
        /// <summary>
        /// A -1 prefix gives null. The BList is resized to the stored count before its buffer is
        /// fetched, and the block copy writes into that buffer.
        /// </summary>
        public unsafe static void DeserializeAndAdvanceManagedListOfUnmanaged<T>(NativeArray<byte> src, ref int byteOffset, out Bounce.ManagedCollections.BList<T> listOfThings) where T : unmanaged
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out int theLength);
            if (theLength == -1)
            {
                listOfThings = null;
                return;
            }
            int size = sizeof(T) * theLength;

            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");
            listOfThings = new Bounce.ManagedCollections.BList<T>(theLength);
            listOfThings.Resize(theLength);
            var arr = listOfThings.GetBufferUnsafe(out var len);
            var fromPtr = ((byte*)src.GetUnsafePtr()) + byteOffset;
            fixed (T* toPtr = arr)
                Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(toPtr, fromPtr, size);
            byteOffset += size;
        }
        /// <summary>
        /// Reads the ushort byte count: 0xFFFF gives null, and any other value is decoded as that
        /// many UTF-8 bytes, so 0 gives an empty string.
        /// </summary>
        public unsafe static void DeserializeAndAdvance(NativeArray<byte> src, ref int byteOffset, out string str)
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out ushort size);
            if (size == 0xFFFF)
            {
                str = null;
                return;
            }
            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");
            var theHeadPtr = ((byte*)src.GetUnsafePtr() + byteOffset);
            str = System.Text.Encoding.UTF8.GetString(theHeadPtr, size);
            byteOffset += size;
        }
        /// <summary>
        /// A one-byte prefix equal to the token gives null, and a byte count above maxLength throws
        /// before any decoding.
        /// </summary>
        public unsafe static void DeserializeSmallAndAdvance(NativeArray<byte> src, byte maxLength, ref int byteOffset, out string str)
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out byte size);
            if (size == SMALL_COLLECTION_NULL_TOKEN)
            {
                str = null;
                return;
            }
            if (size > maxLength)
                throw new System.Exception("DeserializeSmallAndAdvance: string byteCount was too high. Should have been <= " + size + " instead length was " + size);
            BDebug.AssertHard(byteOffset + size <= src.Length, "Trying to read past end of array");

            var theHeadPtr = ((byte*)src.GetUnsafePtr() + byteOffset);
            str = System.Text.Encoding.UTF8.GetString(theHeadPtr, size);
            byteOffset += size;
        }
        /// <summary>
        /// A -1 prefix gives a null dictionary. Otherwise a dictionary presized to the count is
        /// filled in stored order, and a repeated key in the data throws from Add.
        /// </summary>
        public static void DeserializeAndAdvanceManagedDictOfUnmanaged<K, V>(NativeArray<byte> data, ref int byteOffset, out System.Collections.Generic.Dictionary<K, V> dict)
            where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                dict = null;
                return;
            }

            dict = new System.Collections.Generic.Dictionary<K, V>(mayBeLength);
            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K k);
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out V v);
                dict.Add(k, v);
            }
        }
        /// <summary>
        /// Each value is a new NativeArray from allocator, owned by the returned dictionary's user.
        /// </summary>
        public static void DeserializeAndAdvanceManagedDictOfNative<K, V>(NativeArray<byte> data, ref int byteOffset, out System.Collections.Generic.Dictionary<K, NativeArray<V>> dict, Allocator allocator = Allocator.Persistent)
            where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                dict = null;
                return;
            }

            dict = new System.Collections.Generic.Dictionary<K, NativeArray<V>>(mayBeLength);
            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K k);
                DeserializeAndAdvance(data, ref byteOffset, out NativeArray<V> v, allocator);
                dict.Add(k, v);
            }
        }
        /// <summary>
        /// Values are new NativeLists from allocator, decoded from the NativeArray-shaped layout.
        /// </summary>
        public static void DeserializeAndAdvanceManagedDictOfNative<K, V>(NativeArray<byte> data, ref int byteOffset, out System.Collections.Generic.Dictionary<K, NativeList<V>> dict, Allocator allocator = Allocator.Persistent)
            where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                dict = null;
                return;
            }

            dict = new System.Collections.Generic.Dictionary<K, NativeList<V>>(mayBeLength);
            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K k);
                DeserializeAndAdvance(data, ref byteOffset, out NativeList<V> v, allocator);
                dict.Add(k, v);
            }
        }
        /// <summary>
        /// Each value is a new NativeHashMap from allocator; a nested -1 gives a default map that
        /// was never created.
        /// </summary>
        public static void DeserializeAndAdvanceManagedDictOfNative<K0, K1, V>(NativeArray<byte> data, ref int byteOffset, out System.Collections.Generic.Dictionary<K0, NativeHashMap<K1, V>> dict, Allocator allocator = Allocator.Persistent)
            where K0 : unmanaged, System.IEquatable<K0>
            where K1 : unmanaged, System.IEquatable<K1>
            where V : unmanaged
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                dict = null;
                return;
            }

            dict = new System.Collections.Generic.Dictionary<K0, NativeHashMap<K1, V>>(mayBeLength);
            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K0 k);
                DeserializeAndAdvance(data, ref byteOffset, out NativeHashMap<K1, V> v, allocator);
                dict.Add(k, v);
            }
        }
        /// <summary>
        /// Reads the NativeParallelHashMap layout and adds each key/value pair to the given map
        /// through Add.
        /// </summary>
        public static void DeserializeAppendAndAdvance<K, V>(NativeArray<byte> data, ref int byteOffset, NativeParallelHashMap<K, V> map)
                where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                map = default;
                return;
            }

            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K k);
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out V v);
                map.Add(k, v);
            }
        }
        /// <summary>
        /// Reads the NativeParallelHashSet layout and adds each stored element to the given set.
        /// </summary>
        public static void DeserializeAppendAndAdvance<V>(NativeArray<byte> data, ref int byteOffset, NativeParallelHashSet<V> set)
                where V : unmanaged, System.IEquatable<V>
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                set = default;
                return;
            }

            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out V v);
                set.Add(v);
            }
        }
        /// <summary>
        /// A -1 prefix gives a default, uncreated set. Otherwise a new set with capacity for the
        /// stored count receives each element.
        /// </summary>
        public static void DeserializeAndAdvance<V>(NativeArray<byte> data, ref int byteOffset, out NativeParallelHashSet<V> map, Allocator allocator = Allocator.Persistent)
            where V : unmanaged, System.IEquatable<V>
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                map = default;
                return;
            }
            map = new NativeParallelHashSet<V>(mayBeLength, allocator);
            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out V v);
                map.Add(v);
            }
        }
        /// <summary>
        /// A -1 prefix gives a default map. Otherwise a new map presized to the count receives the
        /// pairs in stored order.
        /// </summary>
        public static void DeserializeAndAdvance<K, V>(NativeArray<byte> data, ref int byteOffset, out NativeParallelHashMap<K, V> map, Allocator allocator = Allocator.Persistent)
            where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                map = default;
                return;
            }
            map = new NativeParallelHashMap<K, V>(mayBeLength, allocator);
            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K k);
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out V v);
                map.Add(k, v);
            }
        }

        /// <summary>
        /// Reads the NativeHashMap layout into a new map from allocator; a -1 prefix gives a
        /// default map that was never created.
        /// </summary>
        public static void DeserializeAndAdvance<K, V>(NativeArray<byte> data, ref int byteOffset, out NativeHashMap<K, V> map, Allocator allocator = Allocator.Persistent)
            where K : unmanaged, System.IEquatable<K> where V : unmanaged
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                map = default;
                return;
            }
            map = new NativeHashMap<K, V>(mayBeLength, allocator);
            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K k);
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out V v);
                map.Add(k, v);
            }
        }

        #endregion
        #region SafeDispose
        /// <summary>
        /// Each overload disposes only when IsCreated is true and then resets the container through
        /// the ref. A second call, or a call on a container that was never created, does nothing.
        /// </summary>
        public static void MaybeDisposeAndSetDefault<T>(ref NativeFixedStack<T> arr) where T : unmanaged
        {
            if (arr.IsCreated)
            {
                arr.Dispose();
                arr = default;
            }
        }
        /// <summary>
        /// Same pattern for a NativeReference.
        /// </summary>
        public static void MaybeDisposeAndSetDefault<T>(ref NativeReference<T> arr) where T : unmanaged
        {
            if (arr.IsCreated)
            {
                arr.Dispose();
                arr = default;
            }
        }
        /// <summary>
        /// NativeArray allows any struct element, so this overload uses the struct constraint
        /// instead of unmanaged.
        /// </summary>
        public static void MaybeDisposeAndSetDefault<T>(ref NativeArray<T> arr) where T : struct
        {
            if (arr.IsCreated)
            {
                arr.Dispose();
                arr = default;
            }
        }
        public static void MaybeDisposeAndSetDefault<T>(ref NativeList<T> arr) where T : unmanaged
        {
            if (arr.IsCreated)
            {
                arr.Dispose();
                arr = default;
            }
        }
        /// <summary>
        /// Hash-map overloads use struct constraints on key and value, with the key also IEquatable
        /// as the containers require.
        /// </summary>
        public static void MaybeDisposeAndSetDefault<K, V>(ref NativeParallelHashMap<K, V> arr) where K : struct, System.IEquatable<K> where V : struct
        {
            if (arr.IsCreated)
            {
                arr.Dispose();
                arr = default;
            }
        }
        public static void MaybeDisposeAndSetDefault<K, V>(ref NativeParallelMultiHashMap<K, V> arr) where K : struct, System.IEquatable<K> where V : struct
        {
            if (arr.IsCreated)
            {
                arr.Dispose();
                arr = default;
            }
        }
        public static void MaybeDisposeAndSetDefault<K>(ref NativeParallelHashSet<K> arr) where K : unmanaged, System.IEquatable<K>
        {
            if (arr.IsCreated)
            {
                arr.Dispose();
                arr = default;
            }
        }
        /// <summary>
        /// TransformAccessArray exposes isCreated in lower case, which is why it needs its own
        /// overload.
        /// </summary>
        public static void MaybeDisposeAndSetDefault(ref UnityEngine.Jobs.TransformAccessArray arr)
        {
            if (arr.isCreated)
            {
                arr.Dispose();
                arr = default;
            }
        }
        /// <summary>
        /// Same dispose-then-default pattern, applied to BSR.Root&lt;V&gt;.
        /// </summary>
        public static void MaybeDisposeAndSetDefault<V>(ref BSR.Root<V> root) where V : unmanaged
        {
            if (root.IsCreated)
            {
                root.Dispose();
                root = default;
            }
        }
        /// <summary>
        /// Same pattern for NativeSharedInt and, below, NativeSharedIntArray.
        /// </summary>
        public static void MaybeDisposeAndSetDefault(ref NativeSharedInt nativeSharedInt)
        {
            if (nativeSharedInt.IsCreated)
            {
                nativeSharedInt.Dispose();
                nativeSharedInt = default;
            }
        }
        public static void MaybeDisposeAndSetDefault(ref NativeSharedIntArray nativeSharedInt)
        {
            if (nativeSharedInt.IsCreated)
            {
                nativeSharedInt.Dispose();
                nativeSharedInt = default;
            }
        }
        /// <summary>
        /// Checks for null instead of IsCreated and always assigns default. For a struct T the null
        /// check is always true, so Dispose runs on every call.
        /// </summary>
        public static void MaybeDisposeAndSetDefault<T>(ref T thing) where T : System.IDisposable
        {
            if (thing != null)
                thing.Dispose();
            thing = default;
        }
        #endregion
        /// <summary>
        /// Allocates room for length elements of T, aligned for T, and returns the raw pointer. The
        /// memory is not cleared, and the caller must free it with UnsafeUtility.Free using the
        /// same allocator.
        /// </summary>
        public unsafe static T* MallocUnmanaged<T>(int length, Allocator allocator) where T : unmanaged
        {
            // The size is computed in long so a large product cannot wrap before the check below:
            // 600,000,000 four-byte elements give 2,400,000,000 bytes and are rejected.
            long num = sizeof(T) * (long)length;
            // Allocator.None and any allocator value ordered at or below it are rejected before
            // anything is allocated.
            if ((int)allocator <= (int)Allocator.None)
            {
                throw new System.ArgumentException("Allocator must be Temp, TempJob or Persistent", "allocator");
            }

            if (length < 0)
            {
                throw new System.ArgumentOutOfRangeException("length", "Length must be >= 0");
            }

            if (num > int.MaxValue)
            {
                throw new System.ArgumentOutOfRangeException("length", $"Length * sizeof(T) cannot exceed {int.MaxValue} bytes");
            }
            return (T*)UnsafeUtility.Malloc(num, UnsafeUtility.AlignOf<T>(), allocator);
        }
        /// <summary>
        /// Reads the stream to its end in 32 KB chunks and appends each one, keeping any bytes the
        /// list already held. A Read that returns 0 ends the loop.
        /// </summary>
        public static void StreamIntoNativeByteList(this System.IO.Stream stream, NativeList<byte> byteList)
        {
            byte[] buffer = new byte[32 * 1024]; // 32KB buffer

            int len;
            while ((len = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                byteList.AddRange(buffer, 0, len);
            }
        }
        /// <summary>
        /// Writes the array's bytes through a read-only span over its buffer, without copying to a
        /// managed array.
        /// </summary>
        public static void Write(this System.IO.Stream stream, NativeArray<byte> array) => stream.Write(array.AsUnsafeReadOnlySpan());
        /// <summary>
        /// Views the array's memory without copying; the span must not outlive the NativeArray it
        /// was built from.
        /// </summary>
        public unsafe static System.Span<T> AsUnsafeSpan<T>(this NativeArray<T> array) where T : struct
            => new System.Span<T>(array.GetUnsafeReadOnlyPtr(), array.Length);
        /// <summary>
        /// Read-only counterpart, used by Write and by the NativeList small-collection serializer.
        /// </summary>
        public unsafe static System.ReadOnlySpan<T> AsUnsafeReadOnlySpan<T>(this NativeArray<T> array) where T : struct
            => new System.ReadOnlySpan<T>(array.GetUnsafeReadOnlyPtr(), array.Length);
        /// <summary>
        /// Holds the GC handle returned by pinning a managed array; Dispose releases the pin. As a
        /// ref struct it cannot leave the stack, which keeps the pin's lifetime tied to a single
        /// scope, such as a using block.
        /// </summary>
        public readonly ref struct LocalGcHandle
        {
            readonly ulong _gcHandle;
            internal LocalGcHandle(ulong gcHandle) => _gcHandle = gcHandle;

            public void Dispose() => UnsafeUtility.ReleaseGCObject(_gcHandle);
        }

        /// <summary>
        /// Pins arr and wraps its memory as a NativeArray with Allocator.None, so narr owns
        /// nothing. The caller disposes the returned handle when done, and narr must not be used
        /// after that.
        /// </summary>
        public unsafe static LocalGcHandle ManagedArrayOfUnmanagedAsTempNativeArray<T>(this T[] arr, out NativeArray<T> narr) where T : unmanaged
        {
            void* ptr = UnsafeUtility.PinGCArrayAndGetDataAddress(arr, out ulong handle);
            narr = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(ptr, arr.Length, Allocator.None);
            // A temporary-memory safety handle is attached so the wrapped array can be used under
            // the collections' safety checks.
            NativeArrayUnsafeUtility.SetAtomicSafetyHandle(ref narr, Unity.Collections.LowLevel.Unsafe.AtomicSafetyHandle.GetTempMemoryHandle());
            return new LocalGcHandle(handle);
        }
        /// <summary>
        /// Appends every element to dst after its existing contents; it does not clear dst first.
        /// </summary>
        public static void CopyTo<T>(this NativeArray<T> src, System.Collections.Generic.List<T> dst) where T : struct
        {
            for (int i = 0; i < src.Length; ++i)
            {
                dst.Add(src[i]);
            }
        }
        /// <summary>
        /// Writes exactly SizeOf&lt;T&gt; raw bytes of the value, read in place through a pinned
        /// pointer to the in parameter.
        /// </summary>
        public unsafe static void WriteUnmanaged<T>(this System.IO.Stream stream, in T val) where T : unmanaged
        {
            fixed (T* ptr = &val)
                stream.Write(new System.ReadOnlySpan<byte>(ptr, UnsafeUtility.SizeOf<T>()));
        }
        /// <summary>
        /// Fills a T from exactly SizeOf&lt;T&gt; stream bytes. Types up to 1024 bytes are staged
        /// in stack memory, and larger ones in a temporary NativeReference, so a big struct does
        /// not take stack space.
        /// </summary>
        public unsafe static void ReadUnmanaged<T>(this System.IO.Stream stream, out T value) where T : unmanaged
        {
            int size = UnsafeUtility.SizeOf<T>();
            if (size > 1024)
            {
                var nativeStorage = new NativeReference<T>(Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                ReadAll(stream, new System.Span<byte>(NativeReferenceUnsafeUtility.GetUnsafePtr(nativeStorage), size));
                value = nativeStorage.Value;
            }
            else
            {
                //valid only in this scope
                byte* ptr = stackalloc byte[size];
                ReadAll(stream, new System.Span<byte>(ptr, size));
                value = *((T*)ptr);
            }
        }
        /// <summary>
        /// Stream.Read may return fewer bytes than requested, so this loop keeps reading and
        /// slicing off what arrived. It throws EndOfStreamException if the stream ends before the
        /// buffer is full.
        /// </summary>
        private static void ReadAll(System.IO.Stream stream, System.Span<byte> buffer)
        {
            while (buffer.Length > 0)
            {
                int read = stream.Read(buffer);
                if (read <= 0)
                    throw new System.IO.EndOfStreamException();
                buffer = buffer.Slice(read);
            }
        }
        /// <summary>
        /// Layout: an int entry count, then each key's raw bytes followed by its value in the
        /// ushort-prefixed string layout, with null values as 0xFFFF. The two string-dictionary
        /// Deserialize methods read it.
        /// </summary>
        public static void SerializeAndAppendManagedDictOfStrings<K>(NativeList<byte> dst, System.Collections.Generic.Dictionary<K, string> dict)
            where K : unmanaged, System.IEquatable<K>
        {
            if (dict is null)
            {
                SerializeUnmanagedAndAppend(dst, -1);
                return;
            }

            SerializeUnmanagedAndAppend(dst, dict.Count);
            var enr = dict.GetEnumerator();
            while (enr.MoveNext())
            {
                var (k, v) = enr.Current;

                SerializeUnmanagedAndAppend(dst, k);
                SerializeAndAppend(dst, v);
            }
        }
        /// <summary>
        /// Writes len as the count, followed by only the first len strings of buf. A null buf
        /// writes -1 and len is not used. Null entries in the range are stored as null strings.
        /// </summary>
        public static void SerializeAndAppendPortionOfManagedArrayOfStrings(NativeList<byte> dst, string[] buf, int len)
        {
            if (buf is null)
            {
                SerializeUnmanagedAndAppend(dst, -1);
                return;
            }

            SerializeUnmanagedAndAppend(dst, len);
            for (int i = 0; i < len; i++)
            {
                SerializeAndAppend(dst, buf[i]);
            }
        }

        /// <summary>
        /// Adds the decoded entries to an existing dictionary; a key already present makes Add
        /// throw.
        /// </summary>
        public static void DeserializeAppendAndAdvanceManagedDictOfStrings<K>(NativeArray<byte> data, ref int byteOffset, System.Collections.Generic.Dictionary<K, string> dict)
            where K : unmanaged, System.IEquatable<K>
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1) return;

            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K k);
                DeserializeAndAdvance(data, ref byteOffset, out string v);
                dict.Add(k, v);
            }
        }


        /// <summary>
        /// A -1 prefix gives null; otherwise a dictionary presized to the count is filled in stored
        /// order.
        /// </summary>
        public static void DeserializeAndAdvanceManagedDictOfStrings<K>(NativeArray<byte> data, ref int byteOffset, out System.Collections.Generic.Dictionary<K, string> dict)
            where K : unmanaged, System.IEquatable<K>
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                dict = null;
                return;
            }

            dict = new System.Collections.Generic.Dictionary<K, string>(mayBeLength);
            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeUnmanagedAndAdvance(data, ref byteOffset, out K k);
                DeserializeAndAdvance(data, ref byteOffset, out string v);
                dict.Add(k, v);
            }
        }

        /// <summary>
        /// This method should match SerializeAndAppendPortionOfManagedArrayOfStrings
        /// </summary>
        public static void DeserializeAndAdvanceListOfStrings(NativeArray<byte> data, ref int byteOffset, out Bounce.ManagedCollections.BList<string> arrOfThings)
        {
            // Reads the count written by SerializeAndAppendPortionOfManagedArrayOfStrings, then
            // decodes that many strings in order into a new BList with that capacity.
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                arrOfThings = null;
                return;
            }
            arrOfThings = new Bounce.ManagedCollections.BList<string>(mayBeLength);
            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeAndAdvance(data, ref byteOffset, out string v);
                arrOfThings.Add(v);
            }
        }


        /// <summary>
        /// This method should match SerializeAndAppendPortionOfManagedArrayOfStrings
        /// </summary>
        public static void DeserializeAndAdvanceArrayOfStrings(NativeArray<byte> data, ref int byteOffset, out string[] arrOfThings)
        {
            // Each decoded string, including a null one, goes into the slot with its stored index.
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                arrOfThings = null;
                return;
            }
            arrOfThings = new string[mayBeLength];
            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeAndAdvance(data, ref byteOffset, out string v);
                arrOfThings[i] = v;
            }
        }


        /// <summary>
        /// A -1 prefix leaves the list unchanged; otherwise the decoded strings are added after its
        /// existing entries.
        /// </summary>
        public static void DeserializeAppendAndAdvanceListOfStrings(NativeArray<byte> data, ref int byteOffset, Bounce.ManagedCollections.BList<string> arrOfThings)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out int mayBeLength);
            if (mayBeLength == -1)
            {
                return;
            }
            // Capacity is set to the current Length plus the incoming count before the adds.
            arrOfThings.Capacity = arrOfThings.Length + mayBeLength;
            for (int i = 0; i < mayBeLength; ++i)
            {
                DeserializeAndAdvance(data, ref byteOffset, out string v);
                arrOfThings.Add(v);
            }
        }
    }
}
