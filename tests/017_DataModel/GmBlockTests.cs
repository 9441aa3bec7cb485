/*
 * Checks GM text blocks on a Board: a block is added, its state replaced and then removed, and a
 * second add with an id already in use leaves the first block as it was.
 */
using Bounce.Unmanaged;
using DataModel;
using Unity.Mathematics;
using Xunit;

namespace Tests017
{
    public class GmBlockTests
    {
        private static readonly NGuid Id = new NGuid("0badf00d-0000-4000-8000-000000000017");

        /// <summary>
        /// Returns null when no block has the id; a block of any other type fails the IsType
        /// assert.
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

            // The id and position stay the same and only the text is new, so only the text
            // changes.
            t.Board.SetGmBlockState(new TextBlock { Id = Id, Position = new float3(20, 0, 3), Text = "A disarmed trap" });
            t.Step();
            Assert.Equal("A disarmed trap", TextOf(t.Board));

            t.Board.RemoveGmBlock(Id);
            t.Step();
            Assert.Null(TextOf(t.Board));
        }

        [Fact]
        public void AddingABlockWhoseIdIsTakenLeavesTheFirstOne()
        {
            using var t = new TestBoard();
            t.Board.AddGmBlock(new TextBlock { Id = Id, Position = new float3(20, 0, 3), Text = "A trap" });
            t.Step();

            t.Board.AddGmBlock(new TextBlock { Id = Id, Position = new float3(1, 0, 1), Text = "Another" });
            t.Step();

            // The text is unchanged, showing the second add was not applied over the first.
            Assert.Equal("A trap", TextOf(t.Board));
        }
    }
}
