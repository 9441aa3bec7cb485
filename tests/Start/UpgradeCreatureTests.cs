using System.Linq;
using Bounce.Unmanaged;
using Start;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Start.SceneBuild;
using Object = UnityEngine.Object;

namespace Tests.Start
{
    /// <summary>
    /// A board's creatures through the campaign's upgrade: the board taken back to the older version (the server's
    /// rollback), upgraded from the main menu's campaign info panel, then joined.
    /// </summary>
    public class UpgradeCreatureTests
    {
        [Fact]
        public void ACreatureOnABoardDowngradedAndUpgradedIsOnTheBoardWhenItIsJoined() { using var world = new GameWorld(); world.Run(typeof(UpgradeCreatureTests), nameof(UpgradedCreature)); }

        /// <summary>
        /// The game master places a goblin and leaves for the main menu; the campaign is downgraded (its board's
        /// creatures go back to the older list the upgrade fetches) and upgraded, and the board joined again.
        /// </summary>
        static void UpgradedCreature()
        {
            Game.JoinNewCampaign("Creature Keep");
            NGuid goblin = AssetDb.GetGroupsByKind(AssetDb.DbEntry.EntryKind.Creature).SelectMany(g => g.Entries).Single(e => e.Name == "Goblin").Id;
            CreatureManager.CreateAndAddNewCreature(new CreatureDataV2(goblin), new float3(2, 0, 2), Quaternion.identity);
            CreatureGuid placed = default;
            Game.Until(() => (placed = CreaturePresenter.AllCreatureAssets.Select(a => a.CreatureId).FirstOrDefault()) != default, "the goblin is on the board");
            Game.Player.Leave = true;
            Game.Until(() => Object.FindObjectOfType<CampaignUIListItem>() != null && !SceneManager.GetSceneByName("UI").IsValid(), "back at the main menu", 1200);

            Game.Frames(1);
            Object.FindObjectOfType<CampaignUIListItem>().Click();
            Game.Until(() => CampaignSessionManager.InCampaign, "the campaign is selected");
            var info = Object.FindObjectOfType<CampaignInfoPanel>();
            var states = Field<GameObject[]>(info, "campaignOwnershipState");
            info.DowngradeSelectedCampaign();
            Player.ConfirmTyped("DOWNGRADE");
            Game.Until(() => states[1].activeSelf, "the panel shows the campaign as too old");
            info.UpgradeCampaign();
            var progress = Field<TMP_Text>(Object.FindObjectOfType<ProcessItemsPanel>(), "processingText");
            Game.Until(() => progress.text == "Campaign Upgrade Complete", "the upgrade is complete", 1800);
            Game.Until(() => states[0].activeSelf, "the panel shows the campaign as current");

            Object.FindObjectOfType<HostOrJoin>().PlayButton();
            Game.Until(() => BoardSessionManager.InBoard, "the board is joined again", 3600);
            Game.Until(() => CreaturePresenter.AllCreatureAssets.Any(a => a.CreatureId == placed), "the goblin is on the board after the join");
            CreatureManager.TryGetCreatureData(placed, out var data);
            Assert.Equal(goblin, data.BoardAssetIds.Single());
            Assert.True(math.distance(data.Position, new float3(2, 0, 2)) < 1f, "the goblin stands where it was placed");
        }
    }
}
