using System;
using System.Reflection;
using Bounce.Singletons;
using DataModel;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;
using Tests017;

namespace Tests010
{
    /// <summary>
    /// The board's side of the builder scene: the singletons the board and its host link use, on one hub as the
    /// start makes them, and a new board made as BoardSessionManager makes one, in a room of this machine.
    /// </summary>
    internal sealed class BoardSession : IDisposable
    {
        private readonly GameObject _hub;
        private readonly BoardPresentation _presentation;

        public BoardSession()
        {
            Tests015.AssetFixture.Ensure();
            // The test placeables (TestBoard's Tile and Prop) are in the asset table and reserved with the
            // placeable manager, as loading a pack's index does.
            PlaceableManager.GetInternalPlaceableData(out var assetInfo, out var infoMap, out _);
            foreach (var id in new[] { TestBoard.Tile, TestBoard.Prop })
            {
                if (!infoMap.ContainsKey(id))
                    PlaceableManager.ReservePlaceable(assetInfo, infoMap, ref AssetDb.GetPlaceableData(id).Value);
            }
            // Made inactive and woken once whole, as a scene wakes its objects once it is loaded.
            _hub = new GameObject("Builder");
            _hub.SetActive(false);
            _hub.AddComponent<SingletonHub>();
            foreach (var type in new[] { typeof(DevSettings), typeof(BouncePhysics), typeof(Bounce.Physics.StandalonePhysicsDriver), typeof(CameraController), typeof(PixelPickingManager), typeof(GlobalShaderData), typeof(CreatureManager), typeof(HideVolumeManager), typeof(GmBlockManager), typeof(FogMesherManager),
                         typeof(DumbHostLink), typeof(BoardSyncManager), typeof(BoardBuilder) })
            {
                var go = new GameObject(type.Name);
                go.transform.SetParent(_hub.transform, false);
                var component = go.AddComponent(type);
                PlayerLoop.FillSerializedReferences(component);
                // The GM blocks' prefab holds its three pieces (cinematic, atmosphere, marker), as the scene's does.
                if (component is GmBlockManager)
                {
                    var prefab = (TaleSpire.GameMaster.Blocks.GMDataBlockBase)type.GetField("_prefab", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(component);
                    var pieces = new Transform[3];
                    for (var i = 0; i < pieces.Length; i++)
                        (pieces[i] = new GameObject("Piece").transform).SetParent(prefab.transform, false);
                    Tests015.AssetFixture.SetField(prefab, "_blocks", pieces);
                }
            }
            _hub.SetActive(true);
            PlayerLoop.RunFrame();
            // The board as BoardSessionManager makes a new one (its atmosphere, colours, water and north are
            // left at their defaults: they need the content packs' databases), with the local client the
            // master client claims.
            var presentation = _presentation = new BoardPresentation();
            var board = Board = new Board(CreatureManager.Instance, HideVolumeManager.Instance, GmBlockManager.Instance, GlobalShaderData.Instance, BoardSyncManager.Instance);
            BoardSyncManager.RegisterBoard(board);
            board.Initialize(presentation);
            board.SetLocalClient(new Client(0));
            // A new board has no sectors on the server: those around the origin count as loaded, as the
            // sector download marks them.
            for (short x = -1; x <= 1; x++)
            for (short y = -1; y <= 1; y++)
            for (short z = -1; z <= 1; z++)
            {
                BoardMath.BaseBoardZoneCoordToInfo(new Bounce.Mathematics.short3(x, y, z), out var subBoard, out var sector, out _);
                BoardSyncManager.MarkAreaLoaded(new SubBoardSectorId(subBoard, sector));
            }
            SetStatic("_boardPresentation", presentation);
            SetStatic("_board", board);
            // The host link's messages go through this machine's room, joined with the user id the
            // connection manager gives: client and player guids.
            PhotonNetwork.AuthValues = new AuthenticationValues { UserId = Guid.NewGuid() + "#" + Guid.NewGuid() };
            PhotonNetwork.ConnectToRegion(CloudRegionCode.eu, "1", null);
            PlayerLoop.RunFrame();
            PhotonNetwork.JoinOrCreateRoom(board.GetHashCode().ToString(), new RoomOptions(), null);
            PlayerLoop.RunFrame();
            Assert.True(PhotonNetwork.isMasterClient);
        }

        private static void SetStatic(string field, object value) =>
            typeof(BoardSessionManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

        public readonly Board Board;

        /// <summary>
        /// The board's update as BoardSessionManager runs it each frame (without materializing, which needs the
        /// content packs): the first applies the local ops and sends them to the host, the room brings the
        /// host's committed copies back on the next frame, the second applies them.
        /// </summary>
        public void Step()
        {
            for (var i = 0; i < 2; i++)
            {
                var result = Board.Update(DumbHostLink.Instance, BoardSyncManager.ExternalSyncManager);
                Assert.True(result == BoardUpdateResult.Success, $"{result}: {Board.LastException}");
                // A local copy's clipboard text is made on a thread of its own before the host's answer comes.
                var copied = Board.GetMostRecentCopied_LocalOnly();
                var wait = System.Diagnostics.Stopwatch.StartNew();
                while (copied != null && !copied.IsCommitted && copied.String == null && wait.ElapsedMilliseconds < 5000)
                    System.Threading.Thread.Sleep(1);
                PlayerLoop.RunFrame();
            }
        }

        public void Dispose()
        {
            PhotonNetwork.Disconnect();
            PlayerLoop.RunFrame();
            SetStatic("_board", null);
            SetStatic("_boardPresentation", null);
            Board.Dispose();
            _presentation.Dispose();
            UnityEngine.Object.DestroyImmediate(_hub);
        }
    }
}
