/*
 * Binary read and write helpers built on BrSerialize. A single value is written with a leading
 * bool that marks the default value. A collection is written with a leading int count, where -1
 * marks null. The SerializeAndAppend overloads write through a Writer, and the
 * DeserializeAndAdvance and DeserializeAppendAndAdvance overloads read back through a Reader with
 * a caller-supplied BrDeserializer, so each read must use the same shape as the write it matches.
 * Collection elements carry no per-element default flag.
 */
using System;
using System.Collections.Generic;
using static BrSerialize;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using Unity.Collections;

public static class BrSerializeHelpers
{
    /// <summary>
    /// Reads one value at the reader's current position into val, so the helpers need no knowledge
    /// of each type's byte layout.
    /// </summary>
    public delegate void BrDeserializer<T>(BrSerialize.Reader reader, out T val);

    #region serializers
    public static byte[] SerializeToByteArray<T>(T thing) where T : IBrSerializable
    {
        // The list starts with room for 128 bytes and is disposed when the using block ends, so
        // ToArray must copy the bytes out before the block is left.
        using (var data = new NativeList<byte>(128, Allocator.TempJob))
        {
            var writer = new BrSerialize.Writer(data);
            writer.WriteBrSerializableNonDefault(thing);
            return data.ToArray();
        }
    }
    #endregion

    #region deserializers
    public static void DeserializeFromByteArray<T>(BrSerialize.Reader reader, byte[] data, BrDeserializer<T> deserializer, out T thing) where T : IBrSerializable
    {
        // The managed array is viewed as a temporary NativeArray so the reader can be pointed at
        // it, and Reset with offset 0 starts reading at the first byte of data.
        data.ManagedArrayOfUnmanagedAsTempNativeArray(out NativeArray<byte> tempArr);
        reader.Reset(tempArr, 0);
        reader.ReadBrSerializableNonDefault(deserializer, out thing);
    }
    #endregion

    #region SerializeAndAppend for Writer
    public static void SerializeAndAppend<T>(BrSerialize.Writer writer, T thing) where T : IBrSerializable
    {
        // EqualityComparer treats null reference types and structs equal to default as default. In
        // that case only the flag is written, so a true flag is never followed by a payload.
        var isDefault = EqualityComparer<T>.Default.Equals(thing, default);
        writer.Write(isDefault);
        if (!isDefault)
        {
            thing.Serialize(writer);
        }
    }

    /// <summary>
    /// The count goes first so the reader knows how many elements to consume. Since -1 can never be
    /// a real count, it can mark null. An empty list writes 0 and nothing more.
    /// </summary>
    public static void SerializeAndAppend<T>(BrSerialize.Writer writer, List<T> arrOfThings) where T : IBrSerializable
    {
        // Null sentinel
        if (arrOfThings == null)
        {
            writer.Write(-1);
            return;
        }
        var count = arrOfThings.Count;
        writer.Write(count);
        for (int i = 0; i < count; i++)
        {
            arrOfThings[i].Serialize(writer);
        }
    }

    public static void SerializeAndAppend<T>(BrSerialize.Writer writer, IReadOnlyList<T> arrOfThings) where T : IBrSerializable
    {
        // Null sentinel
        if (arrOfThings == null)
        {
            writer.Write(-1);
            return;
        }
        var count = arrOfThings.Count;
        writer.Write(count);
        for (int i = 0; i < count; i++)
        {
            arrOfThings[i].Serialize(writer);
        }
    }

    public static void SerializeAndAppend<T>(BrSerialize.Writer writer, BList<T> arrOfThings) where T : IBrSerializable
    {
        // Null sentinel
        if (arrOfThings == null)
        {
            writer.Write(-1);
            return;
        }
        // The size reported by GetBufferUnsafe is written as the count, and exactly that many
        // buffer entries follow, so the count and the payload stay in step.
        var buffer = arrOfThings.GetBufferUnsafe(out int bufferSize);
        writer.Write(bufferSize);
        for (int i = 0; i < bufferSize; i++)
        {
            buffer[i].Serialize(writer);
        }
    }
    #endregion

    #region DeserializeAndAdvance from Reader
    /// <summary>
    /// Mirrors the single-value SerializeAndAppend: a true flag yields default without calling the
    /// deserializer, and a false flag hands the following bytes to the deserializer.
    /// </summary>
    public static void DeserializeAndAdvance<T>(BrSerialize.Reader reader, BrDeserializer<T> deserializer, out T thing) where T : IBrSerializable
    {
        reader.Read(out bool isDefault);
        if (isDefault)
            thing = default;
        else
        {
            deserializer(reader, out thing);
        }
    }

    public static void DeserializeAndAdvance<T>(BrSerialize.Reader reader, BrDeserializer<T> deserializer, out T[] arrOfThings) where T : IBrSerializable
    {
        // Null sentinel check
        reader.Read(out int entriesCount);
        // -1 restores null. Any other negative count cannot come from the writers here, so it is
        // rejected.
        if (entriesCount == -1)
        {
            arrOfThings = null;
            return;
        }
        if (entriesCount < 0)
            throw new FormatException($"Invalid entries count {entriesCount}");
        // Grow as entries are read so a corrupt count cannot force a huge up-front allocation
        var readThings = new List<T>();
        for (int _ = 0; _ < entriesCount; ++_)
        {
            deserializer(reader, out T thingFromReader);
            readThings.Add(thingFromReader);
        }
        // A count of 0 gives an empty array, not null.
        arrOfThings = readThings.ToArray();
    }

    public static void DeserializeAndAdvance<T>(BrSerialize.Reader reader, BrDeserializer<T> deserializer, out List<T> listOfThings) where T : IBrSerializable
    {
        // Null sentinel check
        reader.Read(out int entriesCount);
        if (entriesCount == -1)
        {
            listOfThings = null;
            return;
        }
        if (entriesCount < 0)
            throw new FormatException($"Invalid entries count {entriesCount}");
        // Grow as entries are read so a corrupt count cannot force a huge up-front allocation
        listOfThings = new List<T>();
        for (int _ = 0; _ < entriesCount; ++_)
        {
            deserializer(reader, out T thingFromReader);
            listOfThings.Add(thingFromReader);
        }
    }

    public static void DeserializeAndAdvance<T>(BrSerialize.Reader reader, BrDeserializer<T> deserializer, out BList<T> listOfThings) where T : IBrSerializable
    {
        // Null sentinel check
        reader.Read(out int entriesCount);
        if (entriesCount == -1)
        {
            listOfThings = null;
            return;
        }
        if (entriesCount < 0)
            throw new FormatException($"Invalid entries count {entriesCount}");
        // Grow as entries are read so a corrupt count cannot force a huge up-front allocation
        listOfThings = new BList<T>(0);
        for (int _ = 0; _ < entriesCount; ++_)
        {
            deserializer(reader, out T thingFromReader);
            listOfThings.Add(thingFromReader);
        }
    }
    #endregion

    #region DeserializeAppendAndAdvance from Reader
    /// <summary>
    /// Appends to the caller's list instead of replacing it, so existing entries stay ahead of the
    /// new ones. A count of -1 adds nothing.
    /// </summary>
    public static void DeserializeAppendAndAdvance<T>(BrSerialize.Reader reader, BrDeserializer<T> deserializer, List<T> listOfThings) where T : IBrSerializable
    {
        // Null sentinel check
        reader.Read(out int entriesCount);
        if (entriesCount != -1)
        {
            for (int _ = 0; _ < entriesCount; ++_)
            {
                deserializer(reader, out T thingFromReader);
                listOfThings.Add(thingFromReader);
            }
        }
    }

    public static void DeserializeAppendAndAdvance<T>(BrSerialize.Reader reader, BrDeserializer<T> deserializer, BList<T> listOfThings) where T : IBrSerializable
    {
        // Null sentinel check
        reader.Read(out int entriesCount);
        if (entriesCount != -1)
        {
            for (int i = 0; i < entriesCount; ++i)
            {
                deserializer(reader, out T thingFromReader);
                listOfThings.Add(thingFromReader);
            }
        }
    }
    #endregion
}
