/*
 * Holds one copied selection of board assets as a versioned byte buffer and exposes typed views
 * into it. The constructor and Commit both pass the buffer to Setup. Setup checks the header,
 * rewrites version 1 data into the version 2 layout, and maps the layout and asset records
 * directly onto the buffer's memory. A job then computes rough bounds for unknown, tile and prop
 * assets, plus a placement origin, into a one-element persistent array. On request, a background
 * thread gzips the buffer into base64 clipboard text, and a lock shared with Dispose decides which
 * thread frees the native memory.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Bounce;
using Bounce.BlobAssets;
using Bounce.IO;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Object = System.Object;

namespace DataModel
{
    public class Copied : IDisposable
    {
        /// <summary>
        /// 30 * 1024 = 30720 bytes of gzip output; anything longer puts an apology message on the
        /// clipboard instead of the base64 text.
        /// </summary>
        public const Int32 COMPRESSED_SIZE_LIMIT = 30 * 1024;
        /// <summary>
        /// TryReadHeader uses this as its minimum buffer length, and CalculateCopyBufferByteSizeV2
        /// uses it as the first term of its sum.
        /// </summary>
        private const Int32 HEADER_BYTE_SIZE = 8;
        
        private readonly Board _board;
        public readonly Client Client;
        public readonly int Id;
        /// <summary>
        /// Owns the buffer, while _layouts and _assets only alias its memory with Allocator.None.
        /// Both views stop being valid once this buffer is disposed or replaced in Commit.
        /// </summary>
        private NativeList<byte> _data;
        private NativeArray<Layout> _layouts;
        private NativeArray<PlaceableCopyDataV2> _assets;
        /// <summary>
        /// Guards _string, _stringGenThread and _dispose, which the clipboard thread and the owning
        /// thread both touch.
        /// </summary>
        private readonly Object _lock = new Object();
        private String _string;
        /// <summary>
        /// Stays non-null while the clipboard thread runs; the thread sets it back to null under
        /// _lock when it finishes and no dispose is pending.
        /// </summary>
        private Thread _stringGenThread;
        /// <summary>
        /// Dispose sets this while the clipboard thread is still running, so that the thread frees
        /// the native memory when it finishes.
        /// </summary>
        private Boolean _dispose;
        public event Action OnCommitted;
        public Boolean IsCommitted { get; private set; }
        public NativeArray<Layout> Layouts => _layouts;
        public NativeArray<PlaceableCopyDataV2> Assets => _assets;

        /// <summary>
        /// Counts layouts, not assets, so a single layout with AssetCount zero still makes this
        /// false.
        /// </summary>
        public Boolean IsEmpty => Layouts.Length == 0;

        public String String
        {
            // Stays null until the clipboard thread publishes its text, and it stays null for
            // copies rebuilt by DeserializeAndAdvance.
            get { lock (_lock) return _string; }
        }

        /// <summary>
        /// Describes one run of consecutive asset records that share an asset id. The runs sit back
        /// to back in layout order, so counts 3 and 2 cover records 0–2 and 3–4.
        /// </summary>
        public readonly struct Layout
        {
            public readonly NGuid AssetId;
            public readonly ushort AssetCount;

            public Layout(NGuid assetId, ushort assetCount)
            {
                AssetId = assetId;
                AssetCount = assetCount;
            }
        }
        
        /// <summary>
        /// Holds one set of bounds per kind, and each Has flag tells whether its matching bounds
        /// were grown at all.
        /// </summary>
        public readonly struct RoughBoundsSummary
        {
            public readonly Boolean HasUnknown;
            public readonly Boolean HasTiles;
            public readonly Boolean HasProps;
            public readonly Bounds UnknownBounds;
            public readonly Bounds TileBounds;
            public readonly Bounds PropBounds;
            public readonly Bounds CombinedBounds;
            public readonly float3 Origin;

            public RoughBoundsSummary(Boolean hasUnknown, Boolean hasTiles, Boolean hasProps, Bounds unknownBounds, Bounds tileBounds, Bounds propBounds, float3 origin)
            {
                HasUnknown = hasUnknown;
                HasTiles = hasTiles;
                HasProps = hasProps;
                UnknownBounds = unknownBounds;
                TileBounds = tileBounds;
                PropBounds = propBounds;
                Origin = origin;
                
                // Starts from maximally inverse bounds so that the first Encapsulate simply takes
                // the added bounds. If no flag is set, CombinedBounds stays inverse.
                Bounds combinedBounds = bmath.MAXIMALLY_INVERSE_BOUNDS;
                if (hasUnknown)
                    combinedBounds.Encapsulate(unknownBounds);
                if (hasTiles)
                    combinedBounds.Encapsulate(tileBounds);
                if (hasProps)
                    combinedBounds.Encapsulate(propBounds);
                
                CombinedBounds = combinedBounds;
            }
        }
        private NativeArray<RoughBoundsSummary> _roughBoundsSummary;
        /// <summary>
        /// Returns a read-only reference into the persistent array; each Setup, including the one
        /// in Commit, overwrites the value in place.
        /// </summary>
        public ref readonly RoughBoundsSummary RoughBoundsInfo => ref _roughBoundsSummary.ElementReadOnlyRef(0);

        public Copied(Board board, Client client, int id, NativeList<byte> data, Boolean pushToSystemClipboard, Boolean isCommitted)
        {
            // Setup reads the header straight away, so an uncreated list cannot be accepted.
            BDebug.AssertHard(data.IsCreated, "Uninitialized NativeArray passed to Copied");

            Id = id;
            _board = board;
            Client = client;
            IsCommitted = isCommitted;
            
            // Allocated once here; Commit reuses it instead of allocating again.
            _roughBoundsSummary = new NativeArray<RoughBoundsSummary>(1, Allocator.Persistent);
            Setup(data, pushToSystemClipboard);
        }

        public unsafe void Commit(NativeList<byte> data, Boolean pushToSystemClipboard)
        {
            // The next line frees the buffer, so no clipboard thread may still be reading it.
            BDebug.AssertHard(_stringGenThread == null);
            // Freeing the old buffer also invalidates _layouts and _assets; Setup below remaps
            // both onto the new data.
            _data.Dispose();
            Setup(data, pushToSystemClipboard);
            IsCommitted = true;
            // Subscribers run only after the new data, views and bounds are all in place.
            OnCommitted?.Invoke();
        }

        private unsafe void Setup(NativeList<byte> data, Boolean pushToSystemClipboard)
        {
            // _data is assigned before the version check so that the version 1 branch can dispose
            // it through the using block.
            _data = data;
            int byteOffset = 0;

            ReadHeader(data, ref byteOffset, out var version);

            if (version == 1) // Upgrade V1 to V2
            {
                // The using block disposes the version 1 buffer once its contents have been
                // converted; _data then refers to the new version 2 list.
                using (var dataV1 = _data)
                {
                    data = _data = UpgradeFromV1ToV2(dataV1, ref byteOffset);
                }

                // Rereads the header of the new buffer from its start, which puts byteOffset just
                // past it.
                byteOffset = 0;
                ReadHeader(data, ref byteOffset, out version);
            }
            
            BDebug.AssertHard(version == 2, $"Incorrect slab version {version} after upgrade");
            
            // After the header, the layout count and the creature count follow as ushorts, then
            // the layout array, then the asset records.
            ushort layoutsCount = default;
            ushort creaturesCount = default;
            ((NativeArray<byte>)data).DeserializeUnmanagedAndAdvance(ref byteOffset, out layoutsCount);
            ((NativeArray<byte>)data).DeserializeUnmanagedAndAdvance(ref byteOffset, out creaturesCount);
            Debug.LogWarning("IMPLEMENT DESERIALIZE CREATURES");
            // Only slabs whose creature count is zero are accepted.
            BDebug.AssertHard(creaturesCount == 0);
            ReadLayouts(data, ref byteOffset, layoutsCount, out _layouts, out int assetsCount);
            // The check multiplies in long so that a large asset count cannot wrap the int
            // arithmetic before the comparison.
            BDebug.AssertHard(byteOffset + (long)sizeof(PlaceableCopyDataV2) * assetsCount <= _data.Length,
                "Slab data is too short for its asset count");
            var assetsPtr = (PlaceableCopyDataV2*)_data.UnsafeElementPtr(byteOffset);
            // This is a view over _data and is never disposed on its own; Dispose frees _data
            // instead.
            _assets = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<PlaceableCopyDataV2>(assetsPtr, assetsCount, Allocator.None);

            // The job reads _assets at index 0 or later for the origin, so it runs only when at
            // least one asset exists. With no assets, the summary is reset to default.
            if (_assets.Length > 0)
            {
                var computeRoughBoundsInfoJob = ComputeRoughBoundsInfo.Create(_layouts, _assets, AssetDb.Placeables, _roughBoundsSummary);
                // Run executes synchronously, so RoughBoundsInfo is ready by the time Setup
                // returns.
                computeRoughBoundsInfoJob.Run();   
            }
            else
            {
                _roughBoundsSummary[0] = default;
            }
            
            if (pushToSystemClipboard)
            {
                if (Layouts.Length == 0)
                {
                    // With no layouts, a fixed placeholder goes to the clipboard and no thread
                    // starts, so _string is not updated.
                    _board.MaybeSetClipboardString(Id, "<TaleSpire: No Assets Selected>");
                }
                else
                {
                    // The thread receives this instance and reads _data while it runs, which is
                    // why Dispose defers freeing while the thread is alive.
                    _stringGenThread = new Thread(CopyToSystemClipboard);
                    _stringGenThread.Start(this);   
                }
            }
        }

        /// <summary>
        /// Walks the layouts in order with a single asset index, so each layout consumes exactly
        /// its AssetCount records.
        /// </summary>
        private struct ComputeRoughBoundsInfo : IJob
        {
            private NativeArray<Layout> _layouts;
            private NativeArray<PlaceableCopyDataV2> _assets;
            private NativeHashMap<NGuid, BlobView<PlaceableData>> _placeables;
            private NativeArray<RoughBoundsSummary> _result;

            public static ComputeRoughBoundsInfo Create(NativeArray<Layout> layouts, NativeArray<PlaceableCopyDataV2> assets, NativeHashMap<NGuid, BlobView<PlaceableData>> placeables, NativeArray<RoughBoundsSummary> result)
            {
                return new ComputeRoughBoundsInfo()
                {
                    _layouts = layouts,
                    _assets = assets,
                    _placeables = placeables,
                    _result = result,
                };
            }
            
            public void Execute()
            {
                // Returns true when both the X and Z sizes lie within 0.1 of a whole number,
                // ignoring Y. Sizes (2.05, h, 1.0) give fractions 0.05 and 0, which passes, while
                // 1.5 fails.
                Boolean IntSizedXZ(float3 size)
                {
                    const float TOLERANCE = 0.1f;
                    float2 sizeXZ = size.xz;
                    var fractionalXZ = sizeXZ - math.round(sizeXZ);
                    return math.all(fractionalXZ * fractionalXZ < TOLERANCE * TOLERANCE);
                }

                Boolean hasUnknown = false;
                Boolean hasTiles = false;
                Boolean hasProps = false;
                
                Bounds unknownBounds = bmath.MAXIMALLY_INVERSE_BOUNDS;
                Bounds tileBounds = bmath.MAXIMALLY_INVERSE_BOUNDS;
                Bounds propBounds = bmath.MAXIMALLY_INVERSE_BOUNDS;

                int layoutsCount = _layouts.Length;

                // Holds an index into _assets, where -1 means no grid-aligned tile has been seen
                // yet.
                int indexOfGridAlignedTileToAcceptAsTruePlacementOrigin = -1;
                
                int assetIdx = 0;
                for (int iLayout = 0; iLayout < layoutsCount; ++iLayout)
                {
                    ref readonly Layout layout = ref _layouts.ElementReadOnlyRef(iLayout);
                    
                    // An asset id missing from the placeables map leaves the kind and collider
                    // bounds at their default values.
                    PlaceableKind placeableKind = default;
                    Bounds colliderBounds = default;
                    if (_placeables.TryGetValue(layout.AssetId, out BlobView<PlaceableData> placeable))
                    {
                        ref readonly PlaceableData data = ref placeable.Value;
                        placeableKind = data.Kind;
                        colliderBounds = data.ColliderBoundsBound;
                    }

                    // Marks the exclusive end of this layout's records within _assets.
                    int layoutAssetEnd = assetIdx + layout.AssetCount;
                    switch (placeableKind)
                    {
                        case PlaceableKind.Unknown:
                        {
                            hasUnknown = true;
                            for (; assetIdx < layoutAssetEnd; ++assetIdx)
                            {
                                // Each unknown asset counts as a unit cube centred half a unit
                                // above its origin. It spans y from origin.y to origin.y+1 and
                                // ±0.5 on X and Z.
                                unknownBounds.Encapsulate(new Bounds(_assets.ElementReadOnlyRef(assetIdx).Origin +
                                                                       new float3(0f, 0.5f, 0f), Vector3.one));
                            }
                            break;
                        }
                        case PlaceableKind.Tile:
                        {
                            hasTiles = true;
                            var size = colliderBounds.size;
                            // Only the first non-empty layout of grid-aligned tiles is used, and its first
                            // asset becomes the placement origin, so layout order matters.
                            if (indexOfGridAlignedTileToAcceptAsTruePlacementOrigin == -1 && layout.AssetCount > 0 && IntSizedXZ(size))
                            {
                                indexOfGridAlignedTileToAcceptAsTruePlacementOrigin = assetIdx;
                            }
                            for (; assetIdx < layoutAssetEnd; ++assetIdx)
                            {
                                ref readonly var asset = ref _assets.ElementReadOnlyRef(assetIdx);
                                Bounds bounds = default;
                                // Treats the tile origin as one corner of the tile. An origin
                                // (0,0,0) with rotated size (2,1,1) gives min (0,0,0) and max
                                // (2,1,1).
                                bounds.SetMinMax(asset.Origin, asset.Origin + AssetMath.RotateTileSize(size, asset.Rotation));
                                tileBounds.Encapsulate(bounds);
                            }
                            break;
                        }
                        case PlaceableKind.Prop:
                        {
                            hasProps = true;
                            for (; assetIdx < layoutAssetEnd; ++assetIdx)
                            {
                                ref readonly var asset = ref _assets.ElementReadOnlyRef(assetIdx);
                                // Rotates the prop's collider bounds by the asset's rotation about
                                // its origin.
                                var boundsRotated = AssetMath.RotatePropBounds(colliderBounds, asset.Origin, asset.Rotation);
                                propBounds.Encapsulate(boundsRotated);
                            }
                            break;
                        }
                        default:
                            // Any kind other than the three handled cases aborts the job.
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Without a grid-aligned tile, the first asset's origin is used instead; Setup
                // guarantees at least one asset exists.
                if (indexOfGridAlignedTileToAcceptAsTruePlacementOrigin == -1)
                    indexOfGridAlignedTileToAcceptAsTruePlacementOrigin = 0;

                
                float3 roughOrigin = _assets[indexOfGridAlignedTileToAcceptAsTruePlacementOrigin].Origin;
                
                _result[0] = new RoughBoundsSummary(hasUnknown, hasTiles, hasProps, unknownBounds, tileBounds, propBounds, roughOrigin); 
            }
        }
        

        /// <summary>
        /// Enters with byteOffsetV1 just past the version 1 header. Builds a new persistent list
        /// holding the version 2 header, the layout count, a zero creature count, the same layouts
        /// and the converted assets. The caller owns and must dispose the result.
        /// </summary>
        private static unsafe NativeList<byte> UpgradeFromV1ToV2(in NativeList<byte> dataV1, ref int byteOffsetV1)
        {
            ushort layoutsCount = default;
            ((NativeArray<byte>)dataV1).DeserializeUnmanagedAndAdvance(ref byteOffsetV1, out layoutsCount);
            ReadLayouts(dataV1, ref byteOffsetV1, layoutsCount, out var layoutsArr, out int assetsCount);
            BDebug.AssertHard(byteOffsetV1 + (long)sizeof(PlaceableCopyDataV1) * assetsCount <= dataV1.Length,
                "Slab data is too short for its asset count");
            
            var assetsPtr = (PlaceableCopyDataV1*)dataV1.UnsafeElementPtr(byteOffsetV1);
            var assetsArr = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<PlaceableCopyDataV1>(assetsPtr, assetsCount, Allocator.None);

            // Sets the initial capacity from the version 2 size formula with both creature terms
            // at zero.
            var byteSize = CalculateCopyBufferByteSizeV2(layoutsCount, assetsCount, 0, 0);
            var dataV2 = new NativeList<byte>(byteSize, Allocator.Persistent);
            SerializeAndAppendHeader(dataV2);
            dataV2.SerializeUnmanagedAndAppend(layoutsCount);
            dataV2.SerializeUnmanagedAndAppend((ushort)0);
            // The layout bytes are copied unchanged, so layouts share one binary format across
            // both versions.
            dataV2.AddRange(layoutsArr.GetUnsafeReadOnlyPtr(), sizeof(Layout) * layoutsArr.Length);

            int n = assetsArr.Length;
            // Finds the component-wise minimum of all selection-bound minimums. Mins (1,0,5) and
            // (3,-2,4) give (1,-2,4).
            var c = (float3)float.MaxValue;
            for (int i = 0; i < n; ++i)
            {
                c = math.min(c, (float3)assetsArr[i].SelectionBounds.min);   
            }

            for (int i = 0; i < n; ++i)
            {
                PlaceableDataExtractedForCopy.FromV1(assetsArr.ElementReadOnlyRef(i), out var dataV2Read);
                // Every converted record is created with the same c computed above.
                var dataV2Write = PlaceableCopyDataV2.Create(dataV2Read, c);
                dataV2.SerializeUnmanagedAndAppend(ref dataV2Write);
            }

            return dataV2;
        }

        /// <summary>
        /// Maps the layouts in place, moves the offset past them and adds up their ushort
        /// AssetCount values into an int, so counts 3 and 2 give 5.
        /// </summary>
        private static unsafe void ReadLayouts(NativeArray<byte> data, ref int byteOffset, int layoutsCount, out NativeArray<Layout> layoutsArr, out int assetsCount)
        {
            // The check multiplies in long so that the size calculation cannot wrap before it is
            // compared with the length.
            BDebug.AssertHard(layoutsCount >= 0 && byteOffset >= 0 &&
                              byteOffset + (long)sizeof(Layout) * layoutsCount <= data.Length,
                "Slab data is too short for its layout count");
            var layoutsPtr = (Layout*)data.UnsafeElementPtr(byteOffset);
            layoutsArr = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<Layout>(layoutsPtr, layoutsCount, Allocator.None);
            byteOffset += sizeof(Layout) * layoutsArr.Length;
            
            assetsCount = 0;
            for (int i = 0; i < layoutsArr.Length; ++i)
            {
                assetsCount += layoutsArr[i].AssetCount;
            }    
        }

        /// <summary>
        /// The write order must match the read order in DeserializeAndAdvance.
        /// </summary>
        public void SerializeAndAppend(BrSerialize.Writer writer)
        {
            writer.Write(Client);
            writer.Write(Id);
            writer.WriteCollection(_data);
            writer.WriteString(_string);
            writer.Write(IsCommitted);
        }
        
        public static void DeserializeAndAdvance(Board board, BrSerialize.Reader reader, out Copied copied)
        {
            reader.Read(out Client client);
            reader.Read(out int id);
            reader.ReadCollection(out NativeList<byte> data);
            // The saved clipboard text is read and discarded, and the rebuilt copy never starts
            // the clipboard thread.
            reader.ReadString(out String _);
            reader.Read(out Boolean isCommitted);

            copied = new Copied(board, client, id, data, false, isCommitted);
        }

        /// <summary>
        /// Frees at once when no clipboard thread exists. Otherwise it checks again under the lock,
        /// because the thread may have finished in between. If the thread is still running, it sets
        /// _dispose and the thread frees the memory on exit.
        /// </summary>
        public void Dispose()
        {
            OnCommitted = null;
            if (_stringGenThread == null)
            {
                _data.Dispose();
                _roughBoundsSummary.Dispose();
                return;
            }
            
            lock (_lock)
            {
                if (_stringGenThread == null)
                {
                    _data.Dispose();
                    _roughBoundsSummary.Dispose();
                    return;
                }
                _dispose = true;
            }
        }

        /// <summary>
        /// Runs on the background thread, where inboundData is this same instance.
        /// </summary>
        private void CopyToSystemClipboard(System.Object inboundData)
        {
            var data = (Copied)inboundData;
            
            using (var uncompressedDataStream = ((NativeArray<byte>)data._data).AsUnmanagedReadStream())
            using (var compressedDataStream = new MemoryStream())
            {
                String clipboardText;
                // Disposing the gzip stream flushes its last block, so the MemoryStream's Position
                // and buffer are read only after this block ends.
                using (var gzipStream = new GZipStream(new DisposeBreakingStreamAdapater(compressedDataStream), CompressionLevel.Optimal))
                {       
                    uncompressedDataStream.CopyTo(gzipStream);
                }
                // Position equals the number of compressed bytes written.
                if (compressedDataStream.Position > Copied.COMPRESSED_SIZE_LIMIT)
                {
                    var maxKb = Copied.COMPRESSED_SIZE_LIMIT / 1024;
                    // Integer division truncates, so 40000 bytes shows as 39 kb.
                    var actualSizeKb = (compressedDataStream.Position / 1024);
                    clipboardText = $"<We're very sorry but TaleSpire currently will only handle copied regions up to {maxKb}kb in size. Your selection was {actualSizeKb}kb once compressed and so, for now, it's a bit too large>";
                }
                else
                {
                    // GetBuffer may return a larger array than was written, so only the first
                    // Position bytes are encoded. The text is wrapped in triple backticks.
                    clipboardText = $"```{Convert.ToBase64String(compressedDataStream.GetBuffer(), 0, (int)compressedDataStream.Position)}```";
                }
                
                // If Dispose ran meanwhile, this thread frees the native memory and publishes
                // nothing.
                lock (_lock)
                {
                    if (_dispose)
                    {
                        _data.Dispose();
                        _roughBoundsSummary.Dispose();
                        return;
                    }
                    _stringGenThread = null;
                    _string = clipboardText;
                    _board.MaybeSetClipboardString(Id, clipboardText);   
                }
            }
        }

        /// <summary>
        /// Writes 6 bytes, a uint marker followed by ushort version 2, so every newly built buffer
        /// is version 2.
        /// </summary>
        [BurstCompile]
        public static void SerializeAndAppendHeader(NativeList<byte> data)
        {
            data.SerializeUnmanagedAndAppend(3520002766u);
            data.SerializeUnmanagedAndAppend((ushort)2);            
        }
        

        /// <summary>
        /// Advances 6 bytes and asserts the marker and a version of 1 or 2.
        /// </summary>
        private static void ReadHeader(NativeList<byte> data, ref int byteOffset, out ushort version)
        {
            uint magic = default;
            version = default;
            ((NativeArray<byte>)data).DeserializeUnmanagedAndAdvance(ref byteOffset, out magic);
            ((NativeArray<byte>)data).DeserializeUnmanagedAndAdvance(ref byteOffset, out version);
            BDebug.AssertHard(magic == 3520002766u);
            BDebug.AssertHard(version >= 1 && version <= 2);
        }
        
        /// <summary>
        /// A non-asserting check that returns false instead. byteOffset may already have advanced
        /// when it returns false.
        /// </summary>
        public static Boolean TryReadHeader(NativeArray<byte> data, ref int byteOffset)
        {
            if (data.Length < HEADER_BYTE_SIZE)
                return false;
            
            uint magic = default;
            data.DeserializeUnmanagedAndAdvance(ref byteOffset, out magic);
            if (magic != 3520002766u)
                return false;
            ushort version = default;
            data.DeserializeUnmanagedAndAdvance(ref byteOffset, out version);
            return version >= 1 && version <= 2;
        }
        
        /// <summary>
        /// Gives a capacity estimate; UpgradeFromV1ToV2 calls it with both creature arguments at
        /// zero.
        /// </summary>
        public static unsafe int CalculateCopyBufferByteSizeV2(int placeableLayoutCount, int placeableCount, int creatureLayoutCount, int creatureCount)
        {
            return HEADER_BYTE_SIZE +
                   sizeof(Layout) * placeableLayoutCount +
                   sizeof(PlaceableCopyDataV2) * placeableCount +
                   sizeof(Layout) * creatureLayoutCount;
        }
    }
}
