/*
 * Draws one asset's meshes for a preview camera with Graphics.DrawMesh and runs the selected
 * script once per call to animate its dynamic parts. DebugDrawAsset allocates frame-temporary
 * buffers for script globals, the script stack and per-sub-asset transforms, disposes them on
 * return, and hands them to the two drawing passes in turn. Static sub-assets are drawn at their
 * packed root-relative matrix. Dynamic sub-assets have their packed pose overridden by whatever
 * the script wrote into their ScriptTransform slot, are chained onto their root's matrix, and are
 * drawn with their own renderer or with a renderer picked from a multi-mesh set. The asset
 * Transform only feeds the script input and is never multiplied into the drawn matrices.
 */
using System;
using Bounce.Unmanaged;
using Bounce.UnsafeViews;
using BSR;
using Spaghet;
using Spaghet.Compiler;
using Spaghet.Runtime;
using Spaghet.VM;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using ExecutionState = Spaghet.VM.ExecutionState;

namespace Bounce.TaleSpire
{
    public static class AssetDebugTool
    {
        /// <summary>
        /// Unity layer passed to every DrawMesh call, so a camera culling mask can include or
        /// exclude these preview meshes.
        /// </summary>
        private const int SCRIPT_PREVIEW_LAYER = 8;

        /// <summary>
        /// Reset value for a sub-asset's script slot. With PositionSet, EulerRotationSet and
        /// ScaleSet false, composition falls back to the packed pose. With MeshSet false, the
        /// sub-asset's own renderer is drawn and its multi-mesh sets are not.
        /// </summary>
        private static readonly ScriptTransform _scriptTransformClearValue = new ScriptTransform
        {
            Position = default,
            EulerRotation = default,
            Scale = new float3(1f),

            MeshIndex = -1,

            PositionSet = false,
            EulerRotationSet = false,
            ScaleSet = false,
            MeshSet = false
        };

        /// <summary>
        /// activeScriptIndex is both input and output: it is clamped or set to -1 in place, so the
        /// caller sees the index that was actually considered.
        /// </summary>
        public static void DebugDrawAsset(
            Transform assetTransform,
            float globalTime,
            ref PrivateState boardObjectPrivateState,
            ref int activeScriptIndex,
            ref TsAsset.Packed assetResources,
            AssetMeshRenderer[] assetMeshRenderers,
            Camera camera)
        {
            // All four lists use Allocator.Temp and are disposed by using when this method
            // returns, so nothing carries over between calls and every call starts with empty
            // transform lists.
            using var globals = new NativeList<byte>(64, Allocator.Temp);
            using var stack = new NativeList<byte>(48, Allocator.Temp);
            using var dynamicTransforms = new NativeList<float4x4>(8, Allocator.Temp);
            using var scriptTransforms = new NativeList<ScriptTransform>(0, Allocator.Temp);

            // The capacity alone leaves Length at 0, so the 64 global bytes are sized and zeroed
            // here before WriteGlobals fills them.
            globals.Resize(64, NativeArrayOptions.ClearMemory);

            // Static meshes do not depend on script output, so they are drawn first; the dynamic
            // pass then runs the script and draws the moving parts.
            DebugDrawStatic(camera, ref assetResources, assetMeshRenderers);
            DebugDrawDynamics(
                assetTransform,
                globalTime,
                camera,
                ref assetResources,
                assetMeshRenderers,
                ref boardObjectPrivateState,
                ref activeScriptIndex,
                globals,
                stack,
                dynamicTransforms,
                scriptTransforms);
        }

        private static void DebugDrawStatic(
            Camera camera,
            ref TsAsset.Packed assetResources,
            AssetMeshRenderer[] assetMeshRenderers)
        {
            // The first entry is read inside a try block; an exception there is only logged, and
            // the loop below still runs over the same view.
            var staticSubAssetViewArray = assetResources.StaticSubAssets.TakeView();
            try
            {
                int length1 = staticSubAssetViewArray.Length;
                if (length1 != 0)
                {
                    ref var local = ref staticSubAssetViewArray[0];
                    int rendererIndex = local.RendererIndex;
                }
            }
            catch
            {
                Debug.Log("huh");
            }

            int length = staticSubAssetViewArray.Length;
            // Each static sub-asset uses its packed TransformFromRoot matrix as the world matrix,
            // and its RendererIndex indexes assetMeshRenderers directly.
            for (int index = 0; index < length; ++index)
            {
                ref var local = ref staticSubAssetViewArray[index];
                int rendererIndex = local.RendererIndex;
                var assetMeshRenderer = assetMeshRenderers[rendererIndex];
                Graphics.DrawMesh(assetMeshRenderer.Mesh, (Matrix4x4)local.TransformFromRoot,
                    assetMeshRenderer.Material, SCRIPT_PREVIEW_LAYER, camera, assetMeshRenderer.SubMeshIndex,
                    castShadows: assetMeshRenderer.CastShadows,
                    receiveShadows: assetMeshRenderer.ReceiveShadows);
            }
        }

        private static unsafe void DebugDrawDynamics(
            Transform assetTransform,
            float globalTime,
            Camera camera,
            ref TsAsset.Packed assetResources,
            AssetMeshRenderer[] assetMeshRenderers,
            ref PrivateState boardObjectPrivateState,
            ref int activeScriptIndex,
            NativeList<byte> globals,
            NativeList<byte> stack,
            NativeList<float4x4> transforms,
            NativeList<ScriptTransform> scriptTransforms)
        {
            // Runs before any script, so the script reads this call's globalTime.
            StateMachineSharedGlobals.WriteGlobals(globals, globalTime);

            int numScripts = assetResources.Scripts.Length;
            // With no scripts the index becomes -1, which skips evaluation. Otherwise it is
            // clamped into 0..numScripts, so -5 becomes 0. With three scripts, 7 becomes 3, which
            // then fails the range check below, so no script runs.
            activeScriptIndex = numScripts == 0 ? -1 : math.clamp(activeScriptIndex, 0, numScripts);

            ref Array<DynamicSubAsset.Packed> dynamicSubAssets = ref assetResources.DynamicSubAssets;
            ref Array<MultiMeshSet.Packed> meshSets = ref assetResources.MeshSets;
            int length1 = dynamicSubAssets.Length;
            // With no dynamic sub-assets there is nothing to animate or draw, and
            // activeScriptIndex has already been written back.
            if (length1 == 0)
                return;

            if (activeScriptIndex != -1)
            {
                // transforms is empty on entry, so this gives one ScriptTransform slot per dynamic
                // sub-asset before the fill; the script writes into these slots by sub-asset
                // index.
                if (length1 > transforms.Length)
                    scriptTransforms.ResizeUninitialized(length1);

                // Clearing before evaluation means any slot the script does not touch keeps the
                // packed pose.
                scriptTransforms.Fill(_scriptTransformClearValue);
                if (activeScriptIndex >= 0 && activeScriptIndex < numScripts)
                {
                    var view = assetResources.Scripts.TakeView(activeScriptIndex);
                    var pCallInstSeq = (byte*) view.Value.Instructions.GetUnsafePtr();

                    // The stack is grown to the byte size the script declares.
                    ushort numStackThingies = view.Value.StackSize;
                    if (stack.Length < numStackThingies)
                        stack.ResizeUninitialized(numStackThingies);

                    // The pointer is taken after the resize because resizing may move the buffer,
                    // which would leave an earlier pointer stale.
                    var pStack = (byte*) stack.GetUnsafePtr();

                    // global script transform of the asset
                    Vector3 position = assetTransform.position;
                    Vector3 eulerAngles = assetTransform.rotation.eulerAngles;
                    Vector3 localScale = assetTransform.localScale;

                    // The asset Transform's position, Euler angles and local scale fill both
                    // triples of the input.
                    var scriptInput = new ScriptInputState(position, eulerAngles, localScale, position, eulerAngles, localScale);
                    var executionState = boardObjectPrivateState.ExecutionState;
                    executionState.ExecutionResultCode = ExecutionResultCode.NotExecuted;

                    // Runs the script from the start of its instruction bytes with the raw stack
                    // pointer, the globals as a NativeArray and the slot list as output, treating
                    // the asset as index 0.
                    Eval.DispatchEval(
                        pStack,
                        executionState,
                        ref boardObjectPrivateState,
                        ref assetResources,
                        globals.AsArray(),
                        assetIndex: 0,
                        scriptInput,
                        scriptTransforms,
                        pCallInstSeq);
                }
            }

            // This holds on every call because transforms starts empty. transforms is sized here,
            // and scriptTransforms is resized again, which keeps slots already filled. When no
            // script ran, the slots are cleared only now.
            if (length1 > transforms.Length)
            {
                transforms.ResizeUninitialized(length1);
                scriptTransforms.ResizeUninitialized(length1);
                if (activeScriptIndex == -1)
                    scriptTransforms.Fill(_scriptTransformClearValue);
            }

            // Transforms are composed in index order. A sub-asset reads transforms[RootIndex], so
            // its root must appear at a lower index for that matrix to be finished already.
            for (int subAssetIndex = 0; subAssetIndex < length1; ++subAssetIndex)
            {
                ref var local = ref dynamicSubAssets[subAssetIndex];

                ScriptTransform scriptTransform = scriptTransforms[subAssetIndex];
                // Each component comes from the script slot if its Set flag is on, else from the
                // packed sub-asset. Euler angles go through Quaternion.Euler, so they are in
                // degrees.
                float3 position = scriptTransform.PositionSet ? scriptTransform.Position : local.Position;
                quaternion rotation = scriptTransform.EulerRotationSet
                    ? (quaternion) Quaternion.Euler(scriptTransform.EulerRotation)
                    : local.Rotation;
                // The local offset is rotated by the rotation chosen above, before any local
                // rotation is added. For example, a rotation of 90 degrees about Y turns a
                // LocalPosition of (1,0,0) into an added (0,0,-1).
                if (scriptTransform.LocalPositionSet)
                    position += math.mul(rotation, scriptTransform.LocalPosition);

                // The local rotation is multiplied on the left of the current rotation.
                if (scriptTransform.LocalEulerRotationSet)
                    rotation = math.mul((quaternion) Quaternion.Euler(scriptTransform.LocalEulerRotation), rotation);

                float3 scale = scriptTransform.ScaleSet ? scriptTransform.Scale : local.Scale;
                // The pose is built as a TRS matrix, then placed by the packed
                // TransformFromParentToRoot. With RootIndex -1 that result is final; otherwise it
                // is multiplied onto the root's finished matrix.
                float4x4 b = math.mul(local.TransformFromParentToRoot, float4x4.TRS(position, rotation, scale));
                var finalTransform = local.RootIndex == -1 ? b : math.mul(transforms[local.RootIndex], b);
                transforms.ElementRef(subAssetIndex) = finalTransform;

                int rendererIndex = dynamicSubAssets[subAssetIndex].RendererIndex;
                // The sub-asset's own renderer is skipped when it has none (-1) or when the script
                // set a mesh; in that case the multi-mesh loop below draws instead.
                if (rendererIndex != -1 && !scriptTransforms[subAssetIndex].MeshSet)
                {
                    var assetMeshRenderer = assetMeshRenderers[rendererIndex];

                    Graphics.DrawMesh(assetMeshRenderer.Mesh, finalTransform,
                        assetMeshRenderer.Material, SCRIPT_PREVIEW_LAYER, camera, assetMeshRenderer.SubMeshIndex,
                        castShadows: assetMeshRenderer.CastShadows,
                        receiveShadows: assetMeshRenderer.ReceiveShadows);
                }
            }

            int length2 = meshSets.Length;
            for (int index = 0; index < length2; ++index)
            {
                ref MultiMeshSet.Packed local = ref meshSets[index];
                ref Array<int> rendererIndices = ref local.MeshRendererIndices;
                int subAssetIndex = local.DynamicSubAssetIndex;
                // MeshIndex is compared with the renderer indices listed in the set, so it is an
                // index into assetMeshRenderers. With indices 4, 7 and 9 and MeshIndex 7, only
                // renderer 7 is drawn. With MeshSet false the override is -1 and nothing in the
                // set is drawn.
                var rendererIndexOverride = scriptTransforms[subAssetIndex].MeshSet ? scriptTransforms[subAssetIndex].MeshIndex : -1;
                for (int index2 = rendererIndices.Length, index1 = 0; index1 < index2; ++index1)
                {
                    var rendererIndex = rendererIndices[index1];
                    if (rendererIndex == rendererIndexOverride && rendererIndex != -1)
                    {
                        var assetMeshRenderer = assetMeshRenderers[rendererIndex];
                        // Uses the matrix composed above for the sub-asset this set belongs to.
                        Graphics.DrawMesh(assetMeshRenderer.Mesh, (Matrix4x4)transforms[subAssetIndex],
                            assetMeshRenderer.Material, SCRIPT_PREVIEW_LAYER, camera, assetMeshRenderer.SubMeshIndex,
                            castShadows: assetMeshRenderer.CastShadows,
                            receiveShadows: assetMeshRenderer.ReceiveShadows);
                    }
                }
            }
        }
    }
}
