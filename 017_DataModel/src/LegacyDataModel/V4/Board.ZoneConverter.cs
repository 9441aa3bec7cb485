/*
 * Two Unity jobs convert one zone's inactive set from Beta asset layouts and transforms into V4
 * PlaceableLayout and Placeable lists. Each Create factory collects the source and destination
 * lists, and the caller schedules the result. The job without state machines converts all
 * transforms and then all layouts, each as a separate pass. The job with state machines walks the
 * layouts in order and uses each one's AssetCount to take the next transforms from one running
 * head. So it relies on the old transforms being stored contiguously in layout order. For scripted
 * assets it also requests state slots from the V4 manager's internal collections and seeds each
 * slot from the matching Beta script state.
 */
using System;
using Bounce.BlobAssets;
using Bounce.Unmanaged;
using static BrSerialize;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using DataModel;
using Spaghet.Legacy.V4;
using Spaghet.Legacy.Beta;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using static Bounce.Unmanaged.NativeCollectionExtensionMethods;
using static Bounce.BDebug;
using static Bounce.ManagedCollections.ManagedCollectionExtensions;
using static BrSerializeHelpers;
using static Bounce.TaleSpire.AssetManagement.AssetsDataView;


namespace LegacyDataModel.V4
{
    public partial class Board
    {
        /// <summary>
        /// Job for zones that own a state machine manager; besides the layouts and placeables it
        /// writes script state slots straight into that manager's collections.
        /// </summary>
        unsafe struct ConvertZoneJobWithStateMachines : IJob
        {
            /// <summary>
            /// Source transforms, read by index through a head that advances across all layouts.
            /// </summary>
            NativeGreedyList<LegacyDataModel.Beta.AssetData>  _oldTransforms;
            NativeList<LegacyDataModel.Beta.AssetLayout>      _oldLayouts;
            NativeGreedyList<Placeable>             _newTransforms;
            NativeList<PlaceableLayout>    _newLayouts;
            /// <summary>
            /// The V4 manager's script state list; the indices returned by RequestStateSlots point
            /// into it.
            /// </summary>
            NativeList<Spaghet.Legacy.V4.PrivateState>   _scriptState;
            NativeSharedIntArray                  _scriptIdHeads;
            NativeHashMap<Spaghet.Legacy.V4.UniqueScriptId,int>         _scriptStateLookup;
            /// <summary>
            /// Beta script state keyed by each old transform's BaseScriptId; transforms with no
            /// entry here keep the state their new slot was given.
            /// </summary>
            NativeHashMap<Spaghet.Legacy.Beta.UniqueScriptId,Spaghet.Legacy.Beta.PrivateState>   _oldStateLookup;

            /// <summary>
            /// Asset blobs keyed by asset id; they decide whether a layout's asset has a script.
            /// </summary>
            [ReadOnly]
            NativeHashMap<NGuid, BlobView<PlaceableData>>        _placeables;
            /// <summary>
            /// Load-state map from PlaceableManager, used only to resolve the asset data index that
            /// is passed to RequestStateSlots.
            /// </summary>
            [ReadOnly]
            NativeHashMap<NGuid, PlaceableLoadState>             _placeableInfoMap;

            /// <summary>
            /// Captures the V4 manager's internal collections and the AssetDb and placeable
            /// lookups, so the job can run without touching the managed manager object.
            /// </summary>
            public static ConvertZoneJobWithStateMachines Create( NativeGreedyList<Beta.AssetData>  oldTransforms, NativeList<Beta.AssetLayout>      oldLayouts, NativeGreedyList<Placeable>             newTransforms, NativeList<PlaceableLayout>    newLayouts,
                                                  Spaghet.Legacy.V4.StateMachineManager stateMachineManager, NativeHashMap<Spaghet.Legacy.Beta.UniqueScriptId,Spaghet.Legacy.Beta.PrivateState>   oldStateLookup )
            {
                NativeList<Spaghet.Legacy.V4.PrivateState> scriptState;
                NativeSharedIntArray scriptIdHeads;
                NativeHashMap<Spaghet.Legacy.V4.UniqueScriptId,int> scriptStateLookup;
                // Hands over the manager's own containers, so slots that RequestStateSlots
                // allocates inside the job land directly in the new zone's manager.
                stateMachineManager.GetInternalState( out scriptState, out scriptIdHeads, out scriptStateLookup );
                NativeHashMap<NGuid, PlaceableLoadState> _Unused_;
                NativeList<PlaceableLocalAssetData> _Unused2_;
                NativeList<PlaceableAssetCollider> _Unused3_;
                // Only the placeable load-state map from this call is kept; it is stored in
                // _placeableInfoMap below.
                PlaceableManager.GetInternalPlaceableData( out _Unused2_, out _Unused_, out _Unused3_ );

                var obj = new ConvertZoneJobWithStateMachines();
                obj._oldLayouts         = oldLayouts;
                obj._oldTransforms      = oldTransforms;

                obj._newLayouts         = newLayouts;
                obj._newTransforms      = newTransforms;
                obj._scriptState        = scriptState;
                obj._scriptIdHeads      = scriptIdHeads;
                obj._scriptStateLookup  = scriptStateLookup;
                obj._oldStateLookup     = oldStateLookup;

                obj._placeables         = AssetDb.Placeables;
                obj._placeableInfoMap   = _Unused_;

                return obj;
            }

            /// <summary>
            /// Converts the layouts one at a time and emits exactly AssetCount placeables per
            /// layout, so the new placeable list keeps the same contiguous per-layout order as the
            /// old transform list.
            /// </summary>
            public void Execute()
            {
                //---Create Layouts and Placeables
                NativeList<int> assets = new NativeList<int>(Allocator.Temp);

                int oldTransformHead = 0;   //transforms are contained in a native list, so we need to keep track of which ones we've grabbed, since we may be assigning more than 1 transform per layout.
                           
                // Example of the shared head: layouts with AssetCount 3 and 2 read transforms 0–2
                // and then 3–4, leaving oldTransformHead at 5.
                int layoutCount = _oldLayouts.Length;
                for( int i = 0; i < layoutCount; ++i )
                {
                    ref var oldLayout = ref _oldLayouts.ElementReadOnlyRef( i );

                    //create Layouts.Placeable:
                    var oldHistoryIds = oldLayout.HistoryIds;
                    // Every converted layout is marked PlaceableKind.Plain, and its history ids
                    // are rebuilt from the old global and local ids.
                    var newLayout = new PlaceableLayout( oldLayout.CzaLocalUniqueId, oldLayout.FollowsId, oldLayout.AssetId,
                                                         Bounce.TaleSpire.AssetManagement.PlaceableKind.Plain,
                                                         new HistoryIds( oldHistoryIds.GlobalHistoryId, oldHistoryIds.LocalHistoryId ),
                                                         oldLayout.AssetCount );

                    _newLayouts.Add( ref newLayout );

                    //Create Transforms and stateMachines:
                    if( oldLayout.AssetCount==0 ||!_placeables.TryGetValue( oldLayout.AssetId, out var assetData ) || !assetData.Value.HasScript )
                    {
                        //No state machines:     

                        for( int j = 0; j < oldLayout.AssetCount; j++,oldTransformHead++ )
                        {
                            // This branch covers layouts with no assets, assets missing from
                            // AssetDb.Placeables and assets without a script. Their placeables get
                            // -1 in place of a state slot index, and the head still advances by
                            // AssetCount.
                            ref var oldTransform = ref _oldTransforms.ElementReadOnlyRef(oldTransformHead);

                            // The position is the selection-bounds minimum snapped to the nearest
                            // hundredth. The 16-point tile rotation is converted to the new
                            // rotation form, and the shader state id is carried over unchanged.
                            var newTransform = new Placeable( DataModel.AssetMath.SnapPosToNearestHundredth((float3)oldTransform.SelectionBounds.min),
                                                              oldTransform.SelectionBounds,
                                                              AssetMath.ConvertTileRotationFrom16Point(oldTransform.Rotation),
                                                              0,
                                                              -1,
                                                              oldTransform.ShaderStateId );

                            _newTransforms.Add( newTransform );
                        }//end for each transform
                    }
                    else
                    {
                        //With state machines:  

                        // Assigning new state machines and read state machine data states

                        PlaceableManager.TryGetAssetDataIndexForPlaceable(_placeableInfoMap, oldLayout.AssetId, out AssetsDataView.Index placeableListIdx);


                        // Cleared for each layout, so assets[j] holds this layout's j-th requested
                        // slot and nothing from an earlier layout.
                        assets.Clear();

                        // Fills assets with one index into _scriptState for each of this layout's
                        // AssetCount transforms; those indices are then stored in the placeables
                        // and used to seed state.
                        Spaghet.Legacy.V4.StateMachineManager.RequestStateSlots(_scriptState, _scriptIdHeads, _scriptStateLookup, 15, oldLayout.AssetCount, assetData, placeableListIdx, assets);

                        for (int j = 0; j < oldLayout.AssetCount; j++,oldTransformHead++ )
                        {

                            // The head advances in the loop header, so it stays aligned even when
                            // the lookup below hits `continue`.
                            ref var oldTransform = ref _oldTransforms.ElementReadOnlyRef(oldTransformHead);

                            var newTransform = new Placeable( DataModel.AssetMath.SnapPosToNearestHundredth((float3)oldTransform.SelectionBounds.min),
                                                              oldTransform.SelectionBounds,
                                                              AssetMath.ConvertTileRotationFrom16Point(oldTransform.Rotation),
                                                              0,
                                                              assets[j],
                                                              oldTransform.ShaderStateId );

                            // The placeable is added before the old-state lookup, so scripted
                            // placeables exist even when no Beta state is found for them.
                            _newTransforms.Add( newTransform );


                            //----set up old state from dictionary so scripts continue to execute
                            if( !_oldStateLookup.TryGetValue( oldTransform.BaseScriptId, out var oldState ) )
                                continue; //don't have an ancestor script state, skip it.


                            // A ref into the manager's list, so the assignment below changes the
                            // stored slot and not a copy.
                            ref Spaghet.Legacy.V4.PrivateState scriptState = ref _scriptState.ElementRef(assets[j]);

                            // Slots flagged to ignore the state machine keep what
                            // RequestStateSlots gave them. Otherwise, an old instruction index at
                            // or below HideObject restarts at the hide-object building block with
                            // a reset read head. Any higher index jumps to the update section in
                            // the Init FSM state.
                            if (!scriptState.ExecutionState.IgnoreStateMachineAndRunAllSubAssetScripts)
                            {
                                //Try to respect the old executionFlags behaviors:
                                scriptState.ExecutionState = oldState.ExecutionState.InstructionIndex <= (int)Spaghet.Legacy.Beta.BaseInstructionScriptId.HideObject
                                                                 ? new Spaghet.Legacy.V4.ExecutionState
                                                                 {
                                                                     InstructionReadHead = (int)Spaghet.Execution.ReadHeadOffset.Reset,
                                                                     InstructionIndex    = (int)Spaghet.Execution.ReservedInstructionId.HideObj,
                                                                     ExecutionStateCode  = (int)Spaghet.Execution.ReservedFSM.BuildingBlock,
                                                                     ExecutionResultCode = Spaghet.Legacy.V4.ExecutionResultCode.Updated
                                                                 }
                                                                 : new Spaghet.Legacy.V4.ExecutionState
                                                                 {
                                                                     InstructionReadHead = (int)Spaghet.Execution.ReadHeadOffset.JumpToStateUpdateSectionHeader,
                                                                     InstructionIndex    = (int)Spaghet.Execution.ReservedInstructionId.Update,
                                                                     ExecutionStateCode  = (int)Spaghet.Execution.ReservedFSM.Init,
                                                                     ExecutionResultCode = Spaghet.Legacy.V4.ExecutionResultCode.Updated
                                                                 };
                            }

                        }//end for each transform
                    }


                }//end for each layout

            }

        }




        /// <summary>
        /// Job for zones without a state machine manager; no slots are allocated, so transforms and
        /// layouts can be converted in separate passes.
        /// </summary>
        unsafe struct ConvertZoneJobNoStateMachines : IJob
        {
            NativeGreedyList<LegacyDataModel.Beta.AssetData>  _oldTransforms;
            NativeList<LegacyDataModel.Beta.AssetLayout>      _oldLayouts;
            NativeGreedyList<Placeable>             _newTransforms;
            NativeList<PlaceableLayout>    _newLayouts;

            /// <summary>
            /// Only stores the four lists; unlike the scripted variant it reads no manager or asset
            /// database state.
            /// </summary>
            public static ConvertZoneJobNoStateMachines Create( NativeGreedyList<Beta.AssetData>  oldTransforms, NativeList<Beta.AssetLayout>      oldLayouts, NativeGreedyList<Placeable>             newTransforms, NativeList<PlaceableLayout>    newLayouts )
            {
                var obj = new ConvertZoneJobNoStateMachines();
                obj._oldLayouts    = oldLayouts;
                obj._oldTransforms = oldTransforms;
                obj._newLayouts    = newLayouts;
                obj._newTransforms = newTransforms;
                return obj;
            }

            /// <summary>
            /// Output order matches input order in both passes, so each layout's AssetCount still
            /// addresses a contiguous run of the new placeables.
            /// </summary>
            public void Execute()
            {
                //create Transforms               
                int count = _oldTransforms.ActiveLength;
                    // Bounded by the greedy list's ActiveLength, not by a sum of layout
                    // AssetCounts.
                    for (int i = 0; i < count; i++)
                    {
                        ref var oldTransform = ref _oldTransforms.ElementReadOnlyRef(i);

                        // Same conversion as in the scripted job, with -1 because no transform
                        // here gets a script state slot.
                        var newTransform = new Placeable( DataModel.AssetMath.SnapPosToNearestHundredth((float3)oldTransform.SelectionBounds.min),
                                                          oldTransform.SelectionBounds,
                                                          AssetMath.ConvertTileRotationFrom16Point(oldTransform.Rotation),
                                                          0,
                                                          -1, 
                                                          oldTransform.ShaderStateId );

                        _newTransforms.Add( newTransform );
                    }//end for each transform


                //Copy Layouts               
                int layoutCount = _oldLayouts.Length;
                    // Layouts are converted independently of the transforms, using the same field
                    // mapping as the scripted job.
                    for (int i = 0; i < layoutCount; i++)
                    {
                        ref var oldLayout = ref _oldLayouts.ElementReadOnlyRef(i);

                        var oldHistoryIds = oldLayout.HistoryIds;
                        var newLayout = new PlaceableLayout( oldLayout.CzaLocalUniqueId, oldLayout.FollowsId, oldLayout.AssetId,
                                                             Bounce.TaleSpire.AssetManagement.PlaceableKind.Plain,
                                                             new HistoryIds( oldHistoryIds.GlobalHistoryId, oldHistoryIds.LocalHistoryId ),
                                                             oldLayout.AssetCount );

                        _newLayouts.Add( ref newLayout );
                    }//end for each layout


            }


        }

    }


}
