/*
 * Checks that opening a door through its menu on one board reaches the other player's board. A
 * door asset is packed from a state machine graph and registered in the shared asset database
 * under a content id. It is then placed and a step is run. The test sends the menu choice on the
 * local board, steps again and reads the door's state on the remote board. The finally block
 * undoes the registration and disposes the packed door, so later tests never see it.
 */
using System.Linq;
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using DataModel;
using Spaghet.Runtime;
using Tests.Spaghet;
using Unity.Mathematics;
using Xunit;

namespace Tests017
{
    public class ScriptStateTests
    {
        [Fact]
        public void ADoorOpenedFromItsMenuIsOpenOnTheOtherPlayersBoardToo()
        {
            Tests015.AssetFixture.Ensure();
            var door = StateMachineTests.PackDoor(StateMachineTests.DoorGraph());
            var doorId = ContentAddressTests.ContentId.Value;
            // The door has to be in AssetDb.Placeables before AddAsset, because the placement
            // looks it up by this id.
            AssetDb.Placeables[doorId] = door.TakeView();
            try
            {
                using var t = new TestBoard(withRemote: true);
                t.Board.AddAsset(PlaceableKind.Prop, doorId, new float3(3.5f, 0, 2.5f), 0, ShaderState.DropInAnimationKind.Place);
                t.Step();
                Assert.True(t.Board.TryGetZone(0, 0, 0, out var zone));
                zone.StateMachineManager.GetInternalState(out var states, out _, out _);
                // The placed item's ScriptIndex indexes the array filled by GetInternalState, and
                // Single fails if anything else was placed.
                var closed = states[t.Placed().Single().placeable.ScriptIndex];
                Assert.Equal(0, closed.ExecutionState.ExecutionStateCode);

                // The menu's first button, Open, as the placeable's menu sends it.
                t.Board.SendScriptMessage(zone.Coord, LocalMessageToScript.CreateMenuChoice(closed.ScriptId, closed.ExecutionState.InstructionIndex, 0));
                // This second step carries the menu message over to the remote board.
                t.Step();

                Assert.True(t.Remote.TryGetZone(0, 0, 0, out var remoteZone));
                // The remote state is looked up by ScriptId rather than by index, because nothing
                // here shows that the two boards order their arrays alike.
                Assert.True(remoteZone.StateMachineManager.TryGetState(closed.ScriptId, out var opened));
                Assert.Equal(1, opened.ExecutionState.ExecutionStateCode);
            }
            finally
            {
                AssetDb.Placeables.Remove(doorId);
                door.Dispose();
            }
        }
    }
}
