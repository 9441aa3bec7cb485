/*
 * Tests GM blocks on a board. A text block is added, changed and removed through TestBoard, and a
 * second add with an id already in use must leave the first block in place. A separate board is
 * built with a modification tracker under which only zones with x 0 count as loaded. Two blocks
 * queued in one frame, the first one outside that area, must still leave the second block applied
 * after a single Update. TextOf is the shared read-back: it returns the block's text, or null when
 * no block has the shared id.
 */
using Bounce.Mathematics;
using Bounce.Unmanaged;
using DataModel;
using Unity.Mathematics;
using Xunit;

namespace Tests017
{
    public class GmBlockTests
    {
        /// <summary>
        /// Every test uses this one id, and TextOf looks blocks up by it.
        /// </summary>
        private static readonly NGuid Id = new NGuid("0badf00d-0000-4000-8000-000000000017");

        /// <summary>
        /// Returns null when no block has this id. Assert.IsType fails the test if the block found
        /// is not a TextBlock.
        /// </summary>
        private static string TextOf(Board board) =>
            board.TryGetGmBlock(Id, out var block) ? Assert.IsType<TextBlock>(block).Text : null;

        [Fact]
        public void ATextBlockIsAddedChangedAndRemoved()
        {
            using var t = new TestBoard();
            t.Board.AddGmBlock(new TextBlock { Id = Id, Position = new float3(20, 0, 3), Text = "A trap" });
            t.Step();
            Assert.Equal("A trap", TextOf(t.Board));

            // Setting the state with the same id replaces the block's text in place rather than
            // adding a second block.
            t.Board.SetGmBlockState(new TextBlock { Id = Id, Position = new float3(20, 0, 3), Text = "A disarmed trap" });
            t.Step();
            Assert.Equal("A disarmed trap", TextOf(t.Board));

            t.Board.RemoveGmBlock(Id);
            t.Step();
            // After removal, the lookup fails and TextOf gives null.
            Assert.Null(TextOf(t.Board));
        }

        [Fact]
        public void AddingABlockWhoseIdIsTakenLeavesTheFirstOne()
        {
            using var t = new TestBoard();
            t.Board.AddGmBlock(new TextBlock { Id = Id, Position = new float3(20, 0, 3), Text = "A trap" });
            t.Step();

            // This add differs in position and text but reuses the id. After Step, the first
            // block's text is still the one found.
            t.Board.AddGmBlock(new TextBlock { Id = Id, Position = new float3(1, 0, 1), Text = "Another" });
            t.Step();

            Assert.Equal("A trap", TextOf(t.Board));
        }

        /// <summary>Only zone x 0 is loaded, as when the rest of the board is still streaming in.</summary>
        private sealed class FirstZonesLoaded : IBoardModificationTracker
        {
            /// <summary>
            /// Every member answers true except the zone-coordinate overload of
            /// MarkAreaModifiedOrEnqueueIfNotLoaded. That overload reports an area as loaded only
            /// when its zone x is 0.
            /// </summary>
            public bool OnMessage(short3 zoneCoord, in Spaghet.Runtime.StateMessage stateMessage) => true;
            public void OnMessageDontMarkModified(SubBoardSectorId id, in Spaghet.Runtime.StateMessage stateMessage) { }
            public bool CheckIfIsAreaLoadedEnqueuingIfNot(short3 zoneCoord) => true;
            public bool CheckIfIsAreaLoadedEnqueuingIfNot(short3 minZoneCoord, short3 maxZoneCoord) => true;
            /// <summary>
            /// Any zone with an x other than 0 makes this return false, as an area that is not
            /// loaded would.
            /// </summary>
            public bool MarkAreaModifiedOrEnqueueIfNotLoaded(short3 zoneCoord, Board.ChangeKind changeKind) => zoneCoord.x == 0;
            public bool MarkAreaModifiedOrEnqueueIfNotLoaded(Zone zone, Board.ChangeKind changeKind) => true;
            public bool MarkAreaModifiedOrEnqueueIfNotLoaded(SubBoardSectorId id, Board.ChangeKind changeKind) => true;
            public bool MarkAreaModifiedOrEnqueueIfNotLoaded(short3 minZoneCoord, short3 maxZoneCoord, Board.ChangeKind changeKind) => true;
            public bool MarkAreaModifiedOrEnqueueIfNotLoaded(SubBoardId subBoardId, SectorId sectorId, Board.ChangeKind changeKind) => true;
            public bool MarkAreaModifiedOrEnqueueIfNotLoaded(SubBoardId minSubBoard, SectorId minSector, SubBoardId maxSubBoard, SectorId maxSector, Board.ChangeKind changeKind) => true;
        }

        [Fact]
        public void ABlockInAnAreaNotLoadedLeavesTheNextBlockOfTheFrameApplied()
        {
            using var t = new TestBoard();
            // This board is built directly with the tracker, not through TestBoard. The TestBoard
            // is used only as the host link passed to Update.
            using var board = new Board(null, null, null, null, new FirstZonesLoaded());
            board.SetLocalClient(TestBoard.Local);
            // The far block is queued first, so the near block comes after it in the same frame.
            board.AddGmBlock(new TextBlock { Id = new NGuid("0badf00d-0000-4000-8000-000000000018"), Position = new float3(100, 0, 3), Text = "Far" });
            board.AddGmBlock(new TextBlock { Id = Id, Position = new float3(1, 0, 3), Text = "Near" });

            // The update must still succeed, and the near block queued after the far one must be
            // applied.
            Assert.Equal(BoardUpdateResult.Success, board.Update(t, null));
            Assert.Equal("Near", TextOf(board));
        }
    }
}
