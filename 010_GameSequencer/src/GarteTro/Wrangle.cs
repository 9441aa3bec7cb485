/*
 * Encodes message fields into a growable NativeList<byte> and decodes them from a
 * NativeRefView<byte> through a shared byteOffset cursor that each reader advances past what it
 * consumed. A message starts with the header byte and an id pair, followed by fields written with
 * the Write extensions. The reader must call the matching Read overloads in the same order, since
 * nothing in the bytes names a field. Fixed-size values are copied as raw memory, and collections
 * and nested IWsData objects carry a ushort count or a presence byte first. Overruns trip hard
 * asserts, while bad bool bytes or failing nested reads come back as false.
 */
using System;
using Bounce;
using Bounce.Unmanaged;
using Unity.Mathematics;
using Unity.Collections;
using UnityEngine;
using Bounce.Mathematics;
using System.Collections.Generic;
using Unity.Collections.LowLevel.Unsafe;

namespace GarteTro
{
    public static class Wrangle
    {
        /// <summary>
        /// Single marker byte that WriteHeader appends and EnsureHeader checks; a stream is
        /// accepted only if both sides use the same value.
        /// </summary>
        private const byte HEADER = 209;

        /// <summary>
        /// WriteHeader and EnsureHeader only form a pair when they are called at the same position
        /// in the write and read sequences.
        /// </summary>
        public static void WriteHeader(NativeList<byte> dst)
        {
            dst.Add(HEADER);
        }

        /// <summary>
        /// Consumes exactly one byte even when it does not match, so on a false return byteOffset
        /// already points past the would-be header. An exhausted buffer fails the hard assert
        /// instead of returning false.
        /// </summary>
        public static bool EnsureHeader(NativeRefView<byte> data, ref int byteOffset)
        {
            BDebug.AssertHard(byteOffset + 1 <= data.Length, "Trying to read past end of array");
            var value = data[byteOffset];
            byteOffset += 1;
            return value == HEADER;
        }

        /// <summary>
        /// Appends two bytes, msgId first and api second, which is the reverse of the parameter
        /// order; a reader must take them back in that order.
        /// </summary>
        public static void WriteMsgId(this NativeList<byte> data, byte api, byte msgId)
        {
            data.SerializeUnmanagedAndAppend(msgId);
            data.SerializeUnmanagedAndAppend(api);
        }

        public static void Write(this NativeList<byte> data, bool value)
        {
            // Stored as one byte, 1 or 0, which is the only pair of values the single bool Read
            // accepts.
            data.SerializeUnmanagedAndAppend((byte)(value ? 1 : 0));
        }
        
        public static void Write(this NativeList<byte> data, byte value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }
        
        public static void Write(this NativeList<byte> data, short value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }
        
        public static void Write(this NativeList<byte> data, ushort value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }
        
        public static void Write(this NativeList<byte> data, int value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }
        
        public static void Write(this NativeList<byte> data, uint value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }
        
        public static void Write(this NativeList<byte> data, long value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }
        
        public static void Write(this NativeList<byte> data, ulong value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }
        
        /// <summary>
        /// Encoding is left to SerializeAndAppend; the string Read below expects a ushort byte
        /// count, with ushort.MaxValue meaning null, followed by that many UTF-8 bytes.
        /// </summary>
        public static void Write(this NativeList<byte> data, string value)
        {
            data.SerializeAndAppend(value);
        }

        /// <summary>
        /// The limit is passed through to SerializeAndAppend unchanged; what it caps is decided
        /// there.
        /// </summary>
        public static void Write(this NativeList<byte> data, string value, int limit)
        {
            data.SerializeAndAppend(value, limit);
        }
        
        public static void Write(this NativeList<byte> data, float value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }

        public static void Write(this NativeList<byte> data, NGuid value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }

        /// <summary>
        /// The primitive and NGuid array overloads all share SerializeAndAppendShortArr, which
        /// writes a ushort count and then the elements' raw memory in one block.
        /// </summary>
        public static void Write(this NativeList<byte> data, bool[] value)
        {
            SerializeAndAppendShortArr(data, value);
        }

        public static void Write(this NativeList<byte> data, byte[] value)
        {
            SerializeAndAppendShortArr(data, value);
        }
        
        public static void Write(this NativeList<byte> data, short[] value)
        {
            SerializeAndAppendShortArr(data, value);
        }
        
        public static void Write(this NativeList<byte> data, ushort[] value)
        {
            SerializeAndAppendShortArr(data, value);
        }
        
        public static void Write(this NativeList<byte> data, int[] value)
        {
            SerializeAndAppendShortArr(data, value);
        }
        
        public static void Write(this NativeList<byte> data, uint[] value)
        {
            SerializeAndAppendShortArr(data, value);
        }
        
        public static void Write(this NativeList<byte> data, long[] value)
        {
            SerializeAndAppendShortArr(data, value);
        }
        
        public static void Write(this NativeList<byte> data, ulong[] value)
        {
            SerializeAndAppendShortArr(data, value);
        }
        
        public static void Write(this NativeList<byte> data, float[] value)
        {
            SerializeAndAppendShortArr(data, value);
        }

        public static void Write(this NativeList<byte> data, NGuid[] value)
        {
            SerializeAndAppendShortArr(data, value);
        }

        /// <summary>
        /// Vector and quaternion values are copied as their whole struct, so an int3 takes 12 bytes
        /// and a quaternion 16 bytes.
        /// </summary>
        public static void Write(this NativeList<byte> data, int2 value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }

        public static void Write(this NativeList<byte> data, int3 value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }

        public static void Write(this NativeList<byte> data, int4 value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }

        public static void Write(this NativeList<byte> data, short3 value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }

        public static void Write(this NativeList<byte> data, float2 value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }

        public static void Write(this NativeList<byte> data, float3 value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }

        public static void Write(this NativeList<byte> data, float4 value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }

        public static void Write(this NativeList<byte> data, quaternion value)
        {
            data.SerializeUnmanagedAndAppend(value);
        }

        /// <summary>
        /// Same count prefix as the primitive arrays, but each element goes through the string
        /// writer, so the payload size depends on the strings and can only be skipped by reading
        /// each one.
        /// </summary>
        public static void Write(this NativeList<byte> data, string[] value)
        {
            if (value == null)
            {
                // unchecked((ushort)-1) is 65535, ushort.MaxValue, the null marker that the
                // count-prefixed readers here check for.
                data.SerializeUnmanagedAndAppend(unchecked((ushort) -1));
                return;
            }

            var length = value.Length;
            // Lengths must stay below 65535 so that a real count never collides with the null
            // marker; Convert.ToUInt16 would also throw for anything above 65535.
            BDebug.AssertHard(length < ushort.MaxValue, "Array is too long {0}", value);
            data.SerializeUnmanagedAndAppend(Convert.ToUInt16(length));
            for (int i = 0; i < length; i++)
            {
                Write(data, value[i]);
            }
        }

        /// <summary>
        /// Writes the same bytes as the string[] overload, so data written from a list can be read
        /// back as an array and vice versa.
        /// </summary>
        public static void Write(this NativeList<byte> data, List<string> value)
        {
            if (value == null) {
                data.SerializeUnmanagedAndAppend(unchecked((ushort) -1));
                return;
            }

            var length = value.Count;
            BDebug.AssertHard(length < ushort.MaxValue, "Array is too long {0}", value);
            data.SerializeUnmanagedAndAppend(Convert.ToUInt16(length));
            for (int i = 0; i < length; ++i) {
                Write(data, value[i]);
            }
        }

        /// <summary>
        /// Emits a presence byte, 0 for a null reference and 1 otherwise, then lets the object
        /// append its own fields. For a value-type T the null check never matches, so the presence
        /// byte is always 1.
        /// </summary>
        public static void Write<T>(this NativeList<byte> data, in T value) where T : IWsData
        {
            if (value == null)
            {
                data.SerializeUnmanagedAndAppend((byte) 0);
                return;
            }

            data.SerializeUnmanagedAndAppend((byte) 1);
            value.Write(data);
        }

        /// <summary>
        /// The array form of the List overload below, as Read of T[] takes it back: a ushort count
        /// (0xFFFF for null), then each element with its presence byte.
        /// </summary>
        public static void Write<T>(this NativeList<byte> data, T[] value) where T : IWsData
        {
            if (value == null)
            {
                data.SerializeUnmanagedAndAppend(unchecked((ushort) -1));
                return;
            }

            var length  = value.Length;
            BDebug.AssertHard(length  < ushort.MaxValue, "Array is too long {0}", value);
            data.SerializeUnmanagedAndAppend(Convert.ToUInt16(length ));
            for (int i = 0; i < length; ++i)
            {
                Write(data, value[i]);
            }
        }

        /// <summary>
        /// Layout matches the T[] overload, so either Read of T[] or Read of List&lt;T&gt; can take
        /// these bytes back.
        /// </summary>
        public static void Write<T>(this NativeList<byte> data, List<T> value) where T : IWsData
        {
            if (value == null)
            {
                data.SerializeUnmanagedAndAppend(unchecked((ushort) -1));
                return;
            }

            var length  = value.Count;
            BDebug.AssertHard(length  < ushort.MaxValue, "Array is too long {0}", value);
            data.SerializeUnmanagedAndAppend(Convert.ToUInt16(length ));
            for (int i = 0; i < length; ++i)
            {
                Write(data, value[i]);
            }
        }

        /// <summary>
        /// Returns false for any byte other than 0 or 1 and leaves value at default. The byte is
        /// consumed either way, so the cursor still moves by one.
        /// </summary>
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out bool value)
        {
            BDebug.AssertHard(byteOffset + 1 <= data.Length, "Trying to read past end of array");
            var maybeValue = data[byteOffset];
            byteOffset += 1;
            switch (maybeValue)
            {
                case 0:
                    value = false;
                    return true;
                case 1:
                    value = true;
                    return true;
                default:
                    value = default;
                    return false;
            }
        }
        
        /// <summary>
        /// Fixed-size reads like this one always return true; a short buffer is caught by the hard
        /// assert inside DeserializeUnmanagedAndAdvance, not by the return value.
        /// </summary>
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out byte value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out short value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out ushort value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out int value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out uint value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out long value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out ulong value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        /// <summary>
        /// Returns true even for a null string, which comes back when the length prefix is
        /// ushort.MaxValue.
        /// </summary>
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out string value)
        {
            DeserializeAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out float value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out NGuid value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out float2 value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out float3 value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out float4 value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out quaternion value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Write(NativeRefView<byte> data, ref int byteOffset, out int2 value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Write(NativeRefView<byte> data, ref int byteOffset, out int3 value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Write(NativeRefView<byte> data, ref int byteOffset, out int4 value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Write(NativeRefView<byte> data, ref int byteOffset, out short3 value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Write(NativeRefView<byte> data, ref int byteOffset, out float2 value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Write(NativeRefView<byte> data, ref int byteOffset, out float3 value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Write(NativeRefView<byte> data, ref int byteOffset, out float4 value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        /// <summary>
        /// Array reads return true for both a null array and a real one;
        /// DeserializeShortArrAndAdvance restores the whole block with a single memory copy.
        /// </summary>
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out bool[] value)
        {
            DeserializeShortArrAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out byte[] value)
        {
            DeserializeShortArrAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out short[] value)
        {
            DeserializeShortArrAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out ushort[] value)
        {
            DeserializeShortArrAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out int[] value)
        {
            DeserializeShortArrAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out long[] value)
        {
            DeserializeShortArrAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out ulong[] value)
        {
            DeserializeShortArrAndAdvance(data, ref byteOffset, out value);
            return true;
        }
        
        /// <summary>
        /// Reads the ushort count, then each string in turn. Strings vary in length, so the count
        /// alone does not tell how many bytes follow.
        /// </summary>
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out string[] value)
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out ushort numStrings);
            
            if (numStrings == unchecked((ushort) -1))
            {
                value = null;
            }
            else
            {
                value = new string[numStrings];
                for (int i = 0; i < numStrings; i++)
                {
                    if (Read(data, ref byteOffset, out string strValue))
                    {
                        value[i] = strValue;
                    }
                    else
                    {
                        // The partially filled array is dropped, but byteOffset is not rewound and
                        // stays past the elements already read.
                        value = null;
                        return false;
                    }
                }
            }
            
            return true;
        }

        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out List<string> value) {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out ushort numStrings);

            if (numStrings == unchecked((ushort) -1)) {
                value = null;
            }
            else {
                // The count becomes the list's initial capacity, so the list is sized before any
                // string is read.
                value = new List<string>(numStrings);
                for (int i = 0; i < numStrings; i++) {
                    if (Read(data, ref byteOffset, out string strValue)) {
                        value.Add(strValue);
                    }
                    else {
                        value = null;
                        return false;
                    }
                }
            }

            return true;
        }
        
        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out float[] value)
        {
            DeserializeShortArrAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        public static bool Read(NativeRefView<byte> data, ref int byteOffset, out NGuid[] value)
        {
            DeserializeShortArrAndAdvance(data, ref byteOffset, out value);
            return true;
        }

        /// <summary>
        /// Reads the presence byte written by Write&lt;T&gt;. A 1 builds a new T and lets it read
        /// its own fields; any other value yields default and true without consuming more bytes.
        /// Only a failing T.Read makes this return false. Example: a single 0 byte leaves value
        /// null for a class T and advances byteOffset by one.
        /// </summary>
        public static bool Read<T>(NativeRefView<byte> data, ref int byteOffset, out T value) where T : IWsData, new()
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out byte exists);

            if (exists == 1)
            {
                var output = new T();
                if (output.Read(data, ref byteOffset))
                {
                    value = output;
                }
                else
                {
                    value = default;
                    return false;
                }
            }
            else
            {
                value = default;
            }

            return true;
        }

        /// <summary>
        /// Each element goes through the single-object Read, so every element carries its own
        /// presence byte and a 0 byte leaves that slot at default. One failing element discards the
        /// whole array and returns false.
        /// </summary>
        public static bool Read<T>(NativeRefView<byte> data, ref int byteOffset, out T[] value) where T : IWsData, new()
        {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out ushort numValues);
            
            if (numValues == unchecked((ushort) -1))
            {
                value = null;
            }
            else
            {
                value = new T[numValues];
                for (int i = 0; i < numValues; ++i)
                {
                    if (Read(data, ref byteOffset, out T t))
                    {
                        value[i] = t;
                    }
                    else
                    {
                        value = null;
                        return false;
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Same per-element rules as the array form; on failure the list is discarded and the
        /// cursor is left where the failing element stopped.
        /// </summary>
        public static bool Read<T>(NativeRefView<byte> data, ref int byteOffset, out List<T> value) where T : IWsData, new() {
            DeserializeUnmanagedAndAdvance(data, ref byteOffset, out ushort numValues);

            if (numValues == unchecked((ushort) -1)) {
                value = null;
            }
            else {
                value = new List<T>(numValues);
                for (int i = 0; i < numValues; ++i) {
                    if (Read(data, ref byteOffset, out T t)) {
                        value.Add(t);
                    }
                    else {
                        value = null;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes a ushort count, then sizeof(T) * count bytes copied straight from the array in
        /// the machine's byte order. Example: an int[] of three elements appends 2 + 3 * 4 = 14
        /// bytes.
        /// </summary>
        private static unsafe void SerializeAndAppendShortArr<T>(NativeList<byte> dst, T[] arrOfThings) where T : unmanaged
        {
            if (arrOfThings == null)
            {
                dst.SerializeUnmanagedAndAppend(unchecked((ushort) -1));
                return;
            }
            
            var arrayLength = arrOfThings.Length;
            BDebug.AssertHard(arrayLength < ushort.MaxValue, "Array is too long {0}", arrOfThings);
            dst.SerializeUnmanagedAndAppend(Convert.ToUInt16(arrayLength));
            var numBytes = sizeof(T) * arrOfThings.Length;
            // fixed pins the managed array so the garbage collector cannot move it while AddRange
            // copies from the raw pointer.
            fixed (T* ptr = arrOfThings)
            {
                dst.AddRange(ptr, numBytes);   
            }
        }

        /// <summary>
        /// Mirror of SerializeAndAppendShortArr: the count gives the block size, the block is
        /// bounds-checked before allocation, and the cursor moves past count * sizeof(T) bytes. A
        /// count of zero yields an empty array, not null.
        /// </summary>
        private static unsafe void DeserializeShortArrAndAdvance<T>(NativeRefView<byte> src, ref int byteOffset, out T[] arrOfThings) where T : unmanaged
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out ushort arrayLength);

            if (arrayLength == ushort.MaxValue)
            {
                arrOfThings = null;
                return;
            }
            
            // Example: a count of 3 for long gives 3 * 8 = 24 bytes, so byteOffset ends 26 bytes
            // past where the count started.
            var numBytes = sizeof(T) * arrayLength;
            BDebug.AssertHard(byteOffset + numBytes <= src.Length, "Trying to read past end of array");
            arrOfThings = new T[arrayLength];
            // GetUnsafePtr returns the start of the view, so adding byteOffset addresses the first
            // element after the count.
            var srcPtr = src.GetUnsafePtr() + byteOffset;
            fixed (T* dstPtr = arrOfThings)
            {
                UnsafeUtility.MemCpy(dstPtr, srcPtr, numBytes);
            }

            byteOffset += numBytes;
        }

        /// <summary>
        /// Reinterprets sizeof(T) bytes at byteOffset as one T through a pointer cast and advances
        /// by that size. Example: reading an int at offset 10 takes bytes 10 through 13 and leaves
        /// byteOffset at 14.
        /// </summary>
        private static unsafe void DeserializeUnmanagedAndAdvance<T>(NativeRefView<byte> src, ref int byteOffset, out T thing) where T : unmanaged
        {
            var packetSize = sizeof(T);
            BDebug.AssertHard(byteOffset + packetSize <= src.Length, "Trying to read past end of array");
            var srcPtr = src.GetUnsafePtr() + byteOffset;
            thing = *(T*)srcPtr;
            byteOffset += packetSize;
        }

        /// <summary>
        /// Expects a ushort byte count rather than a character count, then that many UTF-8 bytes.
        /// ushort.MaxValue means null, and a zero count gives an empty string.
        /// </summary>
        private static unsafe void DeserializeAndAdvance(NativeRefView<byte> src, ref int byteOffset, out string str)
        {
            DeserializeUnmanagedAndAdvance(src, ref byteOffset, out ushort numCharBytes);
            if (numCharBytes == ushort.MaxValue)
            {
                str = null;
                return;
            }
            // The length prefix has already been consumed, so this checks only the text bytes that
            // follow it.
            BDebug.AssertHard(byteOffset + numCharBytes <= src.Length, "Trying to read past end of array");
            var srcPtr = src.GetUnsafePtr() + byteOffset;
            str = System.Text.Encoding.UTF8.GetString(srcPtr, numCharBytes);
            byteOffset += numCharBytes;
        }
    }
}
