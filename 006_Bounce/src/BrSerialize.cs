/*
 * Reads and writes a flat binary byte stream. Reader walks a NativeArray<byte> with a byte cursor,
 * and Writer appends to a NativeList<byte>. Nearly every method is a thin forwarder to
 * NativeHelpers or BrSerializeHelpers, chosen by overload on the collection type. Reader methods
 * hand over the buffer and the cursor by ref, so the helper moves the cursor past whatever it
 * consumed. Each read starts at the current cursor, so data must be read back with the counterpart
 * of each Write call, in the same order. IBrSerializable types supply a deserializer delegate that
 * receives this Reader and reads through the same cursor.
 */
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using System.Collections.Generic;
using Bounce.Unmanaged;
using Bounce.ManagedCollections;
using Unity.Mathematics;

public static class BrSerialize 
{
    /// <summary>
    /// Equals the byte.MaxValue - 1 default (255 - 1 = 254) taken by the maxLength parameter of the
    /// Small read and write methods.
    /// </summary>
    public const int SMALL_COLLECTION_MAX_LENGTH= 254;

    /// <summary>
    /// Stateful cursor over a buffer it does not allocate. Because it is a class, helpers handed
    /// this instance and the caller's later reads all share one offset.
    /// </summary>
    public sealed class Reader 
    {
        /// <summary>
        /// Buffer being read. It arrives only through Reset or Clone, and nothing in the Reader
        /// disposes it.
        /// </summary>
        NativeArray<byte> _data;
        /// <summary>
        /// Index of the next unread byte. Every read adds the number of bytes it consumed,
        /// SkipBytes adds a count, and Seek and Reset set it directly.
        /// </summary>
        int _byteOffset;

        public int Length 
        {
            get { return _data.Length; }
        }

        public int BytesRead
        { 
            get { return _byteOffset; } 
        }

        public int BytesRemaining
        { 
            // For example, a 100-byte buffer after 30 bytes have been read gives 70.
            get { return _data.Length - _byteOffset; } 
        }
        
        /// <summary>
        /// Rebinds this instance to another buffer so it can be reused. startingByteOffset lets
        /// reading begin partway into the data instead of at byte 0.
        /// </summary>
        public void Reset(NativeArray<byte> data, int startingByteOffset = 0)
        {
            _data         = data;
            _byteOffset = startingByteOffset;
        }

        /// <summary>
        /// The copy points at the same buffer memory but has its own cursor, so reading through the
        /// clone leaves src's position unchanged.
        /// </summary>
        public static Reader Clone(Reader src) 
        {
            return new Reader { _data = src._data,  _byteOffset = src._byteOffset }; 
        }

        /// <summary>
        /// Decodes one unmanaged T at the cursor through NativeHelpers, which moves the cursor past
        /// it. The typed Read, ReadCollection and ReadString overloads below follow this same
        /// pattern.
        /// </summary>
        public void Read<T>(out T thing) where T : unmanaged 
        {
	        NativeHelpers.DeserializeUnmanagedAndAdvance(_data, ref _byteOffset, out thing);
        }
        /// <summary>
        /// Reads the value with Read and then byte-swaps it. For a little-endian read, bytes 12 34
        /// give 0x3412, which the swap turns into 0x1234.
        /// </summary>
        public void ReadBigEndian(out ushort thing)
        {
            Read(out thing);
            thing= System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(thing);
        }
        public void ReadBigEndian(out short thing)
        {
            Read(out thing);
            thing= System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(thing);
        }
        public void ReadBigEndian(out uint thing)
        {
            Read(out thing);
            thing= System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(thing);
        }
        public void ReadBigEndian(out int thing)
        {
            Read(out thing);
            thing= System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(thing);
        }
        public void ReadBigEndian(out ulong thing)
        {
            Read(out thing);
            thing= System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(thing);
        }
        public void ReadBigEndian(out long thing)
        {
            Read(out thing);
            thing= System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(thing);
        }
        /// <summary>
        /// Overloads without an Allocator argument leave the allocator choice to NativeHelpers.
        /// Pass one to control the lifetime of the returned container.
        /// </summary>
        public void ReadCollection<T>(out NativeArray<T> arrOfThings) where T : unmanaged 
        {
            NativeHelpers.DeserializeAndAdvance(_data, ref _byteOffset, out arrOfThings);
        }
        public void ReadCollection<T>(out NativeArray<T> arrOfThings, Allocator allocator) where T : unmanaged 
        {
	        NativeHelpers.DeserializeAndAdvance(_data, ref _byteOffset, out arrOfThings, allocator);
        }
        public void ReadCollection<T>(out NativeList<T> listOfThings) where T : unmanaged 
        {
            NativeHelpers.DeserializeAndAdvance(_data, ref _byteOffset, out listOfThings);
        }
        public void ReadCollection<T>(out NativeList<T> listOfThings, Allocator allocator) where T : unmanaged 
        {
            NativeHelpers.DeserializeAndAdvance(_data, ref _byteOffset, out listOfThings, allocator);
        }
        /// <summary>
        /// NativeSharedIntArray reads itself through this Reader rather than the raw buffer, so it
        /// advances the same shared cursor.
        /// </summary>
        public void ReadCollection(out NativeSharedIntArray listOfThings) 
        {
            NativeSharedIntArray.DeserializeAndAdvance(this, out listOfThings);
        }
        public void ReadCollection<T>(out NativeGreedyList<T> listOfThings) where T : unmanaged 
        {
            NativeHelpers.DeserializeAndAdvance(_data, ref _byteOffset, out listOfThings);
        }
        public void ReadCollection<T>(out T[] arrOfThings) where T : unmanaged
        {
            NativeHelpers.DeserializeAndAdvanceManagedArrayOfUnmanaged(_data, ref _byteOffset, out arrOfThings);
        }
        /// <summary>
        /// Routed through ReadBrSerializable with the type's own Deserialize. This matches
        /// Writer.WriteCollection, which writes the array with WriteBrSerializable.
        /// </summary>
        public void ReadCollection<T>(out ReadOnlyArrayOfUnmanaged<T> arrOfThings) 
            where T : unmanaged, System.IEquatable<T>
        {
            ReadBrSerializable(ReadOnlyArrayOfUnmanaged<T>.Deserialize, out arrOfThings);
        }
        /// <summary>
        /// maxLength is a byte, so it can be at most 255. It defaults to 254, and the same
        /// parameter appears on ReadSmallCollectionInto and ReadSmallString.
        /// </summary>
        public void ReadSmallCollection<T>(out T[] arrOfThings, byte maxLength = byte.MaxValue -1) where T : unmanaged
        {
            NativeHelpers.DeserializeAndAdvanceSmallManagedArrayOfUnmanaged(_data, maxLength, ref _byteOffset, out arrOfThings);
        }
        /// <summary>
        /// Appends the decoded items to dst, so elements already in dst stay ahead of them.
        /// </summary>
        public void ReadSmallCollectionInto<T>(NativeList<T> dst, byte maxLength = byte.MaxValue -1) where T : unmanaged
        {
             NativeHelpers.DeserializeAndAppendSmallCollectionInto(_data, maxLength, ref _byteOffset, dst);
        }
        public void ReadCollection<T>(out List<T> arrOfThings) where T : unmanaged
        {
            NativeHelpers.DeserializeAndAdvanceManagedListOfUnmanaged(_data, ref _byteOffset, out arrOfThings);
        }
        public void ReadCollection<T>(out BList<T> arrOfThings) where T : unmanaged
        {
            NativeHelpers.DeserializeAndAdvanceManagedListOfUnmanaged(_data, ref _byteOffset, out arrOfThings);
        }
        public void ReadCollectionOfStrings(out BList<string> arrOfThings) 
        {
            NativeHelpers.DeserializeAndAdvanceListOfStrings(_data, ref _byteOffset, out arrOfThings);
        }
        public void ReadCollectionOfStrings(out string[] arrOfThings) 
        {
            NativeHelpers.DeserializeAndAdvanceArrayOfStrings(_data, ref _byteOffset, out arrOfThings);
        }
        public void ReadCollectionOfStrings<T>(out Dictionary<T, string> dict) where T : unmanaged, System.IEquatable<T>
        {
            NativeHelpers.DeserializeAndAdvanceManagedDictOfStrings(_data, ref _byteOffset, out dict);
        }
        public void ReadString(out string str) 
        {
            NativeHelpers.DeserializeAndAdvance(_data, ref _byteOffset, out str);
        }
        public void ReadSmallString(out string str, byte maxLength = byte.MaxValue -1) 
        {
            NativeHelpers.DeserializeSmallAndAdvance(_data, maxLength, ref _byteOffset, out str);
        }
        public void ReadCollection<K, V>(out Dictionary<K, V> dict)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.DeserializeAndAdvanceManagedDictOfUnmanaged(_data, ref _byteOffset, out dict);
        }

        public void ReadCollectionOfCollections<K, V>(out Dictionary<K, NativeArray<V>> dict)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.DeserializeAndAdvanceManagedDictOfNative(_data, ref _byteOffset, out dict);
        }
        public void ReadCollectionOfCollections<K, V>(out Dictionary<K, NativeList<V>> dict)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.DeserializeAndAdvanceManagedDictOfNative(_data, ref _byteOffset, out dict);
        }
        public void ReadCollectionOfCollections<K0, K1, V>(out Dictionary<K0, NativeHashMap<K1, V>> dict)  
            where K0 : unmanaged, System.IEquatable<K0>
            where K1 : unmanaged, System.IEquatable<K1>
            where V : unmanaged 
        {
            NativeHelpers.DeserializeAndAdvanceManagedDictOfNative(_data, ref _byteOffset, out dict);
        }
        public void ReadCollection<K, V>(out NativeParallelHashMap<K, V> map)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.DeserializeAndAdvance(_data, ref _byteOffset, out map);
        }
        public void ReadCollection<K, V>(out NativeHashMap<K, V> map)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.DeserializeAndAdvance(_data, ref _byteOffset, out map);
        }
        public void ReadCollection<V>(out NativeParallelHashSet<V> set)  
            where V : unmanaged, System.IEquatable<V>
        {
            NativeHelpers.DeserializeAndAdvance(_data, ref _byteOffset, out set);
        }

        /// <summary>
        /// The Into variants add decoded items to a container the caller already created, instead
        /// of producing a new one through an out parameter.
        /// </summary>
        public void ReadCollectionInto<T>(NativeList<T> listOfThings) where T : unmanaged 
        {
            NativeHelpers.DeserializeAppendAndAdvance(_data, ref _byteOffset, listOfThings);
        }
        public void ReadCollectionInto<T>(NativeGreedyList<T> listOfThings) where T : unmanaged 
        {
            NativeHelpers.DeserializeAppendAndAdvance(_data, ref _byteOffset, listOfThings);
        }
        public void ReadCollectionInto<T>(List<T> arrOfThings) where T : unmanaged
        {
            NativeHelpers.DeserializeAppendAndAdvance(_data, ref _byteOffset, arrOfThings);
        }
        public void ReadCollectionInto<T>(BList<T> arrOfThings) where T : unmanaged
        {
            NativeHelpers.DeserializeAppendAndAdvance(_data, ref _byteOffset, arrOfThings);
        }
        public void ReadCollectionInto<K, V>(Dictionary<K, V> dict)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.DeserializeAppendAndAdvanceManagedDictOfUnmanaged(_data, ref _byteOffset, dict);
        }
        public void ReadCollectionOfStringsInto<K>(Dictionary<K, string> dict)  
            where K : unmanaged, System.IEquatable<K>
        {
            NativeHelpers.DeserializeAppendAndAdvanceManagedDictOfStrings(_data, ref _byteOffset, dict);
        }

        public void ReadCollectionOfCollectionsInto<K, V>(Dictionary<K, NativeArray<V>> dict)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.DeserializeAppendAndAdvanceManagedDictOfNative(_data, ref _byteOffset, dict);
        }
        public void ReadCollectionOfCollectionsInto<K, V>(Dictionary<K, NativeList<V>> dict)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.DeserializeAppendAndAdvanceManagedDictOfNative(_data, ref _byteOffset, dict);
        }
        public void ReadCollectionOfCollectionsInto<K0, K1, V>(Dictionary<K0, NativeHashMap<K1, V>> dict)  
            where K0 : unmanaged, System.IEquatable<K0>
            where K1 : unmanaged, System.IEquatable<K1>
            where V : unmanaged 
        {
            NativeHelpers.DeserializeAppendAndAdvanceManagedDictOfNative(_data, ref _byteOffset, dict);
        }
        public void ReadCollectionInto<K, V>(NativeParallelHashMap<K, V> map)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.DeserializeAppendAndAdvance(_data, ref _byteOffset, map);
        }
        public void ReadCollectionInto<V>(NativeParallelHashSet<V> set)  
            where V : unmanaged, System.IEquatable<V>
        {
            NativeHelpers.DeserializeAppendAndAdvance(_data, ref _byteOffset, set);
        }

        public void ReadCollectionOfStringsInto(BList<string> arrOfThings) 
        {
            NativeHelpers.DeserializeAppendAndAdvanceListOfStrings(_data, ref _byteOffset, arrOfThings);            
        }






        //
        // Simple support method to read a type which is annotated with IBrSerializable
        //
        public void ReadBrSerializable<T>(BrSerializeHelpers.BrDeserializer<T> deserializer, out T obj) 
            where T : IBrSerializable
        {
            // Passes this Reader, not the raw buffer, so the deserializer's own Read calls advance
            // the shared cursor.
            BrSerializeHelpers.DeserializeAndAdvance(this, deserializer, out obj);
        }
        /// <summary>
        /// Calls the deserializer directly, with no BrSerializeHelpers wrapping. It pairs with
        /// Writer.WriteBrSerializableNonDefault, which likewise calls Serialize directly.
        /// </summary>
        public void ReadBrSerializableNonDefault<T>(BrSerializeHelpers.BrDeserializer<T> deserializer, out T obj) 
            where T : IBrSerializable
        {
            deserializer(this, out obj);
        }
        
        /// <summary>
        /// The collection forms decode each element through deserializer via BrSerializeHelpers,
        /// producing an array, List or BList. The Into forms append to a list the caller supplies.
        /// </summary>
        public void ReadCollectionOfBrSerializable<T>(BrSerializeHelpers.BrDeserializer<T> deserializer, out T[] obj) 
            where T : IBrSerializable
        {
            BrSerializeHelpers.DeserializeAndAdvance(this, deserializer, out obj);
        }
        public void ReadCollectionOfBrSerializable<T>(BrSerializeHelpers.BrDeserializer<T> deserializer, out List<T> obj) 
            where T : IBrSerializable
        {
            BrSerializeHelpers.DeserializeAndAdvance(this, deserializer, out obj);
        }
        public void ReadCollectionOfBrSerializable<T>(BrSerializeHelpers.BrDeserializer<T> deserializer, out BList<T> obj) 
            where T : IBrSerializable
        {
            BrSerializeHelpers.DeserializeAndAdvance(this, deserializer, out obj);
        }
        public void ReadCollectionOfBrSerializableInto<T>(BrSerializeHelpers.BrDeserializer<T> deserializer, List<T> obj)
            where T : IBrSerializable
        {
            BrSerializeHelpers.DeserializeAppendAndAdvance(this, deserializer, obj);
        }
        public void ReadCollectionOfBrSerializableInto<T>(BrSerializeHelpers.BrDeserializer<T> deserializer, BList<T> obj)
            where T : IBrSerializable
        {
            BrSerializeHelpers.DeserializeAppendAndAdvance(this, deserializer, obj);
        }
        /// <summary>
        /// Copies raw bytes with no length prefix, so count must come from elsewhere, typically
        /// what the writer emitted with WriteBytes. The hard assert rejects a copy running past the
        /// end, e.g. cursor 90 with count 20 on a 100-byte buffer (110 &gt; 100).
        /// </summary>
        public unsafe void ReadBytesInto(void* dstPtr, int count)
        {
            Bounce.BDebug.AssertHard(_byteOffset + count <= _data.Length);
            // The source pointer is the buffer start plus the cursor. MemCpy on this pointer does
            // no bounds checking of its own, which is why the range is asserted first.
            byte* bytes = (byte*)(_data.GetUnsafePtr() ) + _byteOffset;
            
            Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemCpy(dstPtr, bytes, count);

            _byteOffset+= count;
        }
        /// <summary>
        /// Pins dstArr with fixed so the garbage collector cannot move it while the pointer
        /// overload copies into it. A count larger than the array is stopped by the assert first.
        /// </summary>
        public unsafe void ReadBytesInto(byte[] dstArr, int count)
        {
            Bounce.BDebug.AssertHard(count <= dstArr.Length, "Asked to more bytes into array that array can handle");
            
            fixed(byte* dstPtr = dstArr) 
            {
                ReadBytesInto(dstPtr, count);
            }
        }

        /// <summary>
        /// Moves the cursor forward relative to its current position, while Seek sets an absolute
        /// position. No range check is made here.
        /// </summary>
        public void SkipBytes(int count)
        {
            _byteOffset+= count;
        }
        public void Seek(int offset)
        {
            // An offset equal to Length is accepted and leaves zero bytes remaining.
            Bounce.BDebug.AssertHard(offset <= _data.Length, "Asked to seek to location outside source data range");
            _byteOffset=offset;
        }
    }
    /// <summary>
    /// A struct around a NativeList handle. Copies of a Writer, including the copies passed to
    /// helpers as this, all append to the same list storage.
    /// </summary>
    public struct Writer 
    {
        /// <summary>
        /// Output buffer supplied by the constructor. Within this struct it is disposed only by
        /// Dispose(JobHandle).
        /// </summary>
        NativeList<byte> _data;
        
        /// <summary>
        /// Counts the whole list, so bytes already in the list when the writer was built are
        /// included.
        /// </summary>
        public int BytesWritten
        {
            get { return _data.Length; }
        }
        
        public Writer(NativeList<byte> data) 
        {
            _data= data;
        }

        /// <summary>
        /// Schedules disposal of the list once jh completes. After that, every copy of this writer
        /// and any handle from GetInternalData refers to freed storage.
        /// </summary>
        public void Dispose(JobHandle jh) 
        {
            _data.Dispose(jh);
        }
        public ReservedSpace<T> ReserveSpaceForUnmanaged<T>() where T : unmanaged
        {
            return NativeHelpers.ReserveSpaceForSerialize<T>(_data);
        }

        /// <summary>
        /// The WriteBytes overloads append raw bytes with no length prefix. The reader must know
        /// the count when it calls ReadBytesInto or SkipBytes.
        /// </summary>
        public unsafe void WriteBytes(void* ptr, int len)
        {
            _data.AddRange(ptr, len);
        }
        public void WriteBytes(NativeArray<byte> bytes) 
        {
            _data.AddRange(bytes);
        }
        public void WriteBytes(ReadOnlySpan<byte> bytes) 
        {
            _data.AddRange(bytes);
        }  
        public void Write<T>(T thing) where T : unmanaged
        {
            NativeHelpers.SerializeUnmanagedAndAppend(_data, thing);
        }
        public void Write<T>(ref T thing) where T : unmanaged
        {
            NativeHelpers.SerializeUnmanagedAndAppend(_data, ref thing);
        }
        public void WriteCollection<T>(NativeArray<T> arrOfThings) where T : unmanaged
        {
            NativeHelpers.SerializeAndAppend(_data, arrOfThings);
        }
        public void WriteCollection<T>(NativeList<T> listOfThings) where T : unmanaged
        {
            NativeHelpers.SerializeAndAppend(_data, listOfThings);
        }
        public void WriteCollection(NativeSharedIntArray src) 
        {
            // NativeSharedIntArray serializes itself through a copy of this writer, and that copy
            // appends to the same list.
            src.SerializeAndAppend(this);
        }
        public void WriteCollection<T>(NativeGreedyList<T> listOfThings) where T : unmanaged
        {
            NativeHelpers.SerializeAndAppend(_data, listOfThings);
        }
        public void WriteCollection<T>(T[] arrOfThings) where T : unmanaged
        {
            NativeHelpers.SerializeAndAppendManagedArrayOfUnmanaged(_data, arrOfThings);
        }
        public void WriteCollection<T>(ReadOnlyArrayOfUnmanaged<T> arrOfThings) 
                    where T : unmanaged, System.IEquatable<T>
        {
            // Written through WriteBrSerializable so it matches Reader.ReadCollection, which uses
            // ReadBrSerializable with ReadOnlyArrayOfUnmanaged<T>.Deserialize.
            WriteBrSerializable(arrOfThings);
        }
        /// <summary>
        /// Counterparts of ReadSmallCollection and ReadSmallCollectionInto. Both sides take a byte
        /// maxLength that defaults to 254.
        /// </summary>
        public void WriteSmallCollection<T>(T[] arrOfThings, byte maxLength = byte.MaxValue -1) where T : unmanaged
        {
            NativeHelpers.SerializeAndAppendSmallManagedArrayOfUnmanaged(_data, arrOfThings, maxLength);
        }
        public void WriteSmallCollection<T>(NativeList<T> arrOfThings, byte maxLength = byte.MaxValue -1) where T : unmanaged
        {
            NativeHelpers.SerializeAndAppendSmallCollection(_data, arrOfThings, maxLength);
        }
        public void WriteCollection<T>(List<T> arrOfThings) where T : unmanaged
        {
            NativeHelpers.SerializeAndAppendMangedListOfUnmanaged(_data, arrOfThings);
        }
        public void WriteCollection<T>(BList<T> arrOfThings) where T : unmanaged
        {
            NativeHelpers.SerializeAndAppendMangedListOfUnmanaged(_data, arrOfThings);
        }
        public void WriteString(string str) 
        {
            NativeHelpers.SerializeAndAppend(_data, str);
        }
        public void WriteSmallString(string str, byte maxLength = byte.MaxValue -1) 
        {
            NativeHelpers.SerializeSmallAndAppend(_data, str, maxLength);
        }
        public void WriteCollection<V>(NativeParallelHashSet<V> set)  
            where V : unmanaged, System.IEquatable<V>
        {
            NativeHelpers.SerializeAndAppend(_data, set);
        }

        public void WriteCollection<K, V>(Dictionary<K, V> dict)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.SerializeAndAppendManagedDictOfUnmanaged(_data, dict);
        }
        public void WriteCollectionOfStrings<K>(Dictionary<K, string> dict)  
            where K : unmanaged, System.IEquatable<K>
        {
            NativeHelpers.SerializeAndAppendManagedDictOfStrings(_data, dict);
        }
        public void WriteCollectionOfStrings(BList<string> list) 
        {
            // A null list is written as a zero-length portion with no buffer.
            if (list == null) 
            {
                NativeHelpers.SerializeAndAppendPortionOfManagedArrayOfStrings(_data, null, 0);
            }
            else
            {
                // GetBufferUnsafe returns the backing array along with the used count, and only
                // the first count entries are passed on.
                var arr= list.GetBufferUnsafe(out var count);
                NativeHelpers.SerializeAndAppendPortionOfManagedArrayOfStrings(_data, arr, count);
            }
        }
        public void WriteCollectionOfCollections<K, V>(Dictionary<K, NativeArray<V>> dict)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.SerializeAndAppendManagedDictOfNative(_data, dict);
        }
        public void WriteCollectionOfCollections<K, V>(Dictionary<K, NativeList<V>> dict)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.SerializeAndAppendManagedDictOfNative(_data, dict);
        }
        public void WriteCollectionOfCollections<K0, K1, V>(Dictionary<K0, NativeHashMap<K1, V>> dict)  
            where K0 : unmanaged, System.IEquatable<K0>
            where K1 : unmanaged, System.IEquatable<K1>
            where V : unmanaged 
        {
            NativeHelpers.SerializeAndAppendManagedDictOfNative(_data, dict);
        }
        public void WriteCollection<K, V>(NativeHashMap<K, V> map)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.SerializeAndAppend(_data, map);
        }
        public void WriteCollection<K, V>(NativeParallelHashMap<K, V> map)  
            where K : unmanaged, System.IEquatable<K>
            where V : unmanaged 
        {
            NativeHelpers.SerializeAndAppend(_data, map);
        }

        //
        // Simple support method to write a type which is annotated with IBrSerializable
        //
        public void WriteBrSerializable<T>(T obj) where T : IBrSerializable
        {
            // Goes through BrSerializeHelpers, unlike WriteBrSerializableNonDefault, which calls
            // obj.Serialize directly. Its Reader counterpart is ReadBrSerializable.
            BrSerializeHelpers.SerializeAndAppend(this, obj);
        }
        public void WriteBrSerializableNonDefault<T>(T obj) where T : IBrSerializable
        {
            obj.Serialize(this);
        }
        /// <summary>
        /// Overloads for List, IReadOnlyList and BList each pass the whole collection to
        /// BrSerializeHelpers. The ReadCollectionOfBrSerializable overloads read them back.
        /// </summary>
        public void WriteCollectionOfBrSerializable<T>( List<T> list) where T : IBrSerializable
        {
            BrSerializeHelpers.SerializeAndAppend(this, list);
        }
        public void WriteCollectionOfBrSerializable<T>(IReadOnlyList<T> list) where T : IBrSerializable
        {
            BrSerializeHelpers.SerializeAndAppend(this, list);
        }
        public void WriteCollectionOfBrSerializable<T>(BList<T> list) where T : IBrSerializable
        {
            BrSerializeHelpers.SerializeAndAppend(this, list);
        }
        /// <summary>
        /// Returns the live list handle, not a copy of its bytes. Later writes show up in it, and
        /// disposing it frees the writer's storage.
        /// </summary>
        public Unity.Collections.NativeList<byte> GetInternalData()
        {
            return _data;
        }
    }
}
