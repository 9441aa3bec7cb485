/*
 * Asset-processing helpers. One builds a hide mask by OR-ing the state of every hide volume whose
 * bounds intersect the given bounds. Another slides the tail of a greedy list down in place. Two
 * compare a layout's history ids against a point in time, using either the global or the local
 * counter as a flag selects.
 */
using System.Runtime.CompilerServices;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using UnityEngine;

namespace DataModel
{
	public static class AssetHelperTasks
	{
		public interface IAddAssetsHandler
		{
			void HandleAsset(ref Placeable placeable, int index);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile]
		public static byte ComputeHideMask(NativeArray<HideVolume> hideVolumes, Bounds bounds)
		{
			byte mask = 0;
			// Example: intersecting volumes with states 0b001 and 0b100 give a mask of 0b101. If
			// no volume intersects, the mask is 0.
			for (int i = hideVolumes.Length, h = 0; h < i; ++h)
			{
				if (bounds.Intersects(hideVolumes[h].Bounds))
				{
					mask |= hideVolumes[h].State;
				}
			}

			return mask;
		}
		
		[BurstCompile]
		public static void CopyRemaining(NativeGreedyList<Placeable> assetData, int readHead, int writeHead)
		{
			// Copies each element from readHead up to FullLength back to writeHead, advancing both
			// heads together. With writeHead below readHead, this closes the gap between them.
			for (int i = readHead; i < assetData.FullLength; i++)
			{
				assetData[writeHead] = assetData[readHead];

				readHead++;
				writeHead++;
			}
		}
		
		[BurstCompile]
		public static bool LayoutSuitableToOperateOn(bool useGlobalHistoryId, HistoryIds layoutHistoryIds, HistoryIds pointInTime)
		{
			if (useGlobalHistoryId)
			{
				// Suitable means the layout's id is at or before the point in time;
				// LayoutMatchesPointInTime instead requires the ids to be equal.
				return layoutHistoryIds.GlobalHistoryId <= pointInTime.GlobalHistoryId;
			}
			else
			{
				return layoutHistoryIds.LocalHistoryId <= pointInTime.LocalHistoryId;
			}
		}
		
		[BurstCompile]
		public static bool LayoutMatchesPointInTime(bool useGlobalHistoryId, HistoryIds layoutHistoryIds, HistoryIds pointInTime)
		{
			if (useGlobalHistoryId)
			{
				return layoutHistoryIds.GlobalHistoryId == pointInTime.GlobalHistoryId;
			}
			else
			{
				return layoutHistoryIds.LocalHistoryId == pointInTime.LocalHistoryId;
			}
		}
	}
}
