using System.Linq;
using Bounce.Unmanaged;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using static Tests.Start.BoardToolTests;

namespace Tests.Start
{
    /// <summary>
    /// The board's physics in a player's jobs: placed tiles have their bodies (the shipped pack's colliders), which the
    /// tile tool and the mouse ray meet.
    /// </summary>
    public class PhysicsJobTests
    {
        [Fact]
        public void ATileDroppedOnAPlacedTileLiesOnIt() { using var world = new GameWorld(); world.Run(typeof(PhysicsJobTests), nameof(TileOnTile)); }

        static void TileOnTile()
        {
            Game.JoinNewCampaign("Tile On Tile");
            (NGuid tile, Vector2 centre) = TilePlacedByATap();
            // The mouse ray over the tile meets its top (the floor is 0.25 thick), not the mat under it.
            Game.Until(() => math.abs(Board(centre).y - 0.25f) < 0.01f, "the ray meets the tile");

            Game.Frames(10);
            Game.LeftButton(true);
            Game.LeftButton(false);
            Game.Until(() => Placed(tile).Count == 2, "the second tile is on the board");
            var heights = Placed(tile).Select(p => p.y).OrderBy(y => y).ToArray();
            Assert.Equal(0.25f, heights[1] - heights[0], 3);
        }
    }
}
