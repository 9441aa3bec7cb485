/*
 * Saves and restores StateMachineManager state the way a board sync does. The manager is
 * serialized, then read back with DeserializeForSync into states, heads and per-content script
 * hashes. It is rebuilt through a PartialStateMachineManager and the StartCreateFromPersisted job,
 * then checked script by script. If a saved hash no longer matches the placeable's script, that
 * placeable starts over in its starting state. A separate test lifts a legacy V4 manager into the
 * current one.
 */
using System;
using System.Collections.Generic;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Bounce.BlobAssets;
using Spaghet.Runtime;
using Spaghet.VM;
using Unity.Collections;
using Xunit;
using PrivateState_V4 = Spaghet.Legacy.V4.PrivateState;
using StateMachineManager_V4 = Spaghet.Legacy.V4.StateMachineManager;

namespace Tests.Spaghet
{
    public class SavedScriptStateTests
    {
        /// <summary>
        /// Receives the slot index of a restored script. Restore passes an array of these to
        /// StartCreateFromPersisted, and the tests read ScriptIndex afterwards.
        /// </summary>
        struct Owner : StateMachineManager.IScriptIndexOwner
        {
            public int ScriptIndex { get; set; }
        }

        /// <summary>
        /// A manager with two door scripts; the second one is opened (state 1).
        /// </summary>
        static StateMachineManager TwoDoors(BlobView<PlaceableData> door, out UniqueScriptId first, out UniqueScriptId second)
        {
            var manager = new StateMachineManager(new short3(4, 0, 4));
            // Both slots share the door blob. Each request returns the index of a new entry in the
            // internal state list, which is how the two ids are fetched below.
            int a = manager.RequestStateSlot(5, door, default);
            int b = manager.RequestStateSlot(5, door, default);
            manager.GetInternalState(out var states, out _, out _);
            first = states[a].ScriptId;
            second = states[b].ScriptId;
            var hash = door.Value.StateMachineScript.Value.ScriptHash;
            // Going by the fields the hash-matching test reads back, this message puts the second
            // door in state code 1 at instruction index 9, with _a set to 7. It carries the
            // script's own hash, so it is accepted.
            Assert.True(manager.ReceiveMessage(new StateMessageV6(second, hash, default, 12, 9, 1, 7, 0, 0, 0), false));
            return manager;
        }

        static StateMachineManager Restore(StateMachineManager saved, BlobView<PlaceableData> door, bool staleHash, NativeArray<Owner> owners)
        {
            using var bytes = new NativeList<byte>(256, Allocator.Persistent);
            saved.SerializeForSync(new BrSerialize.Writer(bytes));
            var reader = new BrSerialize.Reader();
            // Reading starts at offset 0, the start of what SerializeForSync wrote.
            reader.Reset(bytes.AsArray(), 0);
            StateMachineManager.DeserializeForSync(reader, out var serialized, out var heads, out var hashes);
            // Replacing the saved hash for the door's content id makes the saved states look as if
            // they came from a different compile of the script.
            if (staleHash)
                hashes[ContentAddressTests.ContentId] = new ScriptHash(1, 2, 3, 4);
            Assert.Equal(3, serialized.Length);
            Assert.True(hashes.TryGetValue(ContentAddressTests.ContentId, out var savedHash));
            Assert.Equal(!staleHash, savedHash.Equals(door.Value.StateMachineScript.Value.ScriptHash));

            // The partial manager starts with empty persistent private-state and id-to-index
            // collections, alongside everything that was deserialized.
            var partial = new StateMachineManager.PartialStateMachineManager(default, serialized,
                new NativeList<PrivateState>(4, Allocator.Persistent),
                new NativeHashMap<UniqueScriptId, int>(4, Allocator.Persistent), heads, hashes);
            using var layouts = new NativeList<SerializedPlaceableLayout>(1, Allocator.Persistent);
            layouts.Add(new SerializedPlaceableLayout(ContentAddressTests.ContentId, 2, true));
            // This is the content database the restore consults: the door's content id maps to the
            // same blob the states were saved against.
            using var db = new NativeHashMap<NGuid, BlobView<PlaceableData>>(1, Allocator.Persistent);
            db.Add(ContentAddressTests.ContentId.Value, door);

            // The job must complete before ToStateMachineManager turns the partial result into a
            // usable manager.
            StateMachineManager.StartCreateFromPersisted(partial, layouts, owners, db, default).Complete();
            return partial.ToStateMachineManager();
        }

        [Fact]
        public void SavedScriptStatesAreRestoredForTheirPlaceables()
        {
            var root = StateMachineTests.PackDoor(StateMachineTests.DoorGraph());
            var door = root.TakeView();
            var saved = TwoDoors(door, out var first, out var second);
            using var owners = new NativeArray<Owner>(new[] { new Owner { ScriptIndex = 1 }, new Owner { ScriptIndex = 2 } }, Allocator.Persistent);
            var restored = Restore(saved, door, false, owners);
            try
            {
                // Each owner still holds the slot index 1 or 2 it started with.
                Assert.Equal(new[] { 1, 2 }, new[] { owners[0].ScriptIndex, owners[1].ScriptIndex });
                Assert.True(restored.TryGetState(first, out var a));
                Assert.True(restored.TryGetState(second, out var b));
                Assert.Equal(0, a.ExecutionState.ExecutionStateCode);
                Assert.Equal(1, b.ExecutionState.ExecutionStateCode);
                // The value 7 sent to the second door in TwoDoors survives the save and restore.
                Assert.Equal(7ul, b._a);
                Assert.True(b.PlaceableData.IsCreated);
            }
            finally
            {
                saved.Dispose();
                restored.Dispose();
                root.Dispose();
            }
        }

        [Fact]
        public void StatesSavedByAnotherVersionOfTheScriptStartAfresh()
        {
            var root = StateMachineTests.PackDoor(StateMachineTests.DoorGraph());
            var door = root.TakeView();
            var saved = TwoDoors(door, out _, out var second);
            using var owners = new NativeArray<Owner>(new[] { new Owner { ScriptIndex = 1 }, new Owner { ScriptIndex = 2 } }, Allocator.Persistent);
            var restored = Restore(saved, door, true, owners);
            try
            {
                restored.GetInternalState(out var states, out _, out _);
                // owners[1] belongs to the second door, whose saved state was opened. With the
                // stale hash it is back at state code 0, Yielded like a freshly started script,
                // and has a new ScriptId.
                var fresh = states[owners[1].ScriptIndex];
                Assert.Equal(0, fresh.ExecutionState.ExecutionStateCode);
                Assert.Equal(ExecutionResultCode.Yielded, fresh.ExecutionState.ExecutionResultCode);
                Assert.NotEqual(second, fresh.ScriptId);
            }
            finally
            {
                saved.Dispose();
                restored.Dispose();
                root.Dispose();
            }
        }

        [Fact]
        public unsafe void AVersion4ManagerIsUpgradedStateByState()
        {
            var root = StateMachineTests.PackDoor(StateMachineTests.DoorGraph());
            var state = new NativeList<PrivateState_V4>(2, Allocator.Persistent);
            // This legacy state holds PlaceableData as a raw pointer into the door blob. The last
            // assertion reads it back through the upgraded state's view.
            state.Add(new PrivateState_V4
            {
                ScriptId = new global::Spaghet.Legacy.V4.UniqueScriptId(3, 7),
                PlaceableData = (IntPtr)root.TakeView().GetUnsafePtr(),
                LocalTimeStartTime = 2.5f,
                ExecutionState = new global::Spaghet.Legacy.V4.ExecutionState
                {
                    InstructionReadHead = 12,
                    InstructionIndex = 9,
                    ExecutionStateCode = 1,
                    ExecutionResultCode = global::Spaghet.Legacy.V4.ExecutionResultCode.Yielded,
                    ExecutionFlags = 1,
                },
            });
            var heads = new NativeSharedIntArray(16, 1, Allocator.Persistent);
            var old = new StateMachineManager_V4(new short3(1, 1, 1), state, heads);
            var upgraded = StateMachineManager.UpgradeFrom(old);
            try
            {
                // Upgrading nothing yields nothing, so callers can pass an absent legacy manager
                // straight through.
                Assert.Null(StateMachineManager.UpgradeFrom(null));
                Assert.True(upgraded.TryGetState(new UniqueScriptId(3, 7), out var s));
                Assert.Equal(2.5f, s.LocalTimeStartTime);
                Assert.Equal(9, s.ExecutionState.InstructionIndex);
                Assert.Equal(1, s.ExecutionState.ExecutionStateCode);
                Assert.Equal(ExecutionResultCode.Yielded, s.ExecutionState.ExecutionResultCode);
                Assert.True(s.PlaceableData.Value.StateMachineScript.Value.HasStateMachineScript);
            }
            finally
            {
                // The legacy state list and heads are disposed here as well as the upgraded
                // manager.
                upgraded.Dispose();
                state.Dispose();
                heads.Dispose();
                root.Dispose();
            }
        }
    }
}
