/*
 * Checks hide volumes. A volume covering a prop sets that prop's shader hide state and the board's
 * hide state at its position. Switching the volume off or removing it clears both, and moving it
 * over the tile hides the tile instead. HideVolumeLooksWrong is also checked against plausible and
 * implausible volumes.
 */
using System.Linq;
using Bounce.TaleSpire.AssetManagement;
using DataModel;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace Tests017
{
    public class HideVolumeTests
    {
        private static Bounds MinMax(float3 min, float3 max)
        {
            var bounds = new Bounds();
            bounds.SetMinMax(min, max);
            return bounds;
        }

        /// <summary>A tile at (2,0,2) and a prop at (8.5,0.5,2.5) in a volume around the prop only.</summary>
        private static (TestBoard t, HideVolume volume) BoardWithPropInAVolume()
        {
            var t = new TestBoard();
            t.Board.AddAsset(PlaceableKind.Tile, TestBoard.Tile, new float3(2, 0, 2), 0, ShaderState.DropInAnimationKind.Place);
            t.Board.AddAsset(PlaceableKind.Prop, TestBoard.Prop, new float3(8.5f, 0.5f, 2.5f), 0, ShaderState.DropInAnimationKind.Place);
            t.Step();
            // The box x 7..10, y -1..3, z 1..4 covers the prop at 8.5 but not the tile at 2..4,
            // and state 1 hides.
            var volume = new HideVolume(MinMax(new float3(7, -1, 1), new float3(10, 3, 4)), 1);
            t.Board.AddHideVolume(volume);
            t.Step();
            return (t, volume);
        }

        private static int[] HideStates(TestBoard t)
        {
            var ssm = t.Presentation.ShaderStateManager;
            // Sorting by x puts the tile's state first and the prop's second.
            return t.Placed().OrderBy(p => p.placeable.WorldOrigin.x)
                .Select(p => (int)ssm.GetShaderStateForId(p.placeable.ShaderStateId).HideVolumeState).ToArray();
        }

        [Fact]
        public void AHideVolumeHidesWhatItCoversUntilItIsRemoved()
        {
            var (t, volume) = BoardWithPropInAVolume();
            // The TestBoard arrives inside a tuple, so this using block is what disposes it.
            using (t)
            {
                // The tile is visible and the prop hidden, and the board reports 1 at the prop's
                // position as well.
                Assert.Equal(new[] { 0, 1 }, HideStates(t));
                Assert.Equal(1, t.Board.GetHideStateForItemAtPosition(new float3(8.5f, 0.5f, 2.5f)));

                t.Board.RemoveHideVolume(volume.Id);
                t.Step();

                Assert.Equal(new[] { 0, 0 }, HideStates(t));
                Assert.Equal(0, t.Board.GetHideStateForItemAtPosition(new float3(8.5f, 0.5f, 2.5f)));
            }
        }

        [Fact]
        public void AVolumeSwitchedOffShowsWhatItCoversAndMovedOverTheTileHidesIt()
        {
            var (t, volume) = BoardWithPropInAVolume();
            using (t)
            {
                // The same id, bounds and version with state 0 switch the volume off without
                // removing it.
                t.Board.SetHideVolumeState(new HideVolume(volume.Id, volume.Bounds, 0, volume.Version));
                t.Step();
                Assert.Equal(new[] { 0, 0 }, HideStates(t));
                Assert.Equal(0, t.Board.GetHideStateForItemAtPosition(new float3(8.5f, 0.5f, 2.5f)));

                // The version is raised by one along with the new bounds x 1..5, which now cover
                // the tile at x 2 and no longer the prop at 8.5.
                t.Board.SetHideVolumeState(new HideVolume(volume.Id, MinMax(new float3(1, -1, 1), new float3(5, 3, 4)), 1, volume.Version + 1));
                t.Step();
                Assert.Equal(new[] { 1, 0 }, HideStates(t));
            }
        }

        [Fact]
        public void OnlyAPlausibleVolumeLooksRight()
        {
            var cube = MinMax(new float3(0, 0, 0), new float3(2, 2, 2));
            // A cube 2 units on each side passes with either state 1 or state 0.
            Assert.False(HideVolume.HideVolumeLooksWrong(new HideVolume(cube, 1)));
            Assert.False(HideVolume.HideVolumeLooksWrong(new HideVolume(cube, 0)));
            // A state past 1, a flat or huge box, a box at no number, a version past a billion.
            Assert.True(HideVolume.HideVolumeLooksWrong(new HideVolume(cube, 2)));
            Assert.True(HideVolume.HideVolumeLooksWrong(new HideVolume(MinMax(new float3(0, 0, 0), new float3(2, 0, 2)), 1)));
            Assert.True(HideVolume.HideVolumeLooksWrong(new HideVolume(MinMax(new float3(0, 0, 0), new float3(2, 6002, 2)), 1)));
            Assert.True(HideVolume.HideVolumeLooksWrong(new HideVolume(new Bounds(new Vector3(float.NaN, 0, 0), Vector3.one), 1)));
            // This volume has a default id and a plausible cube, so only its version is out of
            // range.
            Assert.True(HideVolume.HideVolumeLooksWrong(new HideVolume(default, cube, 1, 1_000_000_001)));
        }
    }
}
