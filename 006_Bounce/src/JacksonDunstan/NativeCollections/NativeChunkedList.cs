/*
 * Declares unmanaged state for a chunked list: a chunk record holding one untyped pointer to
 * element storage, and a state record with a pointer to chunks, int counters and the allocator.
 */
using Unity.Collections.LowLevel.Unsafe;

namespace JacksonDunstan.NativeCollections
{
  internal struct NativeChunkedListChunk
  {
    unsafe internal void* m_Values;
  }
  internal struct NativeChunkedListState
  {
    internal int m_ChunkLength;
    unsafe internal NativeChunkedListChunk* m_Chunks;
    internal int m_Length;
    internal int m_Capacity;
    internal int m_ChunksLength;
    internal int m_ChunksCapacity;
    internal Unity.Collections.Allocator m_Allocator;
  }
}
