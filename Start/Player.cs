// The player's part, when the command line asks for it: once signed in with the campaign list shown, the player
// creates a campaign (--create-campaign NAME) with the main menu's own controls (its create button, the name typed
// into the dialog that asks for it, the dialog's accept button), and (--join) picks the first campaign listed and
// presses play, or (--redeem-invite CODE) types an invite code into the join field and presses redeem. On the board, a
// game master may (--make-unique) place a creature and make it unique (the creature menu's item), and (--invite) make
// an invite code for the campaign with the invite panel and print it (Player.Panels.cs, with the other panels' steps);
// once another player is on the board, it
// places a tile (--place-tile) and says a line in chat (--chat TEXT), as the build and chat tools do. What the player
// sees of the others' doing is printed: the campaign's unique creatures, the tiles on the board. It acts between
// frames, as input comes in.
using System;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using GarteTro;
using TMPro;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace Start
{
    public sealed partial class Player
    {
        public string CreateCampaign;
        public bool Join;
        public string RedeemInvite;
        public bool MakeUnique;
        public bool Invite;
        public bool PlaceTile;
        public string Chat;
        int m_Step;
        CampaignUIListItem m_Row;
        bool m_Placed;
        int m_TilesSeen;
        int m_UniquesSeen;

        public void Act()
        {
            switch (m_Step)
            {
                case 0:
                    var panel = UnityEngine.Object.FindObjectOfType<CampaignPanel>();
                    if (panel == null || !BackendManager.HasConnectionToBackend) return;
                    if (CreateCampaign != null)
                    {
                        Console.WriteLine("[Player] clicks: create campaign");
                        panel.CreateCampaign();
                    }
                    m_Step = CreateCampaign != null ? 1 : 2;
                    break;
                case 1:
                    var dialog = UnityEngine.Object.FindObjectOfType<SystemMessageTextField>();
                    if (dialog == null) return;
                    Console.WriteLine($"[Player] types \"{CreateCampaign}\" and clicks: {SceneBuild.Field<TextMeshProUGUI>(dialog, "_acceptText").text}");
                    SceneBuild.Field<TMP_InputField>(dialog, "_input").text = CreateCampaign;
                    dialog.PressAcceptBtn();
                    m_Step = 2;
                    break;
                case 2:
                    if (RedeemInvite != null)
                    {
                        var join = UnityEngine.Object.FindObjectOfType<HostOrJoin>();
                        Console.WriteLine($"[Player] types invite code \"{RedeemInvite}\" and clicks: redeem");
                        SceneBuild.Field<TMP_InputField>(join, "_joinIDInput").text = RedeemInvite;
                        join.RedeemInvite();
                        m_Step = 4;
                        return;
                    }
                    if (Upgrade) UpgradeCampaign();
                    if (!Join) return;
                    // A row is clicked once it has been on screen for a frame.
                    if (m_Row == null)
                    {
                        m_Row = UnityEngine.Object.FindObjectOfType<CampaignUIListItem>();
                        return;
                    }
                    Console.WriteLine($"[Player] clicks campaign: {m_Row.GetCampaignData().Alias}");
                    m_Row.Click();
                    m_Step = 3;
                    break;
                case 3:
                    Console.WriteLine("[Player] clicks: play");
                    UnityEngine.Object.FindObjectOfType<HostOrJoin>().PlayButton();
                    m_Step = 4;
                    break;
                case 4:
                    if (BoardSessionManager.InBoard) OnBoard();
                    break;
            }
        }

        void OnBoard()
        {
            if (CampaignSessionManager.UniqueCreaturesInfo.Count != m_UniquesSeen)
            {
                m_UniquesSeen = CampaignSessionManager.UniqueCreaturesInfo.Count;
                Console.WriteLine($"[Player] sees the campaign's unique creatures: {BounceMisc.Join(", ", CampaignSessionManager.UniqueCreaturesInfo, u => u.Data.UniqueId.Value)}");
            }
            int tiles = PresentedAssets();
            if (tiles != m_TilesSeen) Console.WriteLine($"[Player] sees {m_TilesSeen = tiles} tile(s) on the board");

            if (MakeUnique)
            {
                if (CreaturePresenter.AllCreatureAssets.Count == 0)
                {
                    if (m_Placed) return;
                    using var creatures = AssetDb.Creatures.GetKeyArray(Allocator.Temp);
                    if (creatures.Length == 0)
                    {
                        Console.WriteLine("[Player] finds no creature in the loaded content");
                        MakeUnique = false;
                        return;
                    }
                    NGuid creature = creatures[0];
                    Console.WriteLine($"[Player] places creature {creature}");
                    CreatureManager.CreateAndAddNewCreature(new CreatureDataV2(creature), new float3(1, 0, 1), Quaternion.identity);
                    m_Placed = true;
                    return;
                }
                CreatureGuid id = CreaturePresenter.AllCreatureAssets[0].CreatureId;
                Console.WriteLine($"[Player] clicks creature {id.Value}, menu: make unique");
                CreatureManager.MakeCreatureUnique(id);
                MakeUnique = false;
            }
            if (Invite) InvitePanel();
            if (Boards) BoardsPanel();
            // Another player is on the board once it has its id in the board's data.
            if ((PlaceTile || Chat != null) && BoardSessionManager.ClientDataModelIds.Count > 1)
            {
                if (PlaceTile && TileAsset(out NGuid tile))
                {
                    Console.WriteLine($"[Player] places tile {tile} at (2, 0, 2)");
                    PlaceableManager.Instance.LoadPlaceablePrototype(null, tile);
                    BoardBuilder.AddAsset(PlaceableKind.Tile, tile, new float3(2, 0, 2), 0);
                }
                if (Chat != null)
                {
                    Console.WriteLine($"[Player] says in chat: {Chat}");
                    ChatManager.SendChatMessage(Chat, LocalPlayer.Id.Value);
                }
                PlaceTile = false;
                Chat = null;
            }
        }

        /// <summary>The tiles and props the board shows around its origin.</summary>
        static unsafe int PresentedAssets()
        {
            int count = 0;
            BoardSessionManager.Instance.VisitAllPresentedAssetsInBounds(new Bounds(Vector3.zero, new Vector3(200, 100, 200)), new AssetCounter { Count = &count });
            return count;
        }

        unsafe struct AssetCounter : PlacableVisitor<AssetCounter>
        {
            public int* Count;

            public void Visit(in PlaceableLayout placeableLayout, in Placeable placeable, ref ShaderState shaderState, float time) => (*Count)++;
        }

        /// <summary>The first tile of the loaded content.</summary>
        static bool TileAsset(out NGuid tile)
        {
            using var ids = AssetDb.Placeables.GetKeyArray(Allocator.Temp);
            foreach (NGuid id in ids)
                if (AssetDb.GetPlaceableData(id).Value.Kind == PlaceableKind.Tile)
                {
                    tile = id;
                    return true;
                }
            Console.WriteLine("[Player] finds no tile in the loaded content");
            tile = default;
            return false;
        }
    }
}
