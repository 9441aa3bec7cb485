/*
 * A Burst job turns placeables read from a zone's save data into their in-memory form, merging
 * every source layout that names the same asset id into one destination layout. Execute makes two
 * passes over the source layouts in the same order. The first builds the collated layouts and a
 * lookup from asset id to destination index and bounds. The second decodes each source placeable
 * into the destination block reserved for its asset. The caller owns the temporary lookup and
 * copy-position list, which both passes share, and the destinations and lookup must start empty.
 */
using System;
using System.Runtime.CompilerServices;
using Bounce;
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using static BrSerialize;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace LegacyDataModel.V4.ClientZoneJobs
{
        [BurstCompile]
    public struct UnpackSerializedPlaceablesJob : IJob
    {
        /// <summary>
        /// Source placeables lie back to back in source-layout order, and each layout owns the next
        /// AssetCount entries.
        /// </summary>
        [ReadOnly]
        private NativeGreedyList<SerializedPlaceable> _srcAssetData;
        [ReadOnly]
        private NativeList<PlaceableLayout> _srcLayouts;
        
        private NativeGreedyList<Placeable> _dstAssetData;
        private NativeList<PlaceableLayout> _dstLayouts;

        //Temporary allocations used to collate the layouts and track the copy positions
        private NativeHashMap<NGuid, LayoutIndexAndBounds> _collatedLayoutLookupTmp;
        /// <summary>
        /// For each destination layout, the next write index into _dstAssetData. It starts at the
        /// block's first index and advances as placeables are copied.
        /// </summary>
        private NativeList<int> _assetCopyPositionsTmp;
        
        [ReadOnly]
        private NativeHashMap<NGuid, BlobView<PlaceableData>> _placeables;

        private short3 _zoneCoord;
        private float3 _zoneOrigin;

        /// <summary>
        /// Destination layout index paired with the asset's collider bounds, stored once per asset
        /// id so the second pass need not query the asset database again.
        /// </summary>
        public readonly struct LayoutIndexAndBounds
        {
            public readonly int LayoutIndex;
            public readonly Bounds Bounds;

            public LayoutIndexAndBounds(int layoutIndex, Bounds bounds)
            {
                LayoutIndex = layoutIndex;
                Bounds = bounds;
            }

            public void Deconstruct(out int layoutIndex, out Bounds bounds)
            {
                layoutIndex = LayoutIndex;
                bounds = Bounds;
            }
        }

        /// <summary>
        /// The emptiness asserts matter because Execute treats destination index 0 as the start of
        /// the first collated layout and its block.
        /// </summary>
        public static UnpackSerializedPlaceablesJob Create(
            NativeGreedyList<SerializedPlaceable> srcAssetData, NativeList<PlaceableLayout> srcLayouts,
            NativeGreedyList<Placeable> dstAssetData, NativeList<PlaceableLayout> dstLayouts,
            NativeHashMap<NGuid, LayoutIndexAndBounds> collatedLayoutLookupTmp, NativeList<int> assetCopyPositionsTmp,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeables, short3 zoneCoord, float3 zoneOrigin)
        {
            BDebug.AssertHard(dstLayouts.Length == 0, "CollateLayouts: dstLayouts already contained data");
            BDebug.AssertHard(dstAssetData.FullLength == 0, "CollateLayouts: dstAssetData already contained data");
            
            //Create the collated layouts
            return new UnpackSerializedPlaceablesJob
            {
                _srcAssetData = srcAssetData,
                _srcLayouts = srcLayouts,
                _dstAssetData = dstAssetData,
                _dstLayouts = dstLayouts,

                _collatedLayoutLookupTmp = collatedLayoutLookupTmp,
                _assetCopyPositionsTmp = assetCopyPositionsTmp,
                
                _placeables = placeables,

                _zoneCoord = zoneCoord,
                _zoneOrigin = zoneOrigin
            };
        }

        public void Execute()
        {
            //Collate the layouts, one per asset id, with fresh local ids
            uint layoutId = 0;
            int srcLength = _srcLayouts.Length;
            int totalAssetCount = 0;
            for (int i = 0; i < srcLength; i++)
            {
                PlaceableLayout srcLayout = _srcLayouts[i];

                // AssetCount is unsigned, so this skips only empty layouts. They get no
                // destination layout and no lookup entry, and the second pass skips them the same
                // way.
                if (srcLayout.AssetCount <= 0)
                {
                    continue;
                }

                totalAssetCount += srcLayout.AssetCount;

                // A repeated asset id only grows the existing destination layout's count. Its kind
                // and bounds stay as found the first time.
                if (_collatedLayoutLookupTmp.TryGetValue(srcLayout.AssetId, out LayoutIndexAndBounds prevLayout))
                {
                    //Found a layout with the same asset id, massage counts instead
                    _dstLayouts.ElementRef(prevLayout.LayoutIndex).AssetCount += srcLayout.AssetCount;
                }
                else
                {
                    //We'll have to create one...
                    PlaceableKind kind = default;
                    Bounds bounds = default;

                    // An asset id missing from the database keeps the default kind and zero-size
                    // default bounds.
                    if (_placeables.TryGetValue(srcLayout.AssetId, out BlobView<PlaceableData> assetData))
                    {
                        //But we can also grab the kind and bounds
                        ref PlaceableData data = ref assetData.Value;
                        kind = data.Kind;
                        bounds = data.ColliderBoundsBound;
                    }

                    //Make a unique layout entity
                    _collatedLayoutLookupTmp[srcLayout.AssetId] = new LayoutIndexAndBounds(_dstLayouts.Length, bounds);
                    // Pre-increment makes ids start at 1. Id and follows id are equal, so no
                    // collated layout is a follow-on.
                    var id = ++layoutId;
                    var layout = new PlaceableLayout(id, id, srcLayout.AssetId, kind, default, srcLayout.AssetCount);
                    _dstLayouts.Add(ref layout);
                }
            }
            
            
            //The layouts must not claim more placeables than were read
            if (totalAssetCount > _srcAssetData.ActiveLength)
            {
                throw new ArgumentOutOfRangeException();
            }

            //Prepare the asset data block and copy positions pool for each entity block
            {
                //Reserve the combined asset length
                if (_dstAssetData.Capacity < _srcAssetData.ActiveLength)
                    _dstAssetData.Capacity = _srcAssetData.ActiveLength;
                // The destination takes the source's active length; capacity is grown first so
                // that length fits.
                _dstAssetData.ActiveLength = _srcAssetData.ActiveLength;

                //Generate the starting copy position of each layout
                _assetCopyPositionsTmp.Resize(_dstLayouts.Length, NativeArrayOptions.ClearMemory);
                // A prefix sum of the collated counts gives each layout's first index. For counts
                // [3, 2] the starting positions are [0, 3].
                int dstAssetPosition = 0;
                for (int i = 0; i < _dstLayouts.Length; i++)
                {
                    _assetCopyPositionsTmp[i] = dstAssetPosition;
                    dstAssetPosition += _dstLayouts.ElementRef(i).AssetCount;
                }
            }

            //Now copy/unpack the placeables of each source layout
            int srcAssetPosition = 0;
            // Walks the source layouts in the same order as the first pass, so srcAssetPosition,
            // which only moves forward, stays in step with the back-to-back source data.
            for (int i = 0; i < srcLength; i++)
            {
                PlaceableLayout srcLayout = _srcLayouts[i];
                if (srcLayout.AssetCount <= 0)
                {
                    continue;
                }
            
                //Grab the dst asset type positions pool and collated id for this layout
                (int dstLayoutId, Bounds layoutBounds) = _collatedLayoutLookupTmp[srcLayout.AssetId];
                // Example: source layouts A(2), B(2), A(1) collate to A(3) at 0 and B(2) at 3. The
                // first A fills 0..1, B fills 3..4, and the second A resumes at 2 from the stored
                // position.
                int dstAssetPosition = _assetCopyPositionsTmp[dstLayoutId];

                //And copy/unpack the bulk types using the matching decoder
                switch (srcLayout.Kind)
                {
                    case PlaceableKind.Unknown:
                    {
                        for (int j = 0; j < srcLayout.AssetCount; j++)
                        {
                            // Unknown placeables get a fixed unit box, so the layout bounds go
                            // unused here.
                            _srcAssetData[srcAssetPosition].ToUnknown(_zoneCoord, _zoneOrigin,
                                ref _dstAssetData.UnsafeElementRef(dstAssetPosition));

                            dstAssetPosition++;
                            srcAssetPosition++;
                        }
                    }
                        break;
                    case PlaceableKind.Tile:
                    {
                        // Tiles take their extent from the asset's collider bounds size, which
                        // ToTile rotates for each placeable.
                        float3 tileSize = layoutBounds.size;
                        
                        for (int j = 0; j < srcLayout.AssetCount; j++)
                        {
                            _srcAssetData[srcAssetPosition].ToTile(_zoneOrigin, tileSize,
                                ref _dstAssetData.UnsafeElementRef(dstAssetPosition));
                            
                            dstAssetPosition++;
                            srcAssetPosition++;
                        }
                    }
                        break;
                    case PlaceableKind.Prop:
                    {
                        for (int j = 0; j < srcLayout.AssetCount; j++)
                        {
                            // Props build their selection bounds from the asset's collider bounds,
                            // the decoded position and the rotation.
                            _srcAssetData[srcAssetPosition].ToProp(
                                _zoneCoord,
                                _zoneOrigin,
                                ref layoutBounds,
                                ref _dstAssetData.UnsafeElementRef(dstAssetPosition));
                            
                            dstAssetPosition++;
                            srcAssetPosition++;
                        }
                    }
                        break;
                    default:
                        // The packed kind has three bits, so any value other than the three
                        // handled kinds ends up here and aborts the job.
                        throw new ArgumentOutOfRangeException();
                }
                
                //Move the dst asset position forward by the number of assets filled in and cache back down for the next loop
                _assetCopyPositionsTmp[dstLayoutId] = dstAssetPosition;
            }
        }
    }
}
