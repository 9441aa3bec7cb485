using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine.LowLevel;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// Extensions for Unity native containers. Pointers and refs returned here alias container
    /// memory and stay valid only until the container is disposed or, for lists, reallocated.
    /// </summary>
    public static class NativeCollectionExtensionMethods
    {
        /// <summary>
        /// Resizing to array.Length first makes the lengths equal, which NativeArray.CopyFrom
        /// requires. Previous contents are replaced, not kept.
        /// </summary>
        public static void CopyFromNoBug<T>(this NativeList<T> list, T[] array) where T : unmanaged
        {
            list.Resize(array.Length, NativeArrayOptions.UninitializedMemory);
            list.AsArray().CopyFrom(array);
        }

        public static void AddRange<T>(this NativeList<T> dst, IReadOnlyList<T> src) where T : unmanaged {
            // The list grows once, then every new slot is overwritten, so no uninitialized element
            // stays visible. Example: Length 4 plus 3 items gives 7, with the items at 4..6.
            var oldLen = dst.Length;
            var finalLen = oldLen + src.Count;
            dst.ResizeUninitialized(finalLen);
            for (int i = 0; i < src.Count; i++)
            {
                dst[oldLen + i] = src[i];
            }
        }
        
        public static unsafe void AddRange<T>(this NativeList<T> dst, ReadOnlySpan<T> src) where T : unmanaged
        {
            // Pins the span's memory so its address stays fixed while the list copies from it.
            fixed (T* ptr = &src.GetPinnableReference())
            {
                dst.AddRange(ptr, src.Length);
            }
        }

        [BurstCompile]
        public static unsafe void AddRange<T>(this NativeList<T> dst, T[] src) where T : unmanaged {
            fixed (T* ptr = src) {
                dst.AddRange(ptr, src.Length);
            }
        }
        
        public static unsafe void AddRange<T>(this NativeList<T> dst, T[] src, int start, int count) where T : unmanaged {
            fixed (T* ptr = src)
            {
                // start and count are not checked here; the caller keeps start + count within
                // src.Length.
                var ptrOffset = ptr + start;
                dst.AddRange(ptrOffset, count);
            }
        }

        public static void AddRange<T>(this NativeList<T> dst, NativeArray<T> src, int start, int count) where T : unmanaged {
            var end = start + count;
            BDebug.AssertHard(end <= src.Length, "Asked to add range from start to {0}. However array length is {1} ", end, src.Length);

            var oldLen = dst.Length;
            var finalLen = oldLen + count;
      
            // Grow before copying so indices oldLen..finalLen-1 exist for Copy to write into.
            dst.ResizeUninitialized(finalLen);
            
            NativeArray<T>.Copy(src, start, dst, oldLen, count);
        }

        /// Write a specific type as bytes at the end of the NativeList
        public static unsafe void AddAsBytes<T>(this NativeList<byte> dst, ref T val) where T : unmanaged {
            // val may live in movable memory, so it is pinned. The sizeof(T) raw bytes are
            // appended in memory layout, padding included.
            fixed (void* ptr = &val) {
                dst.AddRange(ptr, sizeof(T));
            }
        }

        /// Write a specific type as bytes at the end of the NativeList
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void AddAsBytes<T>(this NativeList<byte> dst, T val) where T : unmanaged
        {
            // val is a by-value parameter on the stack, so its address can be taken without fixed.
            void* ptr = &val;
            dst.AddRange(ptr, sizeof(T));
        }

        public static void WriteAsBytes<T>(this NativeList<byte> dst, T val, int byteOffset) where T : unmanaged {
            // AsArray aliases the list's memory, so the write lands in the list. The list's Length
            // does not change, so byteOffset + sizeof(T) must fit within the current Length.
            dst.AsArray().WriteAsBytes(val, byteOffset);
        }
        
        /// <summary>
        /// Copies a specific type to an arbitrary place in a byte array.
        /// </summary>
        public static unsafe void WriteAsBytes<T>(this NativeArray<byte> dst, T val, int byteOffset) where T : unmanaged {
            // No bounds check: byteOffset + sizeof(T) must not exceed dst.Length.
            var ptr = (byte*)dst.GetUnsafePtr() + byteOffset;
            *(T*)ptr = val;
        }

        /// <summary>
        /// Reads a buffer item as the desired type, assuming that it is valid type. It is an error to ask to read a type that does
        /// not fit, however this check is not performed. It is up to you to ensure that the type you are reading is valid at the offset.
        /// </summary>
        public static ref T ReadFromBytes<T>(this NativeList<byte> dst, int byteOffset) where T : unmanaged
        {
            // The returned ref points into the list's buffer; growing the list past its capacity
            // reallocates it and leaves the ref dangling.
            return ref dst.AsArray().ReadFromBytes<T>(byteOffset);
        }
        
        /// <summary>
        /// Reads a buffer item as the desired type, assuming that it is valid type. It is an error to ask to read a type that does
        /// not fit, however this check is not performed. It is up to you to ensure that the type you are reading is valid at the offset.
        /// </summary>
        public static unsafe ref T ReadFromBytes<T>(this NativeArray<byte> dst, int byteOffset) where T : unmanaged
        {
            var ptr = (byte*)dst.GetUnsafePtr() + byteOffset;
            // The bytes at byteOffset are reinterpreted as T with no size or bounds check.
            return ref UnsafeUtility.AsRef<T>(ptr);
        }
        
        [BurstCompile]
        public static T Peek<T>(this NativeList<T> list) where T : unmanaged
        {
            // Precondition: the list is not empty. TryPeek covers that case.
            return list[list.Length - 1];
        }
        
        [BurstCompile]
        public static bool TryPeek<T>(this NativeList<T> list, out T elem) where T : unmanaged
        {
            var len = list.Length;
            if (len == 0)
            {
                elem = default;
                return false;
            }

            elem = list[len - 1];
            return true;
        }
        
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static T Pop<T>(this NativeList<T> list) where T : unmanaged
        {
            // The last element is read before shrinking, because after the resize its slot lies
            // outside Length.
            var val = list[list.Length - 1];
            list.Resize(list.Length-1, NativeArrayOptions.UninitializedMemory);
            return val;
        }
        [BurstCompile]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TryPop<T>(this NativeList<T> list, out T elem) where T : unmanaged
        {
            if (list.Length == 0)
            {
                elem = default;
                return false;
            }
       
            elem = list[list.Length - 1];
            list.Resize(list.Length-1, NativeArrayOptions.UninitializedMemory);
                
            return true;
        }
        
        /// <summary> Appends the last n elements of this list to the destination list, last element first.
        /// The last n elements are removed from this list </summary>
        [BurstCompile]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void PopNInto<T>(this NativeList<T> list, int n, NativeList<T> destination) where T : unmanaged
        {
            // Walks from the end, so destination receives the elements reversed. Example: list
            // [a,b,c,d] with n = 2 appends d then c and leaves [a,b]. n must be between 0 and
            // Length.
            var end = list.Length - n; 
            for (var i = list.Length - 1; i >= end; i--) {
                var elem = list[i];
                destination.Add(elem);
            }
            list.ResizeUninitialized(list.Length - n);
        }
        
        /// <summary> Removes the last n elements from this list. </summary>
        [BurstCompile]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void DropN<T>(this NativeList<T> list, int n) where T : unmanaged
        {
            // n must not exceed Length.
            list.ResizeUninitialized(list.Length - n);
        }


        /// <summary>
        /// Only ActiveLength moves; n is not checked against it.
        /// </summary>
        [BurstCompile]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void DropN<T>(this NativeGreedyList<T> list, int n) where T : unmanaged
        {
            list.ActiveLength -= n;
        }


        /// <summary> Creates a Stream which points at the memory of the NativeArray. The Stream does not copy.
        /// This means that changes to the data held by the NativeArray are visible through the stream.
        /// </summary>
        public static unsafe UnmanagedMemoryStream AsUnmanagedReadStream<T>(this NativeArray<T> arr) where T : unmanaged =>
            new ((byte*)arr.GetUnsafeReadOnlyPtr(), NativeHelpers.CalcNativeArrayByteSize<T>(arr.Length));
        
        /// <summary>
        /// For bytes the element count is the byte length. The stream reads the array in place, so
        /// it is only usable while the array is alive.
        /// </summary>
        public static unsafe UnmanagedMemoryStream AsUnmanagedReadStream(this NativeArray<byte> arr) =>
            new ((byte*)arr.GetUnsafeReadOnlyPtr(), arr.Length);


        /// <summary>
        ///   <para>Retrieves an unsafe pointer to the element at the given index.</para>
        /// </summary>
        /// <param name="src">The NativeArray.</param>
        /// <param name="index">The index of the element to retrieve.</param>
        /// <returns>
        ///   <para>Retrieves a pointer to the element at the given index.</para>
        /// </returns>
        [BurstCompile]
        public static unsafe T* UnsafeElementPtr<T>(this NativeArray<T> src, int index) where T : unmanaged
        {
            if (index < 0 || index > src.Length)
                throw new IndexOutOfRangeException(
                    $"UnsafeElementPtr: Index is out of range in NativeArray.");

            // The offset is index * sizeof(T) bytes. Example: index 3 of 16-byte elements is 48
            // bytes past the start.
            return (T*) ((byte*) src.GetUnsafePtr() + index * sizeof(T));
        }

        /// <summary>
        ///   <para>Retrieves an unsafe pointer to the element at the given index.</para>
        /// </summary>
        /// <param name="src">The NativeList.</param>
        /// <param name="index">The index of the element to retrieve.</param>
        /// <returns>
        ///   <para>Retrieves a pointer to the element at the given index.</para>
        /// </returns>
        [BurstCompile]
        public static unsafe T* UnsafeElementPtr<T>(this NativeList<T> src, int index) where T : unmanaged
        {
            if (index < 0 || index > src.Length)
                throw new IndexOutOfRangeException(
                    $"UnsafeElementPtr: Index is out of range in NativeList.");

            return (T*) ((byte*) src.GetUnsafePtr() + index * sizeof(T));
        }
        [BurstCompile]
        public static unsafe T* UnsafeReadOnlyElementPtr<T>(this NativeArray<T> src, int index) where T : unmanaged
        {
            if (index < 0 || index > src.Length)
                throw new IndexOutOfRangeException(
                    $"UnsafeReadOnlyElementPtr: Index is out of range in NativeArray.");

            // Only read access is checked when this pointer is obtained, so it must not be written
            // through.
            return (T*) ((byte*) src.GetUnsafeReadOnlyPtr() + index * sizeof(T));
        }
        [BurstCompile]
        public static unsafe T* UnsafeReadOnlyElementPtr<T>(this NativeList<T> src, int index) where T : unmanaged
        {
            if (index < 0 || index > src.Length)
                throw new IndexOutOfRangeException(
                    $"UnsafeReadOnlyElementPtr: Index is out of range in NativeList.");

            return (T*) ((byte*) src.GetUnsafeReadOnlyPtr() + index * sizeof(T));
        }
        [BurstCompile]
        public static unsafe ref T ElementRef<T>(this NativeArray<T> src, int index) where T : unmanaged
        {
            // index must be in 0..Length-1. The ref aliases the element, so assigning through it
            // changes the array in place.
            if (index < 0 || index >= src.Length)
                throw new IndexOutOfRangeException(
                    $"ElementRef: Index is out of range in NativeArray.");

            return ref UnsafeUtility.AsRef<T>((byte*) src.GetUnsafePtr() + index * sizeof(T));
        }
        [BurstCompile]
        public static unsafe ref T ElementRef<T>(this NativeList<T> src, int index) where T : unmanaged
        {
            if (index < 0 || index >= src.Length)
                throw new IndexOutOfRangeException(
                    $"ElementRef: Index is out of range in NativeList.");

            return ref UnsafeUtility.AsRef<T>((byte*) src.GetUnsafePtr() + index * sizeof(T));
        }
        [BurstCompile]
        public static unsafe ref T ElementReadOnlyRef<T>(this NativeArray<T> src, int index) where T : unmanaged
        {
            if (index < 0 || index >= src.Length)
                throw new IndexOutOfRangeException(
                    $"ElementReadOnlyRef: Index is out of range in NativeArray.");

            return ref UnsafeUtility.AsRef<T>((byte*) src.GetUnsafeReadOnlyPtr() + index * sizeof(T));
        }
        [BurstCompile]
        public static unsafe ref T ElementReadOnlyRef<T>(this NativeList<T> src, int index) where T : unmanaged
        {
            if (index < 0 || index >= src.Length)
                throw new IndexOutOfRangeException(
                    $"ElementReadOnlyRef: Index is out of range in NativeList.");

            return ref UnsafeUtility.AsRef<T>((byte*) src.GetUnsafeReadOnlyPtr() + index * sizeof(T));
        }
        [BurstCompile]
        public static unsafe ref T ElementRef<T>(this NativeSlice<T> src, int index) where T : struct
        {
            if (index < 0 || index >= src.Length)
                throw new IndexOutOfRangeException(
                    $"ElementRef: Index is out of range in NativeSlice.");

            // A slice can view one field of a larger struct array, so its elements sit Stride
            // bytes apart rather than sizeof(T).
            return ref UnsafeUtility.AsRef<T>((byte*) src.GetUnsafePtr() + index * src.Stride);
        }
        [BurstCompile]
        public static unsafe ref T ElementReadOnlyRef<T>(this NativeSlice<T> src, int index) where T : struct
        {
            if (index < 0 || index >= src.Length)
                throw new IndexOutOfRangeException(
                    $"ElementReadOnlyRef: Index is out of range in NativeSlice.");

            return ref UnsafeUtility.AsRef<T>((byte*) src.GetUnsafeReadOnlyPtr() + index * src.Stride);
        }

        /// <summary>
        /// The ref aliases the NativeReference's storage, so assigning through it updates the
        /// stored value directly.
        /// </summary>
        public static unsafe ref T ValueRef<T>(this NativeReference<T> src) where T : unmanaged =>
            ref UnsafeUtility.AsRef<T>(src.GetUnsafePtr());

        public static unsafe ref T ValueReadOnlyRef<T>(this NativeReference<T> src) where T : unmanaged =>
            ref UnsafeUtility.AsRef<T>(src.GetUnsafeReadOnlyPtr());

        /// <summary>
        /// Retrieves a new NativeList containing all values for the given key. Allocates a new NativeList to do this.
        /// Returns a NativeList if any elements exist. Otherwise returns one only if createEvenIfEmpty is set to true.
        /// Otherwise returns an invalid NativeList.
        /// </summary>
        public static NativeList<V> GetValuesListForKey<K, V>(this NativeParallelMultiHashMap<K, V> hm, K key, Allocator allocator, 
            int initialCapacity = 1, bool createEvenIfEmpty = false)
            where K : unmanaged, IEquatable<K>
            where V : unmanaged
        {
            // On a miss the result is either an empty created list or default, whose IsCreated is
            // false. Callers check that before use or Dispose.
            if (!hm.TryGetFirstValue(key, out var val, out var iter)) {
                return createEvenIfEmpty
                    ? new NativeList<V>(0, allocator)
                    : default;
            }
      
            // A created list is owned by the caller, who must dispose it.
            var vals = new NativeList<V>(initialCapacity, allocator);
            // do-while because TryGetFirstValue has already produced the first value.
            do {
                vals.Add(val);
            } while (hm.TryGetNextValue(out val, ref iter));

            return vals;
        }
        
        /// <summary>
        /// Fills the contents of an array with a value starting at start, count many times.
        /// </summary>
        [BurstCompile]
        public static unsafe void Fill<T>(this NativeArray<T> arr, T value, int start, int count) where T : unmanaged {
            // start equal to Length is accepted; with count 0 it fills nothing.
            if (start < 0 || start > arr.Length) {
                throw new IndexOutOfRangeException("ReplicateAcrossNativeArray: Starting index is out of range in NativeArray.");
            }
            if (start + count > arr.Length) {
                throw new IndexOutOfRangeException("ReplicateAcrossNativeArray: Would replicate beyond the end of the NativeArray.");
            }
            
            var ptrScalar = &value;
            var dst= (T*) arr.GetUnsafePtr() + start;
            var dstLen = sizeof(T);

            // Copies the sizeof(T) bytes of value count times back to back. Example: start 2 and
            // count 3 write elements 2, 3 and 4.
            UnsafeUtility.MemCpyReplicate(dst, ptrScalar, dstLen, count);
        }
        /// <summary>
        /// With N elements per group and G groups, source element k of group g goes to destination
        /// g + k*G. Example N = 3, G = 2: a0 a1 a2 b0 b1 b2 becomes a0 b0 a1 b1 a2 b2.
        /// </summary>
        private static unsafe void InterleavingCopyImpl<T>(NativeArray<T> src, NativeArray<T> dst, 
            int srcStartIndex, int dstStartIndex, int numberOfElementsPerGroup, int numberOfGroupsToInterleave) where T : unmanaged {
            
            var srcPtr = (T*)src.GetUnsafeReadOnlyPtr() + srcStartIndex;
            var dstPtr = (T*)dst.GetUnsafePtr() + dstStartIndex;
            
            var sizeOfElem = sizeof(T);
            // Consecutive elements of one group land G elements apart, leaving one slot per group
            // between them.
            var dstStrideSize = numberOfGroupsToInterleave * sizeOfElem;

            for (var i = 0; i < numberOfGroupsToInterleave; i++) {
                UnsafeUtility.MemCpyStride(destination: dstPtr, destinationStride: dstStrideSize, 
                    source: srcPtr, sourceStride: sizeOfElem, sizeOf: sizeOfElem, count: numberOfElementsPerGroup);
                // Essentially we want to, for the destination, write a group of N into a stride of length numberOfGroupsToInterleave.
                //       .*..*..*..*
                //  *****...........
                dstPtr += 1;
                // The next group starts one destination element later and N source elements later.
                srcPtr += numberOfElementsPerGroup;
            }
        }
        
        /// <summary>
        /// Copies a set of elements in 'interleaved groups' from a given source into a destination array. 
        /// </summary>
        public static void InterleavingCopy<T>(this NativeArray<T> src, NativeArray<T> dst, int srcStartIndex, int dstStartIndex, 
            int numberOfElementsPerGroup, int numberOfGroupsToInterleave) where T : unmanaged {
            
            // Nothing to copy, return before potentially writing
            var totalNumberOfElements = numberOfElementsPerGroup * numberOfGroupsToInterleave; 
            if (totalNumberOfElements == 0)
                return;
            
            // Both ranges span N * G elements. Example: 3 per group times 2 groups needs 6
            // elements from srcStartIndex.
            if(src.Length < srcStartIndex + totalNumberOfElements) {
                throw new IndexOutOfRangeException("InterleavedCopy: Copy would be out of range in the source NativeArray.");
            }
            if(dst.Length < dstStartIndex + totalNumberOfElements) {
                throw new IndexOutOfRangeException("InterleavedCopy: Copy would be out of range in the source NativeArray.");
            }
           
           InterleavingCopyImpl(src, dst, srcStartIndex, dstStartIndex, numberOfElementsPerGroup, numberOfGroupsToInterleave);
        }
        
        /// <summary>
        /// Copies this arrays elements in 'interleaved groups' to the end of the destination NativeList.
        /// </summary>
        public static void AppendInterleavingCopy<T>(this NativeArray<T> src, NativeList<T> dst, int srcStartIndex, 
            int numberOfElementsPerGroup, int numberOfGroupsToInterleave) where T : unmanaged {
            
            // Nothing to copy, return before potentially writing
            var totalNumberOfElements = numberOfElementsPerGroup * numberOfGroupsToInterleave; 
            if (totalNumberOfElements == 0)
                return;
     
            if(src.Length < srcStartIndex + totalNumberOfElements) {
                throw new IndexOutOfRangeException("InterleavedCopy: Copy would be out of range in the source NativeArray.");
            }
            
            var oldDstLen = dst.Length;
            // The list grows by the full interleaved size before copying, and all the new slots
            // are then overwritten.
            dst.ResizeUninitialized(oldDstLen + totalNumberOfElements);
                
            InterleavingCopyImpl(src, dst, srcStartIndex, oldDstLen, numberOfElementsPerGroup, numberOfGroupsToInterleave);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static void Fill<T>(this NativeArray<T> arr, T value) where T : unmanaged {
            arr.Fill(value, 0, arr.Length);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static void Fill<T>(this NativeArray<T> arr, T value, int count) where T : unmanaged {
            // Fills only the first count elements.
            arr.Fill(value, 0, count);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static void Fill<T>(this NativeList<T> arr, T value, int start, int count) where T : unmanaged {
            arr.AsArray().Fill(value, start, count);
        }
       
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static void Fill<T>(this NativeList<T> arr, T value) where T : unmanaged {
            // Covers the list's current Length; capacity beyond it is untouched.
            arr.AsArray().Fill(value, 0, arr.Length);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static void Fill<T>(this NativeList<T> arr, T value, int count) where T : unmanaged {
            arr.AsArray().Fill(value, 0, count);
        }
        
        public static unsafe void MemClear<T>(this NativeArray<T> arr) where T : unmanaged {
            // Cast to long before multiplying so large arrays do not overflow int. Example:
            // 100,000,000 elements of 32 bytes is 3.2e9 bytes.
            var totalArraySize = (long)arr.Length * UnsafeUtility.SizeOf<T>();
            UnsafeUtility.MemClear(arr.GetUnsafePtr(), totalArraySize);
        }
        
        [BurstCompile]
        public static NativeArray<TKey> GetUniqueKeys<TKey, TValue>(this NativeParallelMultiHashMap<TKey, TValue> hashMap, Allocator allocator, out int keyCount)
            where TKey : struct, IEquatable<TKey>, IComparable<TKey>
            where TValue : struct 
        {
            // A multi map's key array holds one entry per value, so a key repeats once for each of
            // its values.
            var keysArray= hashMap.GetKeyArray(allocator);
            // Sorting groups equal keys so Unique can move the distinct ones to the front and
            // return their count. The array keeps its full length, and entries from keyCount on
            // are leftovers. Example: [3,1,3,2] sorts to [1,2,3,3] and gives keyCount 3.
            keysArray.Sort();
            var count = keysArray.Unique();
            keyCount = count;
            return keysArray;
        }
        
        [BurstCompile]
        public static NativeArray<TKey> GetUniqueKeys<TKey, TValue>(this NativeParallelHashMap<TKey, TValue> hashMap,  Allocator allocator, out int keyCount)
            where TKey : struct, IEquatable<TKey>, IComparable<TKey>
            where TValue : struct {
            // Keys here are already distinct, so keyCount equals the array length and the sort
            // only orders them. The caller disposes the returned array.
            var keysArray= hashMap.GetKeyArray(allocator);
            
            keysArray.Sort();
            var count = keysArray.Unique();
            keyCount = count;
            return keysArray;
        }

        /// <summary>
        /// As for a NativeParallelHashMap: the keys, sorted.
        /// </summary>
        [BurstCompile]
        public static NativeArray<TKey> GetUniqueKeys<TKey, TValue>(this NativeHashMap<TKey, TValue> hashMap,  Allocator allocator, out int keyCount)
            where TKey : struct, IEquatable<TKey>, IComparable<TKey>
            where TValue : struct {
            var keysArray= hashMap.GetKeyArray(allocator);
            
            keysArray.Sort();
            var count = keysArray.Unique();
            keyCount = count;
            return keysArray;
        }

        /// <summary>
        /// As for a NativeParallelMultiHashMap: each key once, sorted, in the first keyCount entries.
        /// </summary>
        [BurstCompile]
        public static NativeArray<TKey> GetUniqueKeys<TKey, TValue>(this NativeMultiHashMap<TKey, TValue> hashMap, Allocator allocator, out int keyCount)
            where TKey : struct, IEquatable<TKey>, IComparable<TKey>
            where TValue : struct {
            var keysArray= hashMap.GetKeyArray(allocator);
            
            keysArray.Sort();
            var count = keysArray.Unique();
            keyCount = count;
            return keysArray;
        }

        public static TValue GetOrDefault<TKey, TValue>(this NativeParallelHashMap<TKey, TValue> hashmap, TKey key, TValue defaultVal = default) 
            where TValue : unmanaged where TKey : unmanaged, IEquatable<TKey> {
            // TryGetValue sets val to default on a miss, so defaultVal is assigned explicitly.
            if (!hashmap.TryGetValue(key, out var val))
                val = defaultVal;
       
            return val;
        }
        
        public static TValue GetOrDefault<TKey, TValue>(this NativeHashMap<TKey, TValue> hashmap, TKey key, TValue defaultVal = default) 
            where TValue : unmanaged where TKey : unmanaged, IEquatable<TKey> {
            // As the NativeParallelHashMap overload: a miss gives defaultVal.
            if (!hashmap.TryGetValue(key, out var val))
                val = defaultVal;
       
            return val;
        }
        
        public static bool IsCreatedAndContainsElements<T>(this NativeList<T> list) where T : unmanaged {
            // IsCreated is checked first so Length is never read on an unallocated list.
            return list.IsCreated
                   && list.Length > 0;
        }
        
        public static bool IsCreatedAndContainsElements<T>(this NativeGreedyList<T> list) where T : unmanaged {
            return list.IsCreated
                   && list.FullLength > 0;
        }


        /// <summary> Deconstructor for unpack support. </summary>
        public static void Deconstruct<K, V>(this NativeKeyValueArrays<K, V> nkva, out NativeArray<K> keys, out NativeArray<V> vals) 
            where K : struct where V : struct {
            // Lets callers write var (keys, vals) = nkva; the returned arrays share nkva's
            // storage.
            keys = nkva.Keys;
            vals = nkva.Values;
        }
        
        /// <summary> Deconstructor for unpack support. </summary>
        public static void Deconstruct<K, V>(this KeyValue<K, V> kv, out K key, out V val)
            where K : struct, IEquatable<K> where V : struct {
            key = kv.Key;
            val = kv.Value;
        }

        /// <summary>
        /// src must hold at least dst.Length elements; exactly SizeOf&lt;T&gt;() * dst.Length bytes
        /// are copied.
        /// </summary>
        public static unsafe void UnsafeCopyFrom<T>(this NativeArray<T> dst, T* src) where T : unmanaged =>
            UnsafeUtility.MemCpy(dst.GetUnsafePtr(), src, UnsafeUtility.SizeOf<T>() * dst.Length);

        /// <summary>
        /// Returns the first matching index, or -1 when the item is absent or the array is empty.
        /// </summary>
        public static int IndexOf<T>(this NativeArray<T> arr, in T item) where T : unmanaged, IEquatable<T> {
            var len = arr.Length;

            for (var i = 0; i < len; ++i) {
                if (arr[i].Equals(item))
                    return i;
            }
            
            return -1;
        }

    }
}
