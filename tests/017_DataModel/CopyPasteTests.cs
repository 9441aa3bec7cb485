/*
 * Checks copy and paste on a Board. A tile and a prop are copied by a selection box and pasted at
 * a new point and rotation. The tests check the offsets, the turn about the copy's origin, and
 * zone placement across an edge. They also check undo and redo, fresh shader and script states for
 * pasted pieces, a hide volume applied to the paste, reading a clipboard string, and refusing a
 * paste when nothing is copied. BoardWithCopiedTileAndProp builds the shared starting board, and
 * Single picks out the pasted copy of an asset.
 */
using System.Linq;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using DataModel;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace Tests017
{
    public class CopyPasteTests
    {
        /// <summary>
        /// Unity's Bounds constructor wants a centre and a size, so the corners are set on an empty
        /// Bounds instead.
        /// </summary>
        private static Bounds MinMax(float3 min, float3 max)
        {
            var bounds = new Bounds();
            bounds.SetMinMax(min, max);
            return bounds;
        }

        /// <summary>
        /// A 2 by 1 tile at (2,0,2) and a prop standing on it at (3.5,0.5,2.5), both copied; the
        /// tile's corner is the copy's origin.
        /// </summary>
        private static TestBoard BoardWithCopiedTileAndProp()
        {
            // The caller owns the returned TestBoard and must dispose it.
            var t = new TestBoard();
            t.Board.AddAsset(PlaceableKind.Tile, TestBoard.Tile, new float3(2, 0, 2), 0, ShaderState.DropInAnimationKind.Place);
            t.Board.AddAsset(PlaceableKind.Prop, TestBoard.Prop, new float3(3.5f, 0.5f, 2.5f), 0, ShaderState.DropInAnimationKind.Place);
            t.Step();
            // The box x 1.5..4.5, y -0.5..2, z 1.5..3.5 encloses both the tile and the prop.
            t.Board.CopyAssetsInSelection(t.Board.MakeSelection(MinMax(new float3(1.5f, -0.5f, 1.5f), new float3(4.5f, 2, 3.5f))));
            t.Step();
            return t;
        }

        /// <summary>
        /// A slab as the clipboard carries it, of two layouts: TestBoard's Prop with one asset, at (1.5,0.5,0.5), then
        /// TestBoard's grid-aligned Tile with none.
        /// </summary>
        private const string PropThenEmptyTileLayout = "```H4sIAAAAAAAAAzv369xFJgYmBgYGQQYGMA0CjFAMEgPRMDEQmMZwgkGBGcQEAFBBtUw8AAAA```";

        private static Placeable Single(TestBoard t, Unity.Mathematics.float3 notAt, Bounce.Unmanaged.NGuid assetId)
        {
            // The original stays where it was, so the one asset of that id found elsewhere is the
            // pasted copy; Single throws when there is none or more than one.
            return t.Placed().Single(p => p.assetId == assetId && !p.placeable.WorldOrigin.Equals(notAt)).placeable;
        }

        [Fact]
        public void ACopyPastesElsewhereAtTheSameOffsets()
        {
            using var t = BoardWithCopiedTileAndProp();

            // Pasting the origin (2,0,2) at (6,0,2) shifts everything by 4 along x: the tile's
            // bounds max goes from (4,0.5,3) to (8,0.5,3), and the prop moves from x 3.5 to 7.5.
            t.Board.PasteCopied(new float3(6, 0, 2), 0);
            t.Step();

            Assert.Equal(4, t.Placed().Count);
            var tile = Single(t, new float3(2, 0, 2), TestBoard.Tile);
            Assert.Equal(new float3(6, 0, 2), tile.WorldOrigin);
            Assert.Equal(new Vector3(8, 0.5f, 3), tile.SelectionBounds.max);
            // The pasted tile gets a shader state of its own and a script index of -1, because it
            // has no script.
            Assert.NotEqual(0, tile.ShaderStateId);
            Assert.Equal(-1, tile.ScriptIndex);
            Assert.Equal(new float3(7.5f, 0.5f, 2.5f), Single(t, new float3(3.5f, 0.5f, 2.5f), TestBoard.Prop).WorldOrigin);
        }

        [Fact]
        public void ARotatedPasteTurnsTheCopyAboutItsOrigin()
        {
            using var t = BoardWithCopiedTileAndProp();

            // 6 steps of 15 degrees: a quarter turn, x goes to -z.
            t.Board.PasteCopied(new float3(6, 0, 2), 6);
            t.Step();

            var tile = Single(t, new float3(2, 0, 2), TestBoard.Tile);
            Assert.Equal(6, tile.Rotation);
            // The tile reaches 2 along x and 1 along z from its corner; turned, it covers x 6..7
            // and z 0..2, so its origin is the corner (6,0,0) and its bounds max is (7,0.5,2).
            Assert.Equal(new float3(6, 0, 0), tile.WorldOrigin);
            Assert.Equal(new Vector3(7, 0.5f, 2), tile.SelectionBounds.max);
            var prop = Single(t, new float3(3.5f, 0.5f, 2.5f), TestBoard.Prop);
            Assert.Equal(6, prop.Rotation);
            // The prop sat 1.5 along x and 0.5 along z from the origin; turned, that becomes 0.5
            // along x and -1.5 along z, which gives (6.5,0.5,0.5).
            Assert.Equal(new float3(6.5f, 0.5f, 0.5f), prop.WorldOrigin);
        }

        [Fact]
        public void APasteAcrossAZoneEdgePutsEachAssetInTheZoneOfItsOrigin()
        {
            using var t = BoardWithCopiedTileAndProp();

            // The tile's corner lands at x 15, in zone 0; the prop at x 16.5, in zone 1.
            t.Board.PasteCopied(new float3(15, 0, 2), 0);
            t.Step();

            // Only the two pasted pieces lie at x 15 or beyond, because the originals are at x 2
            // and 3.5.
            var pasted = t.Placed().Where(p => p.placeable.WorldOrigin.x >= 15).ToList();
            Assert.Equal(2, pasted.Count);
            // The tile reaches x 17 but still belongs to the zone of its corner.
            Assert.Equal(new short3(0, 0, 0), pasted.Single(p => p.assetId == TestBoard.Tile).zone);
            Assert.Equal(new short3(1, 0, 0), pasted.Single(p => p.assetId == TestBoard.Prop).zone);
        }

        [Fact]
        public void UndoRemovesTheWholePasteAndRedoBringsItBack()
        {
            using var t = BoardWithCopiedTileAndProp();
            t.Board.PasteCopied(new float3(6, 0, 2), 0);
            t.Step();

            t.Board.Undo();
            t.Step();

            var left = t.Placed();
            Assert.Equal(2, left.Count);
            // One undo takes away both pasted pieces and leaves only the originals at x 2 and 3.5.
            Assert.All(left, p => Assert.True(p.placeable.WorldOrigin.x < 6));

            t.Board.Redo();
            t.Step();

            Assert.Equal(4, t.Placed().Count);
        }
    
        [Fact]
        public void AfterAPasteASingleAssetIsAddedWithItsOwnShaderState()
        {
            using var t = BoardWithCopiedTileAndProp();
            t.Board.PasteCopied(new float3(6, 0, 2), 0);
            t.Step();

            t.Board.AddAsset(PlaceableKind.Prop, TestBoard.Prop, new float3(10.5f, 0, 10.5f), 0, ShaderState.DropInAnimationKind.Place);
            t.Step();

            var placed = t.Placed();
            Assert.Equal(5, placed.Count);
            // Five distinct ids show that the asset added after the paste took no id already given
            // to a pasted piece.
            Assert.Equal(5, placed.Select(p => p.placeable.ShaderStateId).Distinct().Count());
        }
    
        [Fact]
        public void PastedScriptedPropsGetScriptStatesOfTheirOwn()
        {
            Tests015.AssetFixture.Ensure();
            using var t = new TestBoard();
            t.Board.AddAsset(PlaceableKind.Prop, TestBoard.ScriptedProp, new float3(3.5f, 0.5f, 2.5f), 0, ShaderState.DropInAnimationKind.Place);
            t.Step();
            // The box around the scripted prop copies that prop alone.
            t.Board.CopyAssetsInSelection(t.Board.MakeSelection(MinMax(new float3(3, 0, 2), new float3(4, 2, 3))));
            t.Step();

            t.Board.PasteCopied(new float3(8, 0.5f, 2), 0);
            t.Step();

            var scriptIndices = t.Placed().Select(p => p.placeable.ScriptIndex).ToList();
            // The original and the copy must each hold a valid script index, and the two indices
            // must differ.
            Assert.Equal(2, scriptIndices.Count);
            Assert.All(scriptIndices, i => Assert.True(i >= 0));
            Assert.NotEqual(scriptIndices[0], scriptIndices[1]);
        }
    
        [Fact]
        public void APasteIntoAHideVolumeIsHiddenByIt()
        {
            using var t = BoardWithCopiedTileAndProp();
            // The volume x 5..10, y -1..3, z 0..4 covers where the paste lands but neither
            // original.
            t.Board.AddHideVolume(new HideVolume(MinMax(new float3(5, -1, 0), new float3(10, 3, 4)), 1));
            t.Step();

            t.Board.PasteCopied(new float3(6, 0, 2), 0);
            t.Step();

            var ssm = t.Presentation.ShaderStateManager;
            var placed = t.Placed();
            // Pasted pieces, at x 6 and beyond, read hide state 1, while the originals read 0.
            Assert.All(placed.Where(p => p.placeable.WorldOrigin.x >= 6), p => Assert.Equal(1, ssm.GetShaderStateForId(p.placeable.ShaderStateId).HideVolumeState));
            Assert.All(placed.Where(p => p.placeable.WorldOrigin.x < 6), p => Assert.Equal(0, ssm.GetShaderStateForId(p.placeable.ShaderStateId).HideVolumeState));
        }

        [Fact]
        public void ASlabEndingInATileLayoutWithNoAssetsTakesItsFirstAssetAsOrigin()
        {
            using var t = new TestBoard();
            // The push must succeed even though the last layout is empty, and the origin then
            // comes from the first asset's position.
            Assert.Equal(PushStringToTsClipboardResult.Success, t.Board.PushStringToTsClipboard(PropThenEmptyTileLayout));
            Assert.Equal(new float3(1.5f, 0.5f, 0.5f), t.Board.GetMostRecentCopied_LocalOnly().RoughBoundsInfo.Origin);
        }

        [Fact]
        public void APasteWithNothingCopiedIsRefused()
        {
            using var t = new TestBoard();
            t.Board.PasteCopied(new float3(6, 0, 2), 0);

            // Update is called directly so its result can be checked: the empty clipboard surfaces
            // as UnhandledException, its cause is kept in LastException, and nothing is placed.
            Assert.Equal(BoardUpdateResult.UnhandledException, t.Board.Update(t, null));
            Assert.Contains("Client clipboard empty", t.Board.LastException.Message);
            Assert.Empty(t.Placed());
        }
    }
}
