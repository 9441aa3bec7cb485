/*
 * Binary serialization helpers over BinaryWriter and BinaryReader. BinaryIO runs a caller-supplied
 * write or read callback against an in-memory stream, and the extension methods give matching
 * write/read pairs for collections, Unity math types, Guid, DateTime and nullable values. Every
 * collection is framed as a ushort element count followed by its elements, each encoded by a
 * callback the caller passes in, so a reader must use the same callbacks in the same order as the
 * writer. Nullable values carry a one-byte flag before the payload, and the generic and string
 * overloads use the opposite flag meaning from the primitive overloads, so each Write must be
 * paired with its own Read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class BinaryIO
{
    /// <summary>
    /// Runs serializeMethod against a fresh MemoryStream and returns the bytes written. The writer
    /// is disposed first so anything it buffered is flushed, and MemoryStream.ToArray still works
    /// after the stream is closed.
    /// </summary>
    public static byte[] ToByteArray<T>(T value, Action<BinaryWriter, T> serializeMethod)
    {
        using (var ms = new MemoryStream())
        {
            using (var writer = new BinaryWriter(ms))
            {
                serializeMethod(writer, value);
            }

            return ms.ToArray();
        }
    }

    /// <summary>
    /// Wraps data in a MemoryStream and hands a reader to the callback. Bytes the callback does not
    /// consume are ignored, and reading past the end throws EndOfStreamException.
    /// </summary>
    public static T FromByteArray<T>(byte[] data, Func<BinaryReader, T> deserializedMethod)
    {
        using (var ms = new MemoryStream(data))
        {
            using (var reader = new BinaryReader(ms))
                return deserializedMethod(reader);
        }
    }
}

public static class BinaryIOExtensionMethods
{
    #region List / Array IO
    /// <summary>
    /// Writes the count as a ushort, then each element through the callback. Convert.ToUInt16
    /// throws OverflowException above 65535 elements, before anything is written. ReadList or
    /// ReadArray with a BinaryReader callback reads it back.
    /// </summary>
    public static void Write<T>(this BinaryWriter writer, IReadOnlyList<T> elems, Action<BinaryWriter, T> serializeMethod)
    {
        ushort numberOfElements = Convert.ToUInt16(elems.Count);

        writer.Write(numberOfElements);

        for (int i = 0; i < numberOfElements; i++)
            serializeMethod(writer, elems[i]);
    }

    /// <summary>
    /// Same framing, but the callback gets only the element, so it must write to this same writer
    /// itself, for example by capturing it in a lambda.
    /// </summary>
    public static void Write<T>(this BinaryWriter writer, IReadOnlyList<T> elems, Action<T> serializeMethod)
    {
        ushort numberOfElements = Convert.ToUInt16(elems.Count);

        writer.Write(numberOfElements);

        for (int i = 0; i < numberOfElements; i++)
            serializeMethod(elems[i]);
    }

    /// <summary>
    /// Writes a dictionary's values in its enumeration order after the count. No keys are stored,
    /// so they must be rebuilt from the values on reading, as the ReadDictionary overload with
    /// keyReconstructionMethod does.
    /// </summary>
    public static void Write<K, V>(this BinaryWriter writer, Dictionary<K, V>.ValueCollection elems, Action<V> serializeMethod)
    {
        ushort numberOfElements = Convert.ToUInt16(elems.Count);

        writer.Write(numberOfElements);

        foreach (V val in elems)
            serializeMethod(val);
    }

    /// <summary>
    /// Writes only the keys, with the same framing; they read back as a list or an array, not as a
    /// dictionary.
    /// </summary>
    public static void Write<K, V>(this BinaryWriter writer, Dictionary<K, V>.KeyCollection elems, Action<K> serializeMethod)
    {
        ushort numberOfElements = Convert.ToUInt16(elems.Count);

        writer.Write(numberOfElements);

        foreach (K key in elems)
            serializeMethod(key);
    }

    public static void Write<K, V>(this BinaryWriter writer, Dictionary<K, V>.ValueCollection elems, Action<BinaryWriter, V> serializeMethod)
    {
        ushort numberOfElements = Convert.ToUInt16(elems.Count);

        writer.Write(numberOfElements);

        foreach (V val in elems)
            serializeMethod(writer, val);
    }

    public static void Write<K, V>(this BinaryWriter writer, Dictionary<K, V>.KeyCollection elems, Action<BinaryWriter, K> serializeMethod)
    {
        ushort numberOfElements = Convert.ToUInt16(elems.Count);

        writer.Write(numberOfElements);

        foreach (K key in elems)
            serializeMethod(writer, key);
    }

    /// <summary>
    /// Each entry is written value first, then key, and ReadDictionary reads in that same order.
    /// With writeEmptyOnNull, a null dict is written as a zero count and reads back as an empty
    /// dictionary; without the flag, a null dict throws when dict.Count is read.
    /// </summary>
    public static void Write<K, V>(this BinaryWriter writer, Dictionary<K, V> dict, Action<BinaryWriter, K> keySerializeMethod, Action<BinaryWriter, V> valueSerializeMethod, bool writeEmptyOnNull = false)
    {
        if (dict == null && writeEmptyOnNull)
        {
            writer.Write((ushort)0);
            return;
        }

        ushort numberOfElements = Convert.ToUInt16(dict.Count);

        writer.Write(numberOfElements);

        foreach (KeyValuePair<K, V> kvp in dict)
        {
            valueSerializeMethod(writer, kvp.Value);
            keySerializeMethod(writer, kvp.Key);
        }
    }

    /// <summary>
    /// Variant whose callbacks write to the writer themselves; it keeps the same value-then-key
    /// order and the same null handling.
    /// </summary>
    public static void Write<K, V>(this BinaryWriter writer, Dictionary<K, V> dict, Action<K> keySerializeMethod, Action<V> valueSerializeMethod, bool writeEmptyOnNull = false)
    {
        if (dict == null && writeEmptyOnNull)
        {
            writer.Write((ushort)0);
            return;
        }

        ushort numberOfElements = Convert.ToUInt16(dict.Count);

        writer.Write(numberOfElements);

        foreach (KeyValuePair<K, V> kvp in dict)
        {
            valueSerializeMethod(kvp.Value);
            keySerializeMethod(kvp.Key);
        }
    }

    /// <summary>
    /// Reads the count, then for each entry a value followed by a key. Entries go in through the
    /// indexer, so a repeated key keeps the last value read instead of throwing: three entries with
    /// keys A, B, A give a dictionary of two entries.
    /// </summary>
    public static Dictionary<K, V> ReadDictionary<K, V>(this BinaryReader br, Func<BinaryReader, K> keyDeserializeMethod, Func<BinaryReader, V> valueDeserializeMethod)
    {
        ushort numberOfElements = br.ReadUInt16();

        var retDict = new Dictionary<K, V>(numberOfElements);
        for (int i = 0; i < numberOfElements; i++)
        {
            V value = valueDeserializeMethod(br);
            K key = keyDeserializeMethod(br);
            retDict[key] = value;
        }

        return retDict;
    }

    public static Dictionary<K, V> ReadDictionary<K, V>(this BinaryReader br, Func<K> keyDeserializeMethod, Func<V> valueDeserializeMethod)
    {
        ushort numberOfElements = br.ReadUInt16();

        var retDict = new Dictionary<K, V>(numberOfElements);
        for (int i = 0; i < numberOfElements; i++)
        {
            V value = valueDeserializeMethod();
            K key = keyDeserializeMethod();
            retDict[key] = value;
        }

        return retDict;
    }

    /// <summary>
    /// For streams written without keys: each value is read, and its key is computed from that
    /// value. If two values produce the same key, only the later one is kept.
    /// </summary>
    public static Dictionary<K, V> ReadDictionary<K, V>(this BinaryReader br, Func<BinaryReader, V> valueDeserializeMethod, Func<V, K> keyReconstructionMethod)
    {
        ushort numberOfElements = br.ReadUInt16();

        var retDict = new Dictionary<K, V>(numberOfElements);
        for (int i = 0; i < numberOfElements; i++)
        {
            V value = valueDeserializeMethod(br);
            K key = keyReconstructionMethod(value);
            retDict[key] = value;
        }

        return retDict;
    }

    /// <summary>
    /// Reads a ushort count and then that many elements. The capacity is preallocated from the
    /// count, and a count of 0 yields an empty list.
    /// </summary>
    public static List<T> ReadList<T>(this BinaryReader br, Func<BinaryReader, T> deserializeMethod)
    {
        ushort numberOfElements = br.ReadUInt16();

        var retList = new List<T>(numberOfElements);
        for (int i = 0; i < numberOfElements; i++)
            retList.Add(deserializeMethod(br));

        return retList;
    }

    /// <summary>
    /// Array form of ReadList: the count read sets the array length, so output from any of the
    /// counted Write overloads can be read back with it.
    /// </summary>
    public static T[] ReadArray<T>(this BinaryReader br, Func<BinaryReader, T> deserializeMethod)
    {
        ushort numberOfElements = br.ReadUInt16();

        var retArr = new T[numberOfElements];
        for (int i = 0; i < numberOfElements; i++)
            retArr[i] = deserializeMethod(br);

        return retArr;
    }

    public static List<T> ReadList<T>(this BinaryReader br, Func<T> deserializeMethod)
    {
        ushort numberOfElements = br.ReadUInt16();

        var retList = new List<T>(numberOfElements);
        for (int i = 0; i < numberOfElements; i++)
            retList.Add(deserializeMethod());

        return retList;
    }

    public static T[] ReadArray<T>(this BinaryReader br, Func<T> deserializeMethod)
    {
        ushort numberOfElements = br.ReadUInt16();

        var retArr = new T[numberOfElements];
        for (int i = 0; i < numberOfElements; i++)
            retArr[i] = deserializeMethod();

        return retArr;
    }
    #endregion Elemental IO

    #region Guid - UnityEngine.Mathf IO
    /// <summary>
    /// Writes the Guid as the 16 bytes of Guid.ToByteArray with no length prefix, which ReadGuid
    /// relies on.
    /// </summary>
    public static void Write(this BinaryWriter writer, Guid data)
    {
        writer.Write(data.ToByteArray());
    }

    /// <summary>
    /// Reads exactly 16 bytes. If fewer remain, ReadBytes returns a shorter array and the Guid
    /// constructor throws ArgumentException.
    /// </summary>
    public static Guid ReadGuid(this BinaryReader reader)
    {
        return new Guid(reader.ReadBytes(16));
    }

    /// <summary>
    /// Vectors are written as consecutive 4-byte floats in x, y, z, w order, so a Vector3 takes 12
    /// bytes.
    /// </summary>
    public static void Write(this BinaryWriter writer, Vector2 data)
    {
        writer.Write(data.x);
        writer.Write(data.y);
    }

    public static void Write(this BinaryWriter writer, Vector3 data)
    {
        writer.Write(data.x);
        writer.Write(data.y);
        writer.Write(data.z);
    }

    public static void Write(this BinaryWriter writer, Vector4 data)
    {
        writer.Write(data.x);
        writer.Write(data.y);
        writer.Write(data.z);
        writer.Write(data.w);
    }

    public static Vector2 ReadVector2(this BinaryReader reader)
    {
        // C# evaluates arguments left to right, so the first float read becomes x and the second
        // becomes y, matching the write order.
        return new Vector2(reader.ReadSingle(), reader.ReadSingle());
    }

    public static Vector3 ReadVector3(this BinaryReader reader)
    {
        return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }

    public static Vector4 ReadVector4(this BinaryReader reader)
    {
        return new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }

    /// <summary>
    /// Uses the same x, y, z, w layout as Vector4, 16 bytes in all, not Euler angles.
    /// </summary>
    public static void Write(this BinaryWriter writer, Quaternion data)
    {
        writer.Write(data.x);
        writer.Write(data.y);
        writer.Write(data.z);
        writer.Write(data.w);
    }

    public static Quaternion ReadQuaternion(this BinaryReader reader)
    {
        return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }

    /// <summary>
    /// Stored as center then size, 24 bytes in all, matching the Bounds(center, size) constructor
    /// that ReadBounds uses.
    /// </summary>
    public static void Write(this BinaryWriter writer, Bounds data)
    {
        Write(writer, data.center);
        Write(writer, data.size);
    }

    public static Bounds ReadBounds(this BinaryReader reader)
    {
        return new Bounds(ReadVector3(reader), ReadVector3(reader));
    }

    /// <summary>
    /// Written as a length-prefixed string in the round-trip "o" format, so both the value and its
    /// Kind survive a pass through ReadDateTime.
    /// </summary>
    public static void Write(this BinaryWriter writer, DateTime data)
    {
        writer.Write(data.ToString("o"));
    }

    public static DateTime ReadDateTime(this BinaryReader reader)
    {
        var data = reader.ReadString();
        // RoundtripKind restores the Kind encoded in the string. Text that does not parse raises
        // an Exception that quotes it between > and <.
        if (DateTime.TryParse(data, null, DateTimeStyles.RoundtripKind, out DateTime retVal))
            return retVal;

        throw new Exception("ReadDateTime: Failed to parse >" + data + "<");
    }

    /// <summary>
    /// Writes a bool that is true when item is null, then writes the payload only for a non-null
    /// item. ReadNullable treats a true flag as null, so the two must be paired.
    /// </summary>
    public static void WriteNullable<T>(this BinaryWriter writer, Action<BinaryWriter, T> serializer, T item) where T : class
    {
        var hasValue = item == null;
        writer.Write(hasValue);

        if (!hasValue)
            serializer(writer, item);
    }

    /// <summary>
    /// In the struct form the flag is also true for a missing value, so pair it with
    /// ReadNullableValue, not with the primitive ReadNullable readers, which expect the opposite
    /// flag.
    /// </summary>
    public static void WriteNullable<T>(this BinaryWriter writer, Action<BinaryWriter, T> serializer, T? item) where T : struct
    {
        writer.Write(!item.HasValue);

        if (item.HasValue)
            serializer.Invoke(writer, item.Value);
    }

    public static void WriteNullable<T>(this BinaryWriter writer, Action<T> serializer, T item) where T : class
    {
        var hasValue = item == null;
        writer.Write(hasValue);

        if (!hasValue)
            serializer(item);
    }

    public static void WriteNullable<T>(this BinaryWriter writer, Action<T> serializer, T? item) where T : struct
    {
        writer.Write(!item.HasValue);

        if (item.HasValue)
            serializer.Invoke(item.Value);
    }

    /// <summary>
    /// A true flag means null and nothing else is read; a false flag means the deserializer
    /// consumes the payload.
    /// </summary>
    public static T ReadNullable<T>(this BinaryReader reader, Func<BinaryReader, T> deserializer) where T : class
    {
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            return default(T);

        return deserializer(reader);
    }

    /// <summary>
    /// Nullable-struct counterpart: the T returned by the deserializer converts implicitly to T?.
    /// </summary>
    public static T? ReadNullableValue<T>(this BinaryReader reader, Func<BinaryReader, T> deserializer) where T : struct
    {
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            return null;

        return deserializer(reader);
    }

    public static T ReadNullable<T>(this BinaryReader reader, Func<T> deserializer) where T : class
    {
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            return default(T);

        return deserializer();
    }

    public static T? ReadNullableValue<T>(this BinaryReader reader, Func<T> deserializer) where T : struct
    {
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            return null;

        return deserializer();
    }

    /// <summary>
    /// String form of the null-first flag: for null it writes true and no payload, otherwise false
    /// followed by the length-prefixed string. Read it back with ReadNullableString.
    /// </summary>
    public static void WriteNullable(this BinaryWriter writer, string data)
    {
        var hasValue = data == null;
        writer.Write(hasValue);

        if (!hasValue)
            writer.Write(data);
    }

    #endregion Guid - UnityEngine.Mathf IO

    #region Nullable IO
    public static string ReadNullableString(this BinaryReader reader)
    {
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            return null;

        return reader.ReadString();
    }

    /// <summary>
    /// The primitive readers from here on use the opposite convention: a true flag means a value
    /// follows. They pair only with the primitive WriteNullable overloads at the end of this class.
    /// </summary>
    public static float? ReadNullableSingle(this BinaryReader reader)
    {
        float? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = reader.ReadSingle();

        return retVal;
    }

    public static double? ReadNullableDouble(this BinaryReader reader)
    {
        double? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = reader.ReadDouble();

        return retVal;
    }

    public static sbyte? ReadNullableSByte(this BinaryReader reader)
    {
        sbyte? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = reader.ReadSByte();

        return retVal;
    }

    public static long? ReadNullableInt64(this BinaryReader reader)
    {
        long? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = reader.ReadInt64();

        return retVal;
    }

    public static int? ReadNullableInt32(this BinaryReader reader)
    {
        int? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = reader.ReadInt32();

        return retVal;
    }

    public static short? ReadNullableInt16(this BinaryReader reader)
    {
        short? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = reader.ReadInt16();

        return retVal;
    }

    public static ulong? ReadNullableUInt64(this BinaryReader reader)
    {
        ulong? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = reader.ReadUInt64();

        return retVal;
    }

    public static uint? ReadNullableUInt32(this BinaryReader reader)
    {
        uint? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = reader.ReadUInt32();

        return retVal;
    }

    public static ushort? ReadNullableUInt16(this BinaryReader reader)
    {
        ushort? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = reader.ReadUInt16();

        return retVal;
    }

    public static decimal? ReadNullableDecimal(this BinaryReader reader)
    {
        decimal? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = reader.ReadDecimal();

        return retVal;
    }

    public static byte? ReadNullableByte(this BinaryReader reader)
    {
        byte? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = reader.ReadByte();

        return retVal;
    }

    public static bool? ReadNullableBool(this BinaryReader reader)
    {
        bool? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = reader.ReadBoolean();

        return retVal;
    }

    /// <summary>
    /// A present value is read through ReadDateTime, so it must be an "o"-format string, and a
    /// malformed one throws.
    /// </summary>
    public static DateTime? ReadNullableDateTime(this BinaryReader reader)
    {
        DateTime? retVal = null;
        var hasValue = reader.ReadBoolean();
        if (hasValue)
            retVal = ReadDateTime(reader);

        return retVal;
    }

    /// <summary>
    /// Writes a flag that is true when a value is present, then the value in BinaryWriter's native
    /// encoding. A null float takes 1 byte and a set one takes 5.
    /// </summary>
    public static void WriteNullable(this BinaryWriter writer, float? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }

    public static void WriteNullable(this BinaryWriter writer, double? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }

    public static void WriteNullable(this BinaryWriter writer, sbyte? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }

    public static void WriteNullable(this BinaryWriter writer, long? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }

    public static void WriteNullable(this BinaryWriter writer, int? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }

    public static void WriteNullable(this BinaryWriter writer, short? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }

    public static void WriteNullable(this BinaryWriter writer, ulong? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }

    public static void WriteNullable(this BinaryWriter writer, uint? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }

    public static void WriteNullable(this BinaryWriter writer, ushort? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }

    public static void WriteNullable(this BinaryWriter writer, decimal? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }

    public static void WriteNullable(this BinaryWriter writer, byte? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }

    public static void WriteNullable(this BinaryWriter writer, bool? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }

    /// <summary>
    /// value.Value resolves to the Write(DateTime) extension above, because BinaryWriter has no
    /// DateTime overload, so the payload is the round-trip string.
    /// </summary>
    public static void WriteNullable(this BinaryWriter writer, DateTime? value)
    {
        writer.Write(value.HasValue);
        if (value.HasValue)
            writer.Write(value.Value);
    }
    #endregion Nullable IO
}
