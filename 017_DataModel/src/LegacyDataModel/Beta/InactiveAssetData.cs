/*
 * Reads a run of layouts from a stream, each followed by its assets, into scratch lists. It checks
 * that enough assets were read, then schedules a CollateLayouts job that merges layouts sharing an
 * asset id into the persistent Transforms and Layouts lists. The scratch and temporary containers
 * are disposed after the job through chained handles. The returned handle must complete before
 * Transforms or Layouts are read.
 */
using System;
using System.IO;
using Bounce.Unmanaged;
using static BrSerialize;
using Unity.Collections;
using Unity.Jobs;

namespace LegacyDataModel.Beta
{
	public class InactiveAssetData : IDisposable
	{
		public NativeGreedyList<AssetData> Transforms;
		public NativeList<AssetLayout> Layouts;

		/// <summary>
		/// With initData false both lists stay default; the shown code always passes true.
		/// </summary>
		private InactiveAssetData(bool initData = true)
		{
			if (initData)
			{
				Transforms = new NativeGreedyList<AssetData>(100, Allocator.Persistent);
				Layouts = new NativeList<AssetLayout>(100, Allocator.Persistent);
			}
		}

		public void Dispose()
		{
			Transforms.Dispose();
			Layouts.Dispose();
		}

		public static JobHandle DeserializeForPersistence(Reader reader, uint layoutCount, out InactiveAssetData inactive)
		{
			inactive = new InactiveAssetData();
			var scratchAssetData = new NativeGreedyList<AssetData>(100, Allocator.TempJob);
			var scratchLayouts = new NativeList<AssetLayout>(100, Allocator.TempJob);
			long totalAssetCount = 0;
			for (int layoutIndex = 0; layoutIndex < layoutCount; layoutIndex++)
			{
				reader.Read<AssetLayout>(out var layout);
				// Only positive counts add to the total that is checked against the assets read.
				if (layout.AssetCount > 0)
				{
					totalAssetCount += layout.AssetCount;
				}
				scratchLayouts.Add(layout);
				// Each layout's assets are appended to the same scratch list right after it, so
				// asset order follows layout order, which the collate job relies on when it reads
				// assets sequentially.
				reader.ReadCollectionInto(scratchAssetData);
			}

			// Example: layouts claiming 3 and 2 assets with only 4 read throw here, after every
			// list allocated so far is disposed and inactive is set to null.
			if (totalAssetCount > scratchAssetData.ActiveLength)
			{
				scratchAssetData.Dispose();
				scratchLayouts.Dispose();
				inactive.Dispose();
				inactive = null;
				throw new InvalidDataException(
					$"InactiveAssetData: layouts reference {totalAssetCount} assets but only {scratchAssetData.ActiveLength} were read");
			}

			var cleanupHandle = Cleanup(scratchAssetData, scratchLayouts, inactive.Transforms, inactive.Layouts);
			
			// Disposal waits on the job handle so the scratch lists outlive the job that reads
			// them.
			cleanupHandle = scratchAssetData.Dispose(cleanupHandle);
			cleanupHandle = scratchLayouts.Dispose(cleanupHandle);

			return cleanupHandle;
		}
		
		private static JobHandle Cleanup(NativeGreedyList<AssetData> srcAssetData, NativeList<AssetLayout> srcLayouts,	
			NativeGreedyList<AssetData> dstAssetData, NativeList<AssetLayout> dstLayouts)
		{
			var collatedLayoutLookupTmp = new NativeHashMap<NGuid, int>(50, Allocator.TempJob);
			var assetCopyPositionsTmp = new NativeList<int>(50, Allocator.TempJob);
			var handle = CollateLayouts.Create(srcAssetData, srcLayouts, dstAssetData, dstLayouts,
				collatedLayoutLookupTmp, assetCopyPositionsTmp).Schedule();
	
			// The lookup map and copy-position list are freed only after the collate job that uses
			// them.
			handle = collatedLayoutLookupTmp.Dispose(handle);
			handle = assetCopyPositionsTmp.Dispose(handle);

			return handle;
		}
	}
}
