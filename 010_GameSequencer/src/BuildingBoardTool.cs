/*
 * Static helpers shared by building tools: a most-recent-first history of placed assets that
 * raises an event on change, and a dispatcher that starts tile or prop placement for a placeable
 * handle.
 */
using Bounce;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using System;
using UnityEngine;

public abstract class BuildingBoardTool : BoardTool
{
    private static readonly AssetDb.DbGroup BuildHistoryDbGroup = new AssetDb.DbGroup("History");
    private const int _HISTORY_CAPACITY = 24;

    public static AssetDb.DbGroup GetBuildHistory()
    {
        return BuildHistoryDbGroup;
    }
    
    public static event System.Action<AssetDb.DbGroup> OnBuildHistoryChange;

    public static void RecordInBuildHistory(NGuid nGuid)
    {
        // Guids with no index data are ignored. A repeated entry moves to the front rather than
        // appearing twice; after the insert, a list of 24 drops index 23, so it holds at most 23
        // entries, and listeners then receive the group.
        var hasIndex = AssetDb.TryGetIndexData(nGuid, out var dbEntry);

        if (hasIndex)
        {
            var myEntryList = BuildHistoryDbGroup.Entries;
            
            if (myEntryList.Contains(dbEntry))
            {
                myEntryList.Remove(dbEntry);
            }

            myEntryList.Insert(0, dbEntry);
            
            if (myEntryList.Count >= _HISTORY_CAPACITY)
            {
                myEntryList.RemoveAt(_HISTORY_CAPACITY - 1);
            }
            
            OnBuildHistoryChange?.Invoke(BuildHistoryDbGroup);
        }
    }

    public static void StartPlaceTool(PlaceableHandle boardAsset, Vector3 position, float rotation, bool alreadyOnBoard = true)
    {
        var uuid = boardAsset.BoardAssetId;
        var bounds = boardAsset.SelectionBounds;
        // Kinds other than Tile and Prop start no placement.
        switch (boardAsset.Kind)
        {
            case PlaceableKind.Tile:
                TileBuilderBoardTool.SetupTileForPlacement(uuid, position, rotation, bounds, true, alreadyOnBoard:alreadyOnBoard);
                break;
            case PlaceableKind.Prop:
                PropPlaceBoardTool.SetupPropForPlacement(uuid, position, rotation, bounds, true, alreadyOnBoard:alreadyOnBoard);
                break;
        }
    }
}
