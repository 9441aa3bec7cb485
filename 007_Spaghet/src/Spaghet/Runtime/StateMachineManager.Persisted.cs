using Bounce.BlobAssets;
using Bounce.Collections;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using Spaghet.VM;
using Unity.Collections;
using static BrSerialize;

namespace Spaghet.Runtime
{
    /// <summary>
    /// The forms the board's zones call: a zone's persisted or synced script state turned back into
    /// a manager, with the placeable data looked up by id in the board's placeable table.
    /// </summary>
    public partial class StateMachineManager
    {
        struct ScriptIndexSlot : IScriptIndexOwner
        {
            public int ScriptIndex { get; set; }
        }

        /// <summary>
        /// Restores a zone's saved script state: each layout's placeables get their script indices
        /// remapped (scriptIndices is read and written in place), stale or missing state is made
        /// fresh, as StartCreateFromPersisted decides. scriptState stays the caller's to dispose;
        /// the manager takes over scriptIdHeads.
        /// </summary>
        public static StateMachineManager CreateFromPersisted(short3 zoneCoord,
            NativeList<SerializedPlaceableLayout> layouts, NativeRefSlice<int> scriptIndices,
            NativeList<PrivateState.Serialized> scriptState, NativeSharedIntArray scriptIdHeads,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeablesDb,
            NativeHashMap<NGuid, PlaceableLoadState> loadStates)
        {
            var serialized = new NativeList<PrivateState.Serialized>(scriptState.Length, Allocator.Persistent);
            serialized.AddRange(scriptState.AsArray());
            var partial = new PartialStateMachineManager(zoneCoord, serialized,
                new NativeList<PrivateState>(scriptState.Length + 1, Allocator.Persistent),
                new NativeHashMap<UniqueScriptId, int>(scriptState.Length + 1, Allocator.Persistent),
                scriptIdHeads, default);

            using var slots = new NativeArray<ScriptIndexSlot>(scriptIndices.Length, Allocator.Temp);
            for (int i = 0; i < slots.Length; i++)
                slots.ElementRef(i).ScriptIndex = scriptIndices[i];
            StartCreateFromPersisted(partial, layouts, slots, placeablesDb, default).Complete();
            for (int i = 0; i < slots.Length; i++)
                scriptIndices[i] = slots[i].ScriptIndex;
            var manager = partial.ToStateMachineManager();
            SetAssetsDataViewIndices(manager._state, loadStates);
            return manager;
        }

        /// <summary>
        /// Each state with placeable data learns where that placeable's assets sit, from the
        /// placeable manager's load states.
        /// </summary>
        static void SetAssetsDataViewIndices(NativeList<PrivateState> states, NativeHashMap<NGuid, PlaceableLoadState> loadStates)
        {
            if (!loadStates.IsCreated)
                return;
            for (int i = 0; i < states.Length; i++)
            {
                ref var state = ref states.ElementRef(i);
                if (state.PlaceableData.IsCreated && loadStates.TryGetValue(state.PlaceableData.Value.Id, out var loadState))
                    state.AssetsDataViewIndex = loadState.Index;
            }
        }

        /// <summary>
        /// Reads what SerializeForSync wrote into a new manager for the zone, each state finding its
        /// placeable data again by the id it was written with.
        /// </summary>
        public static void DeserializeForSync(short3 zoneCoord, Reader reader,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeablesDb,
            NativeHashMap<NGuid, PlaceableLoadState> loadStates, ref StateMachineManager manager)
        {
            DeserializeForSync(reader, out var serializedStates, out var scriptIdHeads, out var scriptHashes);
            scriptHashes.Dispose();
            var states = new NativeList<PrivateState>(serializedStates.Length, Allocator.Persistent);
            for (int i = 0; i < serializedStates.Length; i++)
            {
                ref var serialized = ref serializedStates.ElementRef(i);
                placeablesDb.TryGetValue(serialized.PlaceableId, out var placeableData);
                states.Add(PrivateState.FromSerialized(serialized, placeableData));
            }
            serializedStates.Dispose();
            SetAssetsDataViewIndices(states, loadStates);
            manager?.Dispose();
            manager = new StateMachineManager(zoneCoord, states, scriptIdHeads);
        }
    }
}
