/*
 * Holds one immutable survey record of a placeable: its id, count, bounds, layout index range, and
 * a packed set index. The constructor builds the DataSetIndex from setIndex and subSetIndex, so it
 * throws if setIndex needs more than 24 bits.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using UnityEngine;

namespace DataModel
{
    [BurstCompile]
    public readonly struct AssetSurveyEntry
    {
        public readonly NGuid PlaceableId;
        public readonly int PlaceableCount;
        public readonly Bounds Bounds;
        public readonly LayoutSubsection LayoutSubsection;
        public readonly DataSetIndex DataSetIndex;

        public AssetSurveyEntry(NGuid placeableId, int count, Bounds bounds, uint setIndex, byte subSetIndex, LayoutSubsection layoutSubsection)
        {
            PlaceableId = placeableId;
            PlaceableCount = count;
            Bounds = bounds;
            LayoutSubsection = layoutSubsection;
            DataSetIndex = new DataSetIndex(setIndex, subSetIndex);
        }
    }
}
