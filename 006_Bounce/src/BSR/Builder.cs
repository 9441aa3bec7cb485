using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace BSR
{
    /// <summary>
    /// Builds a blob whose root is a V. Every allocation is its own block of native memory that
    /// never moves, so refs into it stay good while building; CompleteRaw lays the blocks out one
    /// after another, writes each Array's offset and frees the blocks.
    /// </summary>
    public unsafe struct Builder<V> where V : unmanaged
    {
        private const int ALIGN = 16;

        private struct Block
        {
            public byte* Ptr;
            public int Size;
        }

        /// <summary>
        /// The Array at FieldOffset in block FieldBlock points at the start of block TargetBlock.
        /// </summary>
        private struct Patch
        {
            public int FieldBlock;
            public int FieldOffset;
            public int TargetBlock;
        }

        private sealed class Data
        {
            public Allocator Allocator;
            public readonly List<Block> Blocks = new List<Block>();
            public readonly List<Patch> Patches = new List<Patch>();
        }

        private Data _data;

        public static ref V Create(Allocator allocator, out Builder<V> builder)
        {
            builder = new Builder<V> { _data = new Data { Allocator = allocator } };
            return ref UnsafeUtility.AsRef<V>(builder.AllocateBlock(sizeof(V)));
        }

        private byte* AllocateBlock(int size)
        {
            var ptr = (byte*)UnsafeUtility.Malloc(Math.Max(size, 1), ALIGN, _data.Allocator);
            UnsafeUtility.MemClear(ptr, size);
            _data.Blocks.Add(new Block { Ptr = ptr, Size = size });
            return ptr;
        }

        private void FindBlock(void* address, out int block, out int offset)
        {
            var blocks = _data.Blocks;
            for (int i = 0; i < blocks.Count; i++)
            {
                var start = blocks[i].Ptr;
                if (address >= start && address < start + blocks[i].Size)
                {
                    block = i;
                    offset = (int)((byte*)address - start);
                    return;
                }
            }
            throw new InvalidOperationException("The array to allocate for is not inside this builder's blob");
        }

        /// <summary>
        /// Gives dst a zeroed target and returns it to be filled in place.
        /// </summary>
        public ref T Allocate<T>(ref Ptr<T> dst) where T : unmanaged
        {
            FindBlock(Unsafe.AsPointer(ref dst), out var fieldBlock, out var fieldOffset);
            var ptr = AllocateBlock(sizeof(T));
            _data.Patches.Add(new Patch { FieldBlock = fieldBlock, FieldOffset = fieldOffset, TargetBlock = _data.Blocks.Count - 1 });
            return ref UnsafeUtility.AsRef<T>(ptr);
        }

        /// <summary>
        /// Gives dst count zeroed items and returns them to be filled in place.
        /// </summary>
        public NativeArray<T> Allocate<T>(ref Array<T> dst, int count) where T : unmanaged
        {
            FindBlock(Unsafe.AsPointer(ref dst), out var fieldBlock, out var fieldOffset);
            var ptr = AllocateBlock(sizeof(T) * count);
            _data.Patches.Add(new Patch { FieldBlock = fieldBlock, FieldOffset = fieldOffset, TargetBlock = _data.Blocks.Count - 1 });
            dst._length = count;
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(ptr, count, Allocator.None);
        }

        public void Pack<T>(ref Array<T> dst, NativeArray<T> src) where T : unmanaged
        {
            var items = Allocate(ref dst, src.Length);
            UnsafeUtility.MemCpy(items.GetUnsafePtr(), src.GetUnsafeReadOnlyPtr(), (long)sizeof(T) * src.Length);
        }

        public void Pack<T>(ref Array<T> dst, NativeList<T> src) where T : unmanaged
        {
            Pack(ref dst, src.AsArray());
        }

        public void Pack<T>(ref Array<T> dst, T[] src) where T : unmanaged
        {
            var items = Allocate(ref dst, src.Length);
            fixed (T* p = src)
                UnsafeUtility.MemCpy(items.GetUnsafePtr(), p, (long)sizeof(T) * src.Length);
        }

        /// <summary>
        /// Each string is packed as Pack(ref String, string) packs it.
        /// </summary>
        public void Pack(ref Array<String> dst, string[] src)
        {
            var items = Allocate(ref dst, src.Length);
            for (int i = 0; i < src.Length; i++)
                Pack(ref items.ElementRef(i), src[i]);
        }

        /// <summary>
        /// Null leaves dst invalid, so it reads back as null.
        /// </summary>
        public void Pack(ref String dst, string src)
        {
            if (src == null)
                return;
            var items = Allocate(ref dst._chars, src.Length);
            fixed (char* p = src)
                UnsafeUtility.MemCpy(items.GetUnsafePtr(), p, (long)sizeof(char) * src.Length);
        }

        /// <summary>
        /// An empty span leaves dst invalid, as a null string does.
        /// </summary>
        public void Pack(ref String dst, ReadOnlySpan<char> src)
        {
            if (src.IsEmpty)
                return;
            var items = Allocate(ref dst._chars, src.Length);
            fixed (char* p = src)
                UnsafeUtility.MemCpy(items.GetUnsafePtr(), p, (long)sizeof(char) * src.Length);
        }

        public void Pack(ref String dst, ref String src)
        {
            Pack(ref dst, src.GetString());
        }

        /// <summary>
        /// The blob alone in a new array; rootValueByte is where its root V is in it.
        /// </summary>
        public NativeArray<byte> CompleteRaw(Allocator allocator, out uint rootValueByte)
        {
            var list = new NativeList<byte>(Allocator.Temp);
            try
            {
                CompleteRaw(list, out _, out rootValueByte);
                return new NativeArray<byte>(list.AsArray(), allocator);
            }
            finally
            {
                list.Dispose();
            }
        }

        /// <summary>
        /// Appends the blob to dst, each block at a 16-byte aligned position. startByte is where the
        /// blob begins in dst and rootValueByte where its root V is, both counted from the start of
        /// dst. The builder is spent afterwards.
        /// </summary>
        public void CompleteRaw(NativeList<byte> dst, out int startByte, out uint rootValueByte)
        {
            var blocks = _data.Blocks;
            startByte = dst.Length;

            var positions = new int[blocks.Count];
            var end = startByte;
            for (int i = 0; i < blocks.Count; i++)
            {
                end = (end + ALIGN - 1) / ALIGN * ALIGN;
                positions[i] = end;
                end += blocks[i].Size;
            }

            var blob = new byte[end - startByte];
            fixed (byte* blobPtr = blob)
            {
                for (int i = 0; i < blocks.Count; i++)
                    UnsafeUtility.MemCpy(blobPtr + positions[i] - startByte, blocks[i].Ptr, blocks[i].Size);

                foreach (var patch in _data.Patches)
                {
                    var fieldPos = positions[patch.FieldBlock] + patch.FieldOffset;
                    *(int*)(blobPtr + fieldPos - startByte) = positions[patch.TargetBlock] - fieldPos;
                }

                dst.AddRange(blobPtr, blob.Length);
            }

            rootValueByte = (uint)positions[0];

            for (int i = 0; i < blocks.Count; i++)
                UnsafeUtility.Free(blocks[i].Ptr, _data.Allocator);
            blocks.Clear();
            _data.Patches.Clear();
        }
    }
}
