// Stand-in for Unity.Entities.BlobBuilder (Entities package): real; allocations go into native chunks, every BlobArray/BlobPtr/BlobString set up is recorded, and CreateBlobAssetReference lays the chunks out in one block and writes each offset relative to its own field.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace Unity.Entities
{
    public unsafe struct BlobBuilder : IDisposable
    {
        private const int Alignment = 16;

        // Shared by every copy of the builder, as the engine's builder shares its native lists.
        private State m_State;

        public BlobBuilder(Allocator allocator, int chunkSize = 65536)
        {
            // The allocator argument is ignored here; chunks always come from
            // NativeMemory.AlignedAlloc, whereas Unity's BlobBuilder allocates its chunks with the
            // given allocator.
            m_State = new State { ChunkSize = chunkSize };
        }

        public ref T ConstructRoot<T>() where T : struct
        {
            var p = m_State.Allocate(Unsafe.SizeOf<T>(), out _, out _);
            return ref Unsafe.AsRef<T>(p);
        }

        public BlobBuilderArray<T> Allocate<T>(ref BlobArray<T> ptr, int length) where T : struct
        {
            var data = AllocateAndPatch(ref ptr.m_OffsetPtr, (long)Unsafe.SizeOf<T>() * length);
            ptr.m_Length = length;
            return new BlobBuilderArray<T>(data, length);
        }

        public ref T Allocate<T>(ref BlobPtr<T> ptr) where T : struct
        {
            return ref Unsafe.AsRef<T>(AllocateAndPatch(ref ptr.m_OffsetPtr, Unsafe.SizeOf<T>()));
        }

        public void AllocateString(ref BlobString blobStr, string value)
        {
            var chars = Allocate(ref blobStr.Data, value.Length);
            fixed (char* src = value)
            {
                Buffer.MemoryCopy(src, chars.GetUnsafePtr(), (long)value.Length * sizeof(char), (long)value.Length * sizeof(char));
            }
        }

        public BlobAssetReference<T> CreateBlobAssetReference<T>(Allocator allocator) where T : struct
        {
            var chunks = m_State.Chunks;
            var starts = new long[chunks.Count];
            long total = 0;
            for (var i = 0; i < chunks.Count; i++)
            {
                total = (total + Alignment - 1) & ~(long)(Alignment - 1);
                starts[i] = total;
                total += chunks[i].Used;
            }

            var result = BlobAssetReference<T>.Allocate(total, allocator);
            var dst = result.m_Ptr;
            for (var i = 0; i < chunks.Count; i++)
            {
                Buffer.MemoryCopy(chunks[i].Data, dst + starts[i], chunks[i].Used, chunks[i].Used);
            }

            foreach (var patch in m_State.Patches)
            {
                var field = starts[patch.FieldChunk] + patch.FieldOffset;
                var target = starts[patch.TargetChunk] + patch.TargetOffset;
                *(int*)(dst + field) = (int)(target - field);
            }

            return result;
        }

        public void Dispose()
        {
            if (m_State == null)
                return;
            foreach (var chunk in m_State.Chunks)
            {
                NativeMemory.AlignedFree(chunk.Data);
            }
            m_State.Chunks.Clear();
            m_State.Patches.Clear();
        }

        /// <summary>
        /// Allocates size bytes and records that the offset field must point at them. A zero size
        /// allocates nothing and leaves the offset 0.
        /// </summary>
        private void* AllocateAndPatch(ref int offsetField, long size)
        {
            var fieldAddress = (byte*)Unsafe.AsPointer(ref offsetField);
            if (!m_State.TryFind(fieldAddress, out var fieldChunk, out var fieldOffset))
            {
                throw new InvalidOperationException("The BlobArray, BlobPtr or BlobString passed to the BlobBuilder was not allocated by this BlobBuilder, or the struct that holds it was copied by value instead of passed by ref.");
            }

            offsetField = 0;
            if (size == 0)
                return null;

            var data = m_State.Allocate(size, out var targetChunk, out var targetOffset);
            m_State.Patches.Add(new Patch
            {
                FieldChunk = fieldChunk,
                FieldOffset = fieldOffset,
                TargetChunk = targetChunk,
                TargetOffset = targetOffset,
            });
            return data;
        }

        private struct Chunk
        {
            public byte* Data;
            public long Size;
            public long Used;
        }

        private struct Patch
        {
            public int FieldChunk;
            public long FieldOffset;
            public int TargetChunk;
            public long TargetOffset;
        }

        private sealed class State
        {
            public int ChunkSize;
            public readonly List<Chunk> Chunks = new List<Chunk>();
            public readonly List<Patch> Patches = new List<Patch>();

            /// <summary>
            /// Zeroed memory, 16-byte aligned, from the last chunk when it has room, else from a
            /// new chunk.
            /// </summary>
            public byte* Allocate(long size, out int chunkIndex, out long offset)
            {
                var last = Chunks.Count - 1;
                if (last >= 0)
                {
                    var chunk = Chunks[last];
                    var start = (chunk.Used + Alignment - 1) & ~(long)(Alignment - 1);
                    if (start + size <= chunk.Size)
                    {
                        chunk.Used = start + size;
                        Chunks[last] = chunk;
                        chunkIndex = last;
                        offset = start;
                        return chunk.Data + start;
                    }
                }

                var newSize = Math.Max(ChunkSize, size);
                var data = (byte*)NativeMemory.AlignedAlloc((nuint)newSize, Alignment);
                NativeMemory.Clear(data, (nuint)newSize);
                Chunks.Add(new Chunk { Data = data, Size = newSize, Used = size });
                chunkIndex = Chunks.Count - 1;
                offset = 0;
                return data;
            }

            public bool TryFind(byte* address, out int chunkIndex, out long offset)
            {
                for (var i = Chunks.Count - 1; i >= 0; i--)
                {
                    var chunk = Chunks[i];
                    if (address >= chunk.Data && address < chunk.Data + chunk.Used)
                    {
                        chunkIndex = i;
                        offset = address - chunk.Data;
                        return true;
                    }
                }
                chunkIndex = -1;
                offset = 0;
                return false;
            }
        }
    }
}
