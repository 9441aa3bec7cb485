/*
 * Builds, on one thread, the per-frame render, light and physics data for dynamic placeables. The
 * job walks every enabled placeable and every asset resource in it. For each asset with dynamic
 * sub-assets it may run that asset's state script through Eval.DispatchEval, then composes
 * sub-asset world matrices into a reusable local list. Those matrices feed three outputs: renderer
 * matrices, written through per-renderer cursors in _dynamicMeshRendererIntermediateInfo; light
 * render and GPU data, placed into slots taken from a local copy of the light layouts; and rigid
 * bodies, motions and velocities appended by AddCollider.
 */
using System;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.TaleSpire.Physics;
using Bounce.Unmanaged;
using static BouncePhysics;
using Spaghet.VM;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Physics;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel
{
    [BurstCompile]
    public struct BatchDynamic : IJob
    {
        // Decorator to make the intent of a container clear.
        [ReadOnly] private NativeArray<DynamicPlaceableRoot> _dynamicPlaceables;
        /// <summary>
        /// Per-renderer cursor entries. Each entry's Offset is where the next matrix for that
        /// renderer goes in _matrices, and Increment advances it after every write, so the job
        /// mutates these entries as it runs.
        /// </summary>
        private            NativeArray<DynamicMeshRendererBatchInfo> _dynamicMeshRendererIntermediateInfo;
        /// <summary>
        /// Per-script private state, indexed by each placeable's ScriptIndex. It holds the
        /// PlaceableData blob, the asset view index and the execution state passed to scripts.
        /// </summary>
        private            NativeList<PrivateState> _state;
        [ReadOnly]         private NativeList<byte> _globals;
        [ReadOnly]         private NativeList<Bounce.TaleSpire.AssetManagement.PlaceableLocalAssetData> _placeableAssetInfo;
        [ReadOnly]         private NativeList<Bounce.TaleSpire.AssetManagement.PlaceableAssetCollider> _placeableAssetColliders;
        /// <summary>
        /// Container safety checks are disabled for this array; it is read through ElementRef by
        /// ShaderStateId.
        /// </summary>
        [NativeDisableContainerSafetyRestriction] private NativeArray<ShaderState> _shaderState;
        /// <summary>
        /// Output renderer matrices. Entries are addressed only through offsets from
        /// _dynamicMeshRendererIntermediateInfo, and safety checks are disabled.
        /// </summary>
        [NativeDisableContainerSafetyRestriction] private NativeArray<float4x4> _matrices;
        /// <summary>
        /// Output physics lists. AddCollider appends one entry to each of these three per collider,
        /// so equal indices describe the same body.
        /// </summary>
        private NativeList<RigidBody> _rigidBodies;
        private NativeList<MotionData> _motions;
        private NativeList<MotionVelocity> _velocities;
        
        /// <summary>
        /// Per light kind, a StartIndex and Count of free slots in _lightRenderData. It is only
        /// read here; Execute copies it before consuming slots.
        /// </summary>
        [ReadOnly]
        private NativeList<PlaceableLightManager.LightSet.LightLayout> _dynamicLightLayouts;
        private NativeList<PlaceableLightManager.TsLightRenderData> _lightRenderData;
        /// <summary>
        /// GPU light entries, written sequentially from index 0, but only for lights on
        /// script-driven assets.
        /// </summary>
        private NativeList<TsLight.GpuData> _dynamicLightGpuData;

        /// <summary>
        /// Reset value for a script's sub-asset output: identity placement, unit scale, black light
        /// with zero intensity, and MeshIndex set to byte.MaxValue.
        /// </summary>
        private static readonly ScriptTransform _scriptTransformClearValue = new ScriptTransform
        {
            Position = float3.zero,
            EulerRotation = float3.zero,
            Scale = new float3(1f),
            MeshIndex = byte.MaxValue,
            LightColor = Color.black,
            LightIntensity = 0,
        };
        /// <summary>
        /// Zero linear and angular damping, used for every motion AddCollider creates.
        /// </summary>
        private static readonly Unity.Physics.PhysicsDamping _defaultPhysicsDamping = new Unity.Physics.PhysicsDamping
        {
            Linear = 0,
            Angular = 0,
        };

        /// <summary>
        /// Captures the containers into a job value without copying their contents. The three light
        /// containers come from the given LightSet, so the job writes straight into that set's
        /// render and GPU data.
        /// </summary>
        public static BatchDynamic Create( // Inputs
                                          NativeArray<DynamicPlaceableRoot> dynamicPlaceables,
                                          NativeArray<DynamicMeshRendererBatchInfo> dynamicMeshRendererIntermediateOffsets,
                                          NativeList<PrivateState> state,
                                          NativeList<byte> globals,
                                          NativeList<PlaceableLocalAssetData> placeableAssetInfo,
                                          NativeList<PlaceableAssetCollider> placeableAssetColliders,
                                          // inputs (reading)/outputs (writing)
                                          NativeArray<ShaderState> shaderState,
                                          // outputs
                                          NativeArray<float4x4> matrices,
                                          NativeList<RigidBody> rigidBodies,
                                          NativeList<MotionData> motions,
                                          NativeList<MotionVelocity> velocities,
                                          PlaceableLightManager.LightSet lightSet)
        {
            return new BatchDynamic
            {
                _dynamicPlaceables = dynamicPlaceables,
                _dynamicMeshRendererIntermediateInfo = dynamicMeshRendererIntermediateOffsets,
                _state = state,
                _globals = globals,
                _placeableAssetInfo = placeableAssetInfo,
                _placeableAssetColliders = placeableAssetColliders,
                _shaderState = shaderState,
                _matrices = matrices,
                _rigidBodies = rigidBodies,
                _motions = motions,
                _velocities = velocities,
                _dynamicLightLayouts = lightSet.DynamicLightLayouts,
                _lightRenderData = lightSet.DynamicLightRenderData,
                _dynamicLightGpuData = lightSet.DynamicLightGpuData,
            };
        }

        public unsafe void Execute()
        {
            // Scratch lists allocated with Allocator.Temp, so they live only for this Execute
            // call. The work area is the script stack and grows to the largest StackSize seen. The
            // other two lists are indexed by sub-asset and grow to the largest sub-asset count.
            var workArea = new NativeList<byte>(48, Allocator.Temp);
            var intermediateMatrices = new NativeList<float4x4>(8, Allocator.Temp);
            var scriptTransforms = new NativeList<ScriptTransform>(0, Allocator.Temp);
            // Slots are consumed by rewriting layouts in this copy. The shared
            // _dynamicLightLayouts stays unchanged, and the consumed counts carry over across all
            // placeables in this run.
            var lightLayouts = new NativeArray<PlaceableLightManager.LightSet.LightLayout>(_dynamicLightLayouts, Allocator.Temp); // Make local copy that we can write to.

            // Next free index in _dynamicLightGpuData; it only advances for lights on assets that
            // ran a script.
            var lightOffset = 0;

            var canBeProp = false;
            var localOffset = float3.zero;
            var rigidTransform = default(RigidTransform);
            var bounds = default(Bounds);

            uint pointLightCount = 0;
            byte spotLightCount = 0;
            uint spotLightAngle = 0;
            byte digest = 0;

            var infoLayoutKind = 0;
            var infoLightKind = default(TsLight.LightKind);
            var infoColorIntensity = default(TsLight.ColorAndIntensity);
            var infoSubAssetIndex = 0;
            var infoFalloffRadius = 0f;
            var infoConeAngle = 0f;

            // Outer loop over root placeables; each root can hold several placeable instances
            // returned by GetAssets.
            for (int i = 0, placeableCount = _dynamicPlaceables.Length; i < placeableCount; ++i)
            {
                var assets = _dynamicPlaceables[i].GetAssets();

                for (int j = 0, assetCount = assets.Length; j < assetCount; ++j)
                {
                    ref var placeable = ref assets[j];

                    // Skip all disabled placeables.
                    if (placeable.DisabledBy.IsSet)
                    {
                        continue;
                    }

                    // The script state and its PlaceableData blob are shared by reference, so the
                    // script run below can update this state in place.
                    ref var state = ref _state.ElementRef(placeable.ScriptIndex);
                    ref var placeableData = ref UnsafeUtility.AsRef<PlaceableData>(state.PlaceableData.GetUnsafePtr());

                    // For props, this works out a local offset that AssetDataToRigidTransform
                    // folds into the rigid transform and bounds. localToWorldRoot is that
                    // transform with unit scale.
                    BatchJobHelpers.CalcLocalOffsetIfIsProp(ref placeableData, out canBeProp, out localOffset);
                    BatchJobHelpers.AssetDataToRigidTransform(ref placeable, canBeProp, localOffset, out rigidTransform, out bounds);
                    var localToWorldRoot = float4x4.TRS(rigidTransform.pos, rigidTransform.rot, new float3(1f));

                    var assetsRefAndIndex = state.AssetsDataViewIndex;
                    // The resources of this placeable's assets, one per asset index k used below.
                    var resources = assetsRefAndIndex.GetView(_placeableAssetInfo);
                    var resourcesLength = resources.Length;

                    // Every collider added for this placeable carries this entity id.
                    var rootEntity = EntityPacking.EntityFromStructRef(ref placeable);
                    var stateCode = state.ExecutionState.ExecutionStateCode;
                    var isAllExecution = state.ExecutionState.IgnoreStateMachineAndRunAllSubAssetScripts;
                    // The state machine picks a range of AssetScripts for the current state code.
                    // Running all scripts, or a state code past the end of the lookup, gives an
                    // empty range, so only the all-execution branch below can then find a script.
                    var stateAssetScripts = isAllExecution || stateCode >= placeableData.StateToScriptsLookup.Length
                        ? default // default is a valid value where count is zero.
                        : placeableData.StateToScriptsLookup[stateCode];

                    for (var k = 0; k < resourcesLength; ++k)
                    {
                        var placeableAssetData = resources[k];

                        var localTransform = placeableAssetData.CalcPlaceableLocalTransform();

                        ref var dynamicSubAssets = ref placeableAssetData.Resources.DynamicSubAssets;
                        var subAssetCount = dynamicSubAssets.Length;
                        ref var meshSets = ref placeableAssetData.Resources.MeshSets;
                        // Assets without dynamic sub-assets produce no matrices, lights or
                        // colliders in this job.
                        if (subAssetCount != 0)
                        {
                            var dynamicBoxColliders = default(BlobArrayView<DynamicBoxCollider.Packed>);
                            var dynamicMeshColliders = default(BlobArrayView<DynamicMeshCollider.Packed>);

                            // Find the script to execute if any.
                            var currentScriptIndex = default(AssetScriptIndex);
                            // Both searches scan for the script entry whose AssetIndex equals k.
                            // There is no break, so if several entries match, the last one wins.
                            // All-execution scans every script; otherwise only the current state's
                            // range [Start, Start + Count) is scanned.
                            if (isAllExecution)
                            {
                                ref var scripts = ref placeableData.AssetScripts;
                                for (int r = 0, s = scripts.Length; r < s; ++r)
                                {
                                    ref var script = ref scripts[r];
                                    if (script.AssetIndex == k)
                                    {
                                        currentScriptIndex = script;
                                    }
                                }
                            }
                            else if (stateAssetScripts.Count != 0)
                            {
                                var stateScriptsEnd = stateAssetScripts.Start + stateAssetScripts.Count;
                                for (var curStateAssetScript = stateAssetScripts.Start;
                                        curStateAssetScript < stateScriptsEnd;
                                        ++curStateAssetScript)
                                {
                                    var script = placeableData.AssetScripts[curStateAssetScript];
                                    if (script.AssetIndex == k)
                                    {
                                        currentScriptIndex = script;
                                    }
                                }
                            }

                            var isCreated = currentScriptIndex.IsCreated;
                            if (isCreated)
                            {
                                // AssetIndex equals k here, so this is the current resource; its
                                // collider views are used later to place box and mesh colliders.
                                var resource = resources[currentScriptIndex.AssetIndex];
                                ref var assetResources = ref resource.Resources;
                                dynamicBoxColliders = assetResources.DynamicBoxColliders.TakeView();
                                dynamicMeshColliders = assetResources.DynamicMeshColliders.TakeView();
                                if (subAssetCount > intermediateMatrices.Length)
                                {
                                    scriptTransforms.ResizeUninitialized(subAssetCount);
                                }
                                // Each scripted asset starts from the clear value, so overrides
                                // left by the previous asset's script do not carry over.
                                for (var l = 0; l < subAssetCount; ++l)
                                {
                                    scriptTransforms[l] = _scriptTransformClearValue;
                                }

                                // An out-of-range script index skips evaluation, and the
                                // transforms stay at their cleared values.
                                if (currentScriptIndex.ScriptIndex < assetResources.Scripts.Length)
                                {
                                    var scriptResultsView = assetResources.Scripts.TakeView(currentScriptIndex.ScriptIndex);
                                    var instructions = (byte*)scriptResultsView.Value.Instructions.GetUnsafePtr();
                                    var stackSize = scriptResultsView.Value.StackSize;
                                    // The stack only grows and is reused across scripts, so its
                                    // contents are not zeroed between runs.
                                    if (workArea.Length < stackSize)
                                    {
                                        workArea.ResizeUninitialized(stackSize);
                                    }

                                    var ip = (byte*)workArea.GetUnsafePtr();

                                    var executionState = state.ExecutionState;
                                    // The script runs on a copy of the execution state with its
                                    // result code reset to 0.
                                    executionState.ExecutionResultCode = 0;

                                    // The script reads the placeable's and this asset's world placement.
                                    var assetRotation = math.mul(rigidTransform.rot, placeableAssetData.PlaceableLocalRotation);
                                    // Script inputs: the placeable's world position, its Euler
                                    // angles and unit scale, then this asset's world position, its
                                    // world Euler rotation (placeable rotation times local
                                    // rotation) and its local scale.
                                    var inputState = new ScriptInputState(rigidTransform.pos, ((Quaternion)rigidTransform.rot).eulerAngles, new float3(1f),
                                        math.transform(rigidTransform, placeableAssetData.PlaceableLocalPosition), ((Quaternion)assetRotation).eulerAngles, placeableAssetData.PlaceableLocalScale);
                                    // Fills scriptTransforms with per-sub-asset overrides that the
                                    // transform, mesh and light passes below read.
                                    Eval.DispatchEval(ip, executionState, ref state, ref resource.Resources, _globals, k, inputState, scriptTransforms, instructions, 0);
                                }
                            }

                            // Both lists are sized together so that every sub-asset index l is
                            // valid in each.
                            if (subAssetCount > intermediateMatrices.Length)
                            {
                                intermediateMatrices.ResizeUninitialized(subAssetCount);
                                scriptTransforms.ResizeUninitialized(subAssetCount);
                            }

                            // Finds a base cursor index from the first sub-asset whose renderer
                            // has an entry, searching from 0. Later lookups search from this base.
                            // If none is found, the value stays -1 and the mesh-set pass is
                            // skipped.
                            var meshRendererOffset = -1;
                            for (int l = 0; l < subAssetCount; ++l)
                            {
                                meshRendererOffset = DynamicBatchHelpers.FindMeshRendererOffsetIndex(_dynamicMeshRendererIntermediateInfo, dynamicSubAssets[l].RendererIndex, 0);
                                if (meshRendererOffset != -1)
                                {
                                    break;
                                }
                            }

                            // Computes each sub-asset's world matrix in order, storing it at
                            // intermediateMatrices[l] for children, mesh sets, lights and
                            // colliders.
                            for (int l = 0; l < subAssetCount; ++l)
                            {
                                ref var dynamicAssetData = ref dynamicSubAssets[l];
                                var scriptTransform = scriptTransforms[l];

                                var transformFromSubAssetToRoot = dynamicAssetData.TransformFromParentToRoot;
                                if (isCreated)
                                {
                                    // A script override replaces the authored position, rotation
                                    // or scale only where its matching Set flag is on.
                                    var position = scriptTransform.PositionSet
                                        ? scriptTransform.Position
                                        : dynamicAssetData.Position;
                                    var rotation = scriptTransform.EulerRotationSet
                                        ? (quaternion)Quaternion.Euler(scriptTransform.EulerRotation)
                                        : dynamicAssetData.Rotation;
                                    var scale = scriptTransform.ScaleSet
                                        ? scriptTransform.Scale
                                        : dynamicAssetData.Scale;

                                    // ... local transform wrt asset ...
                                    if (scriptTransform.LocalPositionSet)
                                    {
                                        // The local offset is rotated into the sub-asset's frame
                                        // and then added. For example, rotation 90° about Y and
                                        // LocalPosition (1,0,0) move the position by about
                                        // (0,0,-1).
                                        position += math.mul(rotation, scriptTransform.LocalPosition);
                                    }

                                    if (scriptTransform.LocalEulerRotationSet)
                                    {
                                        // The local rotation is applied before the base rotation
                                        // in the product, so it acts in the sub-asset's own frame.
                                        rotation = math.mul((quaternion)Quaternion.Euler(scriptTransform.LocalEulerRotation), rotation);
                                    }

                                    transformFromSubAssetToRoot = math.mul(transformFromSubAssetToRoot, float4x4.TRS(position, rotation, scale));
                                }
                                else
                                {
                                    var position = dynamicAssetData.Position;
                                    var rotation = dynamicAssetData.Rotation;
                                    var scale = dynamicAssetData.Scale;
                                    
                                    transformFromSubAssetToRoot = math.mul(dynamicAssetData.TransformFromParentToRoot, float4x4.TRS(position, rotation, scale));
                                }

                                // Multiply with parent transform or root transform.
                                var localToWorldDynamic = dynamicAssetData.RootIndex == -1
                                    ? math.mul(localToWorldRoot, math.mul(localTransform, transformFromSubAssetToRoot))
                                    : math.mul(intermediateMatrices[dynamicAssetData.RootIndex], transformFromSubAssetToRoot);
                                intermediateMatrices[l] = localToWorldDynamic;

                                var meshRendererIndex = dynamicSubAssets[l].RendererIndex;
                                if (meshRendererIndex != -1)
                                {
                                    // A sub-asset with a renderer needs the base cursor found
                                    // above; otherwise the job throws.
                                    if (meshRendererOffset == -1)
                                    {
                                        throw new Exception("Could not find base offset");
                                    }

                                    var dynamicMeshRendererIntermediateIndex = DynamicBatchHelpers.FindMeshRendererOffsetIndex(_dynamicMeshRendererIntermediateInfo, meshRendererIndex, meshRendererOffset);
                                    var dynamicMeshRendererIntermediateOffset = _dynamicMeshRendererIntermediateInfo[dynamicMeshRendererIntermediateIndex];

                                    float4x4 mat = localToWorldDynamic;
                                    // Sub-assets that own a mesh set get NaN in element [0][0] of
                                    // their matrix here. The mesh-set pass then writes the set's
                                    // own renderer entries.
                                    for (var m = 0; m < meshSets.Length; m++)
                                    {
                                        if (meshSets[m].DynamicSubAssetIndex == l)
                                        {
                                            mat[0][0] = float.NaN;
                                            break;
                                        }
                                    }
                                    
                                    // Writes at the renderer's cursor, then stores the advanced
                                    // cursor so the next instance of that renderer goes to the
                                    // following slot.
                                    _matrices[dynamicMeshRendererIntermediateOffset.Offset] = mat;
                                    _dynamicMeshRendererIntermediateInfo[dynamicMeshRendererIntermediateIndex] = dynamicMeshRendererIntermediateOffset.Increment();
                                }
                            }

                            // Writes one matrix per renderer in each mesh set, all using the
                            // owning sub-asset's world matrix.
                            if (meshRendererOffset != -1)
                            {
                                for (int l = 0, mMax = meshSets.Length; l < mMax; ++l)
                                {
                                    ref var meshIndices = ref meshSets[l].MeshRendererIndices;
                                    var meshSetSubAssetIndex = meshSets[l].DynamicSubAssetIndex;
                                    // If the script chose a mesh for this set, that renderer index
                                    // is kept; otherwise -1 matches no renderer.
                                    var scriptedMeshSetIndex = isCreated && scriptTransforms[meshSetSubAssetIndex].MeshSet
                                        ? scriptTransforms[meshSetSubAssetIndex].MeshIndex
                                        : -1;

                                    for (int m = 0, n = meshIndices.Length; m < n; ++m)
                                    {
                                        int meshRendererIndex = meshIndices[m];

                                        bool isMeshIndexScripted = meshRendererIndex == scriptedMeshSetIndex;

                                        if (meshRendererIndex != -1)
                                        {
                                            var dynamicMeshRendererIntermediateIndex = DynamicBatchHelpers.FindMeshRendererOffsetIndex(_dynamicMeshRendererIntermediateInfo, meshRendererIndex, meshRendererOffset);
                                            var dynamicMeshRendererIntermediateOffset = _dynamicMeshRendererIntermediateInfo[dynamicMeshRendererIntermediateIndex];

                                            float4x4 mat = intermediateMatrices[meshSetSubAssetIndex];

                                            // Every renderer in the set except the scripted one
                                            // gets NaN in [0][0]. For example, with renderers 3, 4
                                            // and 5 and a scripted MeshIndex of 4, only renderer
                                            // 4's matrix is left intact. With no script choice,
                                            // all three are marked.
                                            if (!isMeshIndexScripted)
                                            {
                                                mat[0][0] = float.NaN;
                                            }

                                            _matrices[dynamicMeshRendererIntermediateOffset.Offset] = mat;
                                            _dynamicMeshRendererIntermediateInfo[dynamicMeshRendererIntermediateIndex] = dynamicMeshRendererIntermediateOffset.Increment();
                                        }
                                    }
                                }
                            }

                            // Light Sources are added here.
                            {
                                ref var shaderState = ref _shaderState.ElementRef(placeable.ShaderStateId);
                                // Reads the light counts recorded in this placeable's shader
                                // state.
                                shaderState.GetLightLayouts(out pointLightCount, out spotLightCount, out spotLightAngle, out digest);

                                ref var dynamicLightsInfoArray = ref placeableAssetData.Resources.DynamicLightsInfo;
                                var dynamicLightsInfoCount = dynamicLightsInfoArray.Length;
                                for (int l = 0; l < dynamicLightsInfoCount; ++l)
                                {
                                    var dynamicLightsInfo = dynamicLightsInfoArray[l];
                                    dynamicLightsInfo.Deconstruct(out infoLayoutKind, out infoLightKind, out infoColorIntensity, out infoSubAssetIndex, out infoFalloffRadius, out infoConeAngle);
                                    
                                    var lightLayoutKind = infoLayoutKind;
                                    var lightKind = infoLightKind;
                                    var lightColorIntensity = infoColorIntensity;
                                    var lightSubAssetIndex = infoSubAssetIndex;
                                    var falloffRadius = infoFalloffRadius;
                                    var falloffConeAngle = infoConeAngle;

                                    // Each light takes the first free slot of the layout whose
                                    // kind matches. For example, StartIndex 5 and Count 2 put the
                                    // first light at 5 and leave 6/1; the second goes to 6 and
                                    // leaves 7/0.
                                    for (int layoutIndex = 0; layoutIndex < lightLayouts.Length; ++layoutIndex)
                                    {
                                        ref var layout = ref lightLayouts.ElementRef(layoutIndex);
                                        if (layout.LightKind == lightLayoutKind)
                                        {
                                            int jobIndex = layout.StartIndex;

                                            // There wasn't enough space.
                                            if (layout.Count == 0)
                                            {
                                                break;
                                            }

                                            // Rotation and translation are taken from the
                                            // sub-asset's world matrix; multiplying by (0,0,0,1)
                                            // yields its translation column. Scale is discarded by
                                            // the rigid transform.
                                            var matrix = (Matrix4x4)intermediateMatrices[lightSubAssetIndex];
                                            var rotation = matrix.rotation;
                                            var position = matrix * new Vector4(0, 0, 0, 1);

                                            RigidTransform localToWorld = new RigidTransform((quaternion)rotation, ((float4)position).xyz);

                                            ref var scriptedLight = ref scriptTransforms.ElementRef(lightSubAssetIndex);

                                            // dynamic write.
                                            if (isCreated)
                                            {
                                                var colorInput = scriptedLight.LightColorSet ? scriptedLight.LightColor : lightColorIntensity.Color;
                                                var intensityInput = scriptedLight.LightIntensitySet ? scriptedLight.LightIntensity : lightColorIntensity.Intensity;

                                                lightColorIntensity = new TsLight.ColorAndIntensity(
                                                    colorInput,
                                                    intensityInput);

                                                var gpuData = new TsLight.GpuData(lightColorIntensity, localToWorld.pos, falloffRadius);
                                                _dynamicLightGpuData[lightOffset] = gpuData;
                                                lightOffset++;
                                            }

                                            PlaceableLightManager.TsLightRenderData renderData;
                                            // Only Spot uses the cone angle; Point and any other
                                            // kind become point lights.
                                            switch (lightKind)
                                            {
                                                case TsLight.LightKind.Point:
                                                    renderData = PlaceableLightManager.TsLightRenderData.CreateForPointLight(
                                                        localToWorld,
                                                        falloffRadius,
                                                        lightColorIntensity
                                                    );
                                                    break;
                                                case TsLight.LightKind.Spot:
                                                    renderData = PlaceableLightManager.TsLightRenderData.CreateForSpotLight(
                                                        localToWorld,
                                                        falloffRadius,
                                                        falloffConeAngle,
                                                        lightColorIntensity
                                                    );
                                                    break;
                                                default:
                                                    renderData = PlaceableLightManager.TsLightRenderData.CreateForPointLight(
                                                        localToWorld,
                                                        falloffRadius,
                                                        lightColorIntensity
                                                    );
                                                    break;
                                            }

                                            _lightRenderData[jobIndex] = renderData;

                                            // Consumes the slot in the local layout copy so the
                                            // next light of this kind takes the following index.
                                            layout = new PlaceableLightManager.LightSet.LightLayout(
                                                lightLayoutKind,
                                                layout.Count - 1,
                                                layout.StartIndex + 1);
                                            
                                            break;
                                        }
                                    }
                                }
                            }
                            // The placeable's collider shapes for its dynamic parts; canBeProp is
                            // passed in to select the view.
                            var staticColliders = placeableData.AssetCollidersIndex.GetViewOfDynamics(_placeableAssetColliders, canBeProp);

                            // At most byte.MaxValue box colliders are placed. The i-th collider
                            // shape is posed with the world matrix of the sub-asset named by the
                            // i-th box collider entry.
                            var staticBoxColliderLength = math.min(dynamicBoxColliders.Length, byte.MaxValue);
                            for (int l = 0; l < staticBoxColliderLength; ++l)
                            {
                                ref var staticCollider = ref staticColliders.ElementReadOnlyRef(l);
                                var instanceTransform = intermediateMatrices[dynamicBoxColliders[l].SubAssetIndex];
                                AddCollider(rootEntity, in staticCollider, instanceTransform, _rigidBodies, _motions, _velocities);
                            }

                            // The remaining colliders are paired with mesh collider entries,
                            // starting after the box colliders.
                            var staticMeshColliderLength = staticColliders.Length - staticBoxColliderLength;
                            // Mesh collider shapes follow the box ones in staticColliders; the
                            // l-th is posed by dynamicMeshColliders[l].
                            for (int l = 0; l < staticMeshColliderLength; ++l)
                            {
                                ref var staticCollider = ref staticColliders.ElementReadOnlyRef(staticBoxColliderLength + l);
                                var instanceTransform = intermediateMatrices[dynamicMeshColliders[l].SubAssetIndex];
                                AddCollider(rootEntity, in staticCollider, instanceTransform, _rigidBodies, _motions, _velocities);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one rigid body, one motion and one velocity for a collider, keeping the three
        /// lists index-aligned. Zero inverse mass and inverse inertia give the body infinite mass
        /// in Unity Physics. With zero velocity and zero gravity factor, the body stays where it is
        /// placed.
        /// </summary>
        internal static void AddCollider(ExtId id, in PlaceableAssetCollider pac, float4x4 transform, NativeList<RigidBody> rigidBodies, NativeList<MotionData> motions, NativeList<MotionVelocity> velocities)
        {
            // Builds the body pose from the matrix's rotation and translation.
            var rigidTransform = new RigidTransform(transform);

            // #REGION RIGID BODY
            {
                rigidBodies.Add(new RigidBody {
                    Collider = pac.DefaultCollider,
                    WorldFromBody = rigidTransform,
                    ExtId = id,
                    CustomTags = byte.MaxValue,
                });
            }
            // #ENDREGION

            // #REGION MOTION DATA
            var massProperties = pac.MassProperties;
            // The motion frame is the body pose composed with the mass distribution's transform.
            // Its world position is the body rotation applied to the mass center, plus the body
            // position.
            var massPropMotion = massProperties.MassDistribution.Transform;
            var orientation = math.mul(rigidTransform.rot, massPropMotion.rot);
            var position = math.rotate(rigidTransform.rot, massPropMotion.pos) + rigidTransform.pos;
            var massPropForward = new RigidTransform(orientation, position);
            motions.Add(new MotionData {
                WorldFromMotion = massPropForward,
                BodyFromMotion = massPropMotion,
                LinearDamping = _defaultPhysicsDamping.Linear,
                AngularDamping = _defaultPhysicsDamping.Angular,
            });
            // #ENDREGION

            // #REGION MOTION VELOCITY
            {
                // Only the angular expansion factor comes from the collider's mass properties; all
                // other velocity fields are zero.
                velocities.Add(new MotionVelocity {
                    LinearVelocity = float3.zero,
                    AngularVelocity = float3.zero,
                    InverseInertia = float3.zero,
                    InverseMass = 0,
                    AngularExpansionFactor = massProperties.AngularExpansionFactor,
                    GravityFactor = 0,
                });
            }
            // #ENDREGION
        }
    }
}
