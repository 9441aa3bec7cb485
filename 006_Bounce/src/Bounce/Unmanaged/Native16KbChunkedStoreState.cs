/*
 * Two plain int counters for a chunked store, with no logic.
 */
namespace Bounce.Unmanaged
{
    internal struct Native16KbChunkedStoreState
    {
        internal int ChunkLength;
        internal int Length;
    }
}
