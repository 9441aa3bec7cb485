using Bounce;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace LegacyDataModel.Beta
{
	/// <summary>
	/// Merges source layouts sharing an AssetId into one destination layout, and regroups the
	/// assets so each merged layout's assets sit contiguously, in merged-layout order. Both
	/// destinations must start empty.
	/// </summary>
	[BurstCompile]
	public struct CollateLayouts : IJob
	{
		private NativeGreedyList<AssetData> _srcAssetData;
		private NativeList<AssetLayout> _srcLayouts;

		private NativeGreedyList<AssetData> _dstAssetData;
		private NativeList<AssetLayout> _dstLayouts;

		private NativeHashMap<NGuid, int> _collatedLayoutLookupTmp;
		private NativeList<int> _assetCopyPositionsTmp;

		public static CollateLayouts Create(NativeGreedyList<AssetData> srcAssetData, NativeList<AssetLayout> srcLayouts,
			NativeGreedyList<AssetData> dstAssetData, NativeList<AssetLayout> dstLayouts, 
			NativeHashMap<NGuid, int> collatedLayoutLookupTmp, NativeList<int> assetCopyPositionsTmp)
		{
			BDebug.AssertHard(dstLayouts.Length == 0, "CollateLayouts: dstLayouts already contained data");
			BDebug.AssertHard(dstAssetData.FullLength == 0, "CollateLayouts: dstAssetData already contained data");
			return new CollateLayouts
			{
				_srcAssetData = srcAssetData,
				_srcLayouts = srcLayouts,
				_dstAssetData = dstAssetData,
				_dstLayouts = dstLayouts,
				_collatedLayoutLookupTmp = collatedLayoutLookupTmp,
				_assetCopyPositionsTmp = assetCopyPositionsTmp
			};
		}

		public void Execute()
		{
			uint layoutId = 0;

			int layoutCount = _srcLayouts.Length;
			for (int readHead = 0; readHead < layoutCount; readHead++)
			{
				AssetLayout srcLayout = _srcLayouts[readHead];
				if (srcLayout.AssetCount > 0)
				{
					// A repeated AssetId only grows the count of the first layout made for it; for
					// example two source layouts of 3 and 2 for one id give one layout of 5.
					if (_collatedLayoutLookupTmp.TryGetValue(srcLayout.AssetId, out int collatedLayoutIndex))
					{
						// Already added this assetId, just increase the count of assets for this layout
						_dstLayouts.ElementRef(collatedLayoutIndex).AssetCount += srcLayout.AssetCount;
					}
					else
					{
						// On the first instance of an assetId, create a new layout
						uint globalLayoutId = ++layoutId;
						// Store the index of where this assetId array is located in the _dstLayouts list
						_collatedLayoutLookupTmp[srcLayout.AssetId] = _dstLayouts.Length;
						// Ids start at 1 and go up by one per distinct AssetId in first-seen
						// order; the same value is passed for both history ids.
						_dstLayouts.Add(new AssetLayout(globalLayoutId, globalLayoutId, srcLayout.AssetId, default, srcLayout.AssetCount));
					}
				}
			}

			if (_dstAssetData.Capacity < _srcAssetData.ActiveLength)
			{
				_dstAssetData.Capacity = _srcAssetData.ActiveLength;
			}
			// The destination takes the whole active length, so any source assets beyond the
			// summed layout counts leave their slots unwritten.
			_dstAssetData.ActiveLength = _srcAssetData.ActiveLength;

			_assetCopyPositionsTmp.Resize(_dstLayouts.Length, NativeArrayOptions.ClearMemory);
			
			// Must find all positions in the dstAssetData array before we copy anything
			int dstLayoutsCount = _dstLayouts.Length;
			int currentIndex = 0;
			// Prefix sum of merged counts gives each merged layout's start; counts 3, 5, 2 give
			// starts 0, 3, 8.
			for (int writeHead = 0; writeHead < dstLayoutsCount; writeHead++)
			{
				// Track where to copy some assets to
				_assetCopyPositionsTmp[writeHead] = currentIndex;
				// Move along the next empty space
				currentIndex += _dstLayouts.ElementRef(writeHead).AssetCount;
			}

			int assetReadHead = 0;
			for (int readHead = 0; readHead < layoutCount; readHead++)
			{
				AssetLayout srcLayout = _srcLayouts[readHead];
				
				// Only migrate layouts which actually have assets
				if (srcLayout.AssetCount > 0)
				{
					// Find the correct location to copy assets for this assetId in the dstLayouts array
					int dstIndex = _collatedLayoutLookupTmp[srcLayout.AssetId];
				
					// Get where to copy some assets to in the dstAssetData array
					int writeHead = _assetCopyPositionsTmp[dstIndex];
					// Copy assets based on how many assets are in this layout
					for (var copyTimes = 0; copyTimes < srcLayout.AssetCount; copyTimes++)
					{
						// Source assets are consumed in order because each source layout's assets
						// follow the previous one's in the scratch data.
						_dstAssetData[writeHead] = _srcAssetData[assetReadHead];
						writeHead++;
						assetReadHead++;
					}

					// Update the next position where to copy data in the _dstAssetData array
					_assetCopyPositionsTmp[dstIndex] = writeHead;
				}
			}
		}
	}
}
