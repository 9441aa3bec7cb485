using System.Linq;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using Start;
using Object = UnityEngine.Object;

namespace Tests.Start
{
    /// <summary>
    /// Board jobs that faults once stopped: a hide volume drawn on a board that holds a tile, the campaign joined again
    /// after its default board is deleted (two quick ruler clicks far apart: BoardSceneTests' ruler).
    /// </summary>
    public class BoardFaultTests
    {
        [Fact]
        public void AHideVolumeDrawnOnABoardWithATileKeepsTheGmOnTheBoard() { using var world = new GameWorld(); world.Run(typeof(BoardFaultTests), nameof(HideVolumeOverTile)); }

        static void HideVolumeOverTile()
        {
            Game.JoinNewCampaign("Hidden Floors");
            var board = BoardSessionManager.CurrentBoardInfo.Id;
            NGuid floor = Tests015.ShippedPack.Floor.Value;
            BoardBuilder.AddAsset(PlaceableKind.Tile, floor, new float3(2, 0, 2), 0);
            Game.Until(() => BoardSessionManager.Board.TryGetZone(0, 0, 0, out var zone) && Sets(zone).Any(d => d.ActiveLayouts.Any(l => l.AssetId == floor)), "the tile is on the board");

            BoardSceneTests.DrawHideVolume();
            Game.Until(() => Object.FindObjectsOfType(typeof(HideVolumeItem)).Length == 1, "the hide volume is shown");

            // The board's update takes the volume in (the zones' hide masks) and the GM is still on the board.
            Game.Frames(60);
            Assert.True(BoardSessionManager.InBoard, "the GM is on the board");
            Assert.Equal(board, BoardSessionManager.CurrentBoardInfo.Id);
        }

        [Fact]
        public void TheCampaignJoinsABoardAfterItsDefaultBoardIsDeleted() { using var world = new GameWorld(); world.Run(typeof(BoardFaultTests), nameof(DeleteDefaultBoard)); }

        static void DeleteDefaultBoard()
        {
            Game.JoinNewCampaign("Lost Default");
            BoardInfo first = BoardSessionManager.CurrentBoardInfo;
            // The boards panel's new board button, then the first board's delete button, confirmed by typing DELETE.
            CampaignSessionManager.NewBoard();
            Game.Until(() => BoardSessionManager.InBoard && !BoardSessionManager.CurrentBoardInfo.Id.Equals(first.Id), "the new board's session is Active");
            var second = BoardSessionManager.CurrentBoardInfo.Id;
            CampaignSessionManager.DeleteBoard(first);
            Player.ConfirmTyped("DELETE");
            Game.Until(() => CampaignSessionManager.MostRecentBoardList.Count == 1, "the board is deleted");

            // Back to the main menu (the exit menu's Yes), the campaign clicked and played: its remaining board is joined.
            GameMaster.ReturnToLoginScene();
            Game.Until(() => Object.FindObjectOfType<CampaignUIListItem>() != null, "the main menu lists the campaign");
            Game.Frames(1);
            Object.FindObjectOfType<CampaignUIListItem>().Click();
            Game.Frames(1);
            Object.FindObjectOfType<HostOrJoin>().PlayButton();
            Game.Until(() => BoardSessionManager.InBoard, "a board of the campaign is joined", 3600);
            Assert.Equal(second, BoardSessionManager.CurrentBoardInfo.Id);
        }

        static System.Collections.Generic.IEnumerable<ClientZoneData> Sets(Zone zone)
        {
            var sets = new System.Collections.Generic.List<IAssetSet>();
            zone.ProvideActiveAssetSets(sets);
            return sets.OfType<ClientZoneData>();
        }
    }
}
