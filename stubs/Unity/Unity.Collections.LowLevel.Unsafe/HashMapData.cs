// Stand-in helper for the Unity.Collections hash containers (Unity.Collections): one real chained hash table in native memory (keys, values, chains, buckets), shared by the map, multi map and set stand-ins.
using System;
using SysUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections.LowLevel.Unsafe
{
    internal unsafe struct HashMapData
    {
        public byte* Keys;
        public byte* Values;
        public int* Next;
        public int* Buckets;
        public byte* Used;
        public int Capacity;
        public int BucketMask;
        public int Count;
        public int AllocatedIndex;
        public int FirstFree;
        public Allocator Allocator;
    }

    internal static unsafe class HashMapData<TKey, TValue>
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        static int KeySize => SysUnsafe.SizeOf<TKey>();
        static int ValueSize => SysUnsafe.SizeOf<TValue>();

        public static HashMapData* Create(int capacity, Allocator allocator)
        {
            var data = (HashMapData*)UnsafeUtility.Malloc(sizeof(HashMapData), 16, allocator);
            *data = default;
            data->Allocator = allocator;
            data->FirstFree = -1;
            Reallocate(data, Math.Max(capacity, 1));
            return data;
        }

        public static void Dispose(HashMapData* data)
        {
            FreeArrays(data);
            UnsafeUtility.Free(data, data->Allocator);
        }

        static void FreeArrays(HashMapData* data)
        {
            if (data->Keys == null)
                return;
            UnsafeUtility.Free(data->Keys, data->Allocator);
            UnsafeUtility.Free(data->Values, data->Allocator);
            UnsafeUtility.Free(data->Next, data->Allocator);
            UnsafeUtility.Free(data->Buckets, data->Allocator);
            UnsafeUtility.Free(data->Used, data->Allocator);
        }

        public static TKey KeyAt(HashMapData* data, int index) => SysUnsafe.Read<TKey>(data->Keys + (long)index * KeySize);

        public static ref TValue ValueAt(HashMapData* data, int index) => ref SysUnsafe.AsRef<TValue>(data->Values + (long)index * ValueSize);

        static int BucketOf(HashMapData* data, TKey key) => key.GetHashCode() & data->BucketMask;

        // Grows (or shrinks to fit) the entry arrays; the entries keep their indices and the chains are rebuilt.
        public static void Reallocate(HashMapData* data, int capacity)
        {
            if (capacity < data->AllocatedIndex)
                capacity = data->AllocatedIndex;
            if (data->Keys != null && data->FirstFree >= 0 && capacity != data->Capacity)
                Compact(data);
            var bucketCount = (int)System.Numerics.BitOperations.RoundUpToPowerOf2((uint)Math.Max(capacity * 2, 2));
            var keys = (byte*)UnsafeUtility.Malloc((long)capacity * KeySize, 16, data->Allocator);
            var values = (byte*)UnsafeUtility.Malloc((long)capacity * ValueSize, 16, data->Allocator);
            var next = (int*)UnsafeUtility.Malloc((long)capacity * sizeof(int), 16, data->Allocator);
            var buckets = (int*)UnsafeUtility.Malloc((long)bucketCount * sizeof(int), 16, data->Allocator);
            var used = (byte*)UnsafeUtility.Malloc(capacity, 16, data->Allocator);
            UnsafeUtility.MemClear(used, capacity);
            if (data->Keys != null)
            {
                UnsafeUtility.MemCpy(keys, data->Keys, (long)data->AllocatedIndex * KeySize);
                UnsafeUtility.MemCpy(values, data->Values, (long)data->AllocatedIndex * ValueSize);
                UnsafeUtility.MemCpy(used, data->Used, data->AllocatedIndex);
                FreeArrays(data);
            }
            data->Keys = keys;
            data->Values = values;
            data->Next = next;
            data->Buckets = buckets;
            data->Used = used;
            data->Capacity = capacity;
            data->BucketMask = bucketCount - 1;
            Rehash(data);
        }

        // Moves the used entries to the front so no free slot is left between them.
        static void Compact(HashMapData* data)
        {
            int dst = 0;
            for (int src = 0; src < data->AllocatedIndex; src++)
            {
                if (data->Used[src] == 0)
                    continue;
                if (dst != src)
                {
                    UnsafeUtility.MemCpy(data->Keys + (long)dst * KeySize, data->Keys + (long)src * KeySize, KeySize);
                    UnsafeUtility.MemCpy(data->Values + (long)dst * ValueSize, data->Values + (long)src * ValueSize, ValueSize);
                    data->Used[dst] = 1;
                    data->Used[src] = 0;
                }
                dst++;
            }
            data->AllocatedIndex = dst;
            data->FirstFree = -1;
        }

        static void Rehash(HashMapData* data)
        {
            for (int b = 0; b <= data->BucketMask; b++)
                data->Buckets[b] = -1;
            data->FirstFree = -1;
            for (int i = data->AllocatedIndex - 1; i >= 0; i--)
            {
                if (data->Used[i] == 0)
                {
                    data->Next[i] = data->FirstFree;
                    data->FirstFree = i;
                    continue;
                }
            }
            // Entries go in oldest first, so each chain still has the newest entry at its head.
            for (int i = 0; i < data->AllocatedIndex; i++)
            {
                if (data->Used[i] == 0)
                    continue;
                var bucket = BucketOf(data, KeyAt(data, i));
                data->Next[i] = data->Buckets[bucket];
                data->Buckets[bucket] = i;
            }
        }

        public static int Find(HashMapData* data, TKey key)
        {
            var index = data->Buckets[BucketOf(data, key)];
            while (index >= 0)
            {
                if (KeyAt(data, index).Equals(key))
                    return index;
                index = data->Next[index];
            }
            return -1;
        }

        // Next entry after 'index' in the chain that has the same key, or -1.
        public static int FindNext(HashMapData* data, TKey key, int index)
        {
            index = data->Next[index];
            while (index >= 0)
            {
                if (KeyAt(data, index).Equals(key))
                    return index;
                index = data->Next[index];
            }
            return -1;
        }

        // Adds the pair and returns its entry index; without allowDuplicates an existing key gives -1.
        public static int TryAdd(HashMapData* data, TKey key, TValue value, bool allowDuplicates)
        {
            if (!allowDuplicates && Find(data, key) >= 0)
                return -1;
            int index;
            if (data->FirstFree >= 0)
            {
                index = data->FirstFree;
                data->FirstFree = data->Next[index];
            }
            else
            {
                if (data->AllocatedIndex >= data->Capacity)
                    Reallocate(data, data->Capacity * 2);
                index = data->AllocatedIndex++;
            }
            SysUnsafe.Write(data->Keys + (long)index * KeySize, key);
            SysUnsafe.Write(data->Values + (long)index * ValueSize, value);
            data->Used[index] = 1;
            var bucket = BucketOf(data, key);
            data->Next[index] = data->Buckets[bucket];
            data->Buckets[bucket] = index;
            data->Count++;
            return index;
        }

        // Removes every entry with the key; returns how many went.
        public static int Remove(HashMapData* data, TKey key)
        {
            int removed = 0;
            var bucket = BucketOf(data, key);
            int prev = -1;
            var index = data->Buckets[bucket];
            while (index >= 0)
            {
                var next = data->Next[index];
                if (KeyAt(data, index).Equals(key))
                {
                    if (prev < 0)
                        data->Buckets[bucket] = next;
                    else
                        data->Next[prev] = next;
                    FreeEntry(data, index);
                    removed++;
                }
                else
                {
                    prev = index;
                }
                index = next;
            }
            return removed;
        }

        static void FreeEntry(HashMapData* data, int index)
        {
            data->Used[index] = 0;
            data->Next[index] = data->FirstFree;
            data->FirstFree = index;
            data->Count--;
        }

        public static void Clear(HashMapData* data)
        {
            UnsafeUtility.MemClear(data->Used, data->Capacity);
            for (int b = 0; b <= data->BucketMask; b++)
                data->Buckets[b] = -1;
            data->Count = 0;
            data->AllocatedIndex = 0;
            data->FirstFree = -1;
        }

        // Index of the first used entry after 'index', or -1.
        public static int NextUsed(HashMapData* data, int index)
        {
            for (index++; index < data->AllocatedIndex; index++)
            {
                if (data->Used[index] != 0)
                    return index;
            }
            return -1;
        }

        public static NativeArray<TKey> GetKeyArray(HashMapData* data, Allocator allocator)
        {
            var result = new NativeArray<TKey>(data->Count, allocator, NativeArrayOptions.UninitializedMemory);
            int n = 0;
            for (int i = NextUsed(data, -1); i >= 0; i = NextUsed(data, i))
                result[n++] = KeyAt(data, i);
            return result;
        }

        public static NativeArray<TValue> GetValueArray(HashMapData* data, Allocator allocator)
        {
            var result = new NativeArray<TValue>(data->Count, allocator, NativeArrayOptions.UninitializedMemory);
            int n = 0;
            for (int i = NextUsed(data, -1); i >= 0; i = NextUsed(data, i))
                result[n++] = ValueAt(data, i);
            return result;
        }

        public static NativeKeyValueArrays<TKey, TValue> GetKeyValueArrays(HashMapData* data, Allocator allocator)
        {
            var result = new NativeKeyValueArrays<TKey, TValue>(data->Count, allocator, NativeArrayOptions.UninitializedMemory);
            int n = 0;
            for (int i = NextUsed(data, -1); i >= 0; i = NextUsed(data, i))
            {
                result.Keys[n] = KeyAt(data, i);
                result.Values[n] = ValueAt(data, i);
                n++;
            }
            return result;
        }
    }
}
