/*
 * Checks campaign bookmarks shown as GM blocks against a loopback backend, and the links made from
 * ids. The first test connects the socket client to the loopback server from
 * BackendSocketClientTests and applies backend bookmark lists in turn. It deletes one bookmark
 * through its block, then pumps frames while counting the delete frames the server receives,
 * expecting exactly one. The second test round-trips a published board's URI and a bookmark link
 * through GetTaleSpireUrlParts and parses the id back from part 2.
 */
using System.Threading;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using DataModel;
using GarteTro;
using Tests.GameSequencer010;
using Unity.Mathematics;
using UnityEngine.LowLevel;
using Xunit;

namespace Tests010
{
    [Collection("010_GameSequencer")]
    public class MarkerTests
    {
        /// <summary>
        /// Fixed ids, so received bytes and parsed link parts can be compared exactly.
        /// </summary>
        private static readonly NGuid Deleted = new NGuid("0d3e5f71-8a92-4bc4-b6d7-e8f9a0b1c2d3");
        private static readonly NGuid DeletedElsewhere = new NGuid("7f1c2a9e-3b44-4d0e-9a51-0c2b6e8d1f35");

        private static BList<CampaignMarker> Markers(params (NGuid id, float3 position)[] markers)
        {
            // Every marker gets the same alias "Harbour"; only its id and position differ.
            var list = new BList<CampaignMarker>(2);
            foreach (var (id, position) in markers)
                list.Add(CampaignMarker.ToCampaignMarker(new Api5Bookmark { Id = id, Position = position, Alias = "Harbour" }));
            return list;
        }

        [Fact]
        public void ABookmarkRemovedIsDeletedOnceAndOneRemovedElsewhereIsNotDeletedAgain()
        {
            using var server = new BackendSocketClientTests.LoopbackServer();
            BackendSocketClientTests.Connect(server);
            using var s = new BoardSession();
            // The campaign's bookmarks of this board, shown as GM blocks.
            MarkerManager.ApplyFromBackendForBoard(Markers((Deleted, new float3(1, 0, 1)), (DeletedElsewhere, new float3(5, 0, 5))));

            // The GM removes one with its block's delete button; the backend's list then lacks the one another
            // client removed, and then both.
            Assert.True(GmBlockManager.Instance.TryFindBlockBase(new float3(1, 0, 1), default, out var block));
            // The block's delete sends the request, and the two lists that follow are the backend
            // catching up, first without DeletedElsewhere and then empty.
            block.DeleteMarker();
            MarkerManager.ApplyFromBackendForBoard(Markers((Deleted, new float3(1, 0, 1))));
            MarkerManager.ApplyFromBackendForBoard(Markers());
            // Frames run until the delete has reached the server (however slow the machine), then a while longer,
            // in which a second delete would arrive.
            var deletes = 0;
            // Stops 30 frames after the first delete is seen, or after 1000 frames if none
            // arrives, in which case the count stays 0 and the final assert fails.
            for (int frame = 0, after = 0; after < 30 && frame < 1000; frame++)
            {
                PlayerLoop.RunFrame();
                Thread.Sleep(10);
                if (deletes > 0) after++;
                while (server.Received.TryDequeue(out var received))
                {
                    // A frame counts as a delete when its bytes at index 1 and 2 hold these
                    // values; its bookmark id is read from index 7 onward.
                    if (received.Length > 2 && received[1] == 80 && received[2] == 3)
                    {
                        deletes++;
                        Assert.Equal(Deleted, new NGuid(received[7..]));
                    }
                }
            }
            // Exactly one delete: the one for Deleted, and none for DeletedElsewhere, which left
            // the backend list without a local delete.
            Assert.Equal(1, deletes);
        }

        [Fact]
        public void APublishedBoardsAddressAndABookmarksLinkReadBackAsTheirIds()
        {
            var board = new Api3PublishedBoardSummary0 { Id = DeletedElsewhere, Name = "Harbour" };
            // Part 2 of the URL parts is the id in hex, and parsing it must give back the board's
            // id.
            Assert.True(NGuid.TryParseHexString(LocalConnectionManager.GetTaleSpireUrlParts(board.ToUri())[2], out var boardId));
            Assert.Equal(DeletedElsewhere, boardId);

            // The goto link must carry the bookmark's id in the same part, so it parses back to
            // Deleted.
            var link = LocalConnectionManager.MakeGotoBookmarkLink(new MarkerGuid(Deleted));
            Assert.True(NGuid.TryParseHexString(LocalConnectionManager.GetTaleSpireUrlParts(link)[2], out var bookmarkId));
            Assert.Equal(Deleted, bookmarkId);
        }
    }
}
