/*
 * Draws the deferred lighting volumes of placed point and spot lights in Unity through three
 * command buffers attached to the active camera at the AfterLighting event. Light prototypes are
 * registered once, and each LightSet holds native lists of layouts, render data and GPU data for
 * its static and dynamic lights. Every UpdateLights call first completes the dynamic jobs reported
 * through InformOfDynamicsUpdate and uploads GPU data, then moves the buffers to the camera if it
 * changed, and then re-records the draws. Per-set static batch info sits in a list kept parallel
 * to _lightSets by index, and decides whether a set's static lights go to the normal or the recent
 * buffer. TsLightRenderData precomputes the matrices and shader vectors that each draw sets.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Bounce.ManagedCollections;
using Bounce.Mathematics;
using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using JetBrains.Annotations;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Scripting;
using Debug = System.Diagnostics.Debug;
using float4 = Unity.Mathematics.float4;
using math = Unity.Mathematics.math;
using quaternion = Unity.Mathematics.quaternion;
using RaycastHit = UnityEngine.RaycastHit;
using Resources = UnityEngine.Resources;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;

/// <summary>
/// All state is static, so LightSet and the static methods work without an instance, but they need
/// OnSetupInternals to have run first, because that creates the native lists and command buffers
/// they use.
/// </summary>
public class PlaceableLightManager : SimpleSingletonBehaviour<PlaceableLightManager> {
    /// <summary>
    /// LightLayout.LightKind is an index into this list, so prototypes must never be removed or
    /// reordered while layouts refer to them.
    /// </summary>
    private static readonly BList<TsLight> _lightPrototypes = new BList<TsLight>(30);
    /// <summary>
    /// Index i here and index i in _lightSetsStaticBatchInfo describe the same set, and
    /// LightSet.Dispose keeps the two aligned.
    /// </summary>
    private static readonly BList<LightSet> _lightSets = new BList<LightSet>(30);
    private static NativeList<StaticBatchInfo> _lightSetsStaticBatchInfo;
    private static CommandBuffer _dynamicLightCommandBuffer;
    private static CommandBuffer _staticLightNormalCommandBuffer;
    private static CommandBuffer _staticLightRecentCommandBuffer;
    /// <summary>
    /// Handles collected during a frame and completed at the start of the next UpdateLights.
    /// </summary>
    private static NativeList<JobHandle> _currentFrameDynamicLightJobs;
    private static Mesh _spotlightMesh;
    private static Mesh _pointLightMesh;
    private static Texture _spotLightSoftTexture;
    private static Material _outsideLightVolumeMaterial;
    private static Material _insideLightVolumeMaterial;
    /// <summary>
    /// Camera that currently holds the three command buffers; compared by reference in
    /// UpdateLights.
    /// </summary>
    private static Camera _lastCam;
    private static GpuLightBuffer _gpuLightDataBuffer;

    public Texture SpotLightSoftTexture;

    protected override void OnSetupInternals() {
        // Create and disable a game object for the light prototypes.
        var lightPrototypes = new GameObject("LightPrototypes");
        lightPrototypes.SetActive(false);

        // Create data and launch static update jobs.
        _dynamicLightCommandBuffer = new CommandBuffer { name = "TsDynamicLights" };
        _staticLightNormalCommandBuffer = new CommandBuffer { name = "TsNormalStaticLights" };
        _staticLightRecentCommandBuffer = new CommandBuffer { name = "TsRecentStaticLights" };
        // Persistent allocations live until OnInstanceDestroy disposes them.
        _lightSetsStaticBatchInfo = new NativeList<StaticBatchInfo>(30, Allocator.Persistent);
        _currentFrameDynamicLightJobs = new NativeList<JobHandle>(50, Allocator.Persistent);
        _spotlightMesh = MakeSpotlightMesh();
        _pointLightMesh = GetPointlightMesh();
        // Cookie used for spotlights whose prototype has no cookie of its own.
        _spotLightSoftTexture = (Texture)Resources.Load("CustomLights/UnitySoftTextureSingle");
        // DrawLights picks one of these two materials per light, depending on where the camera is
        // relative to the light volume.
        _outsideLightVolumeMaterial = new Material(Shader.Find("TsLight_CameraOutside"));
        _insideLightVolumeMaterial = new Material(Shader.Find("TsLight_CameraInside"));
        _gpuLightDataBuffer = new GpuLightBuffer();
        _gpuLightDataBuffer.SetGlobally();
    }

    /// <summary>
    /// Each disposed native list is reset to default, so Clear's IsCreated check sees that teardown
    /// has happened and returns early.
    /// </summary>
    protected override void OnInstanceDestroy() {
        _lightPrototypes.Clear();
        _lightSetsStaticBatchInfo.Dispose();
        _lightSetsStaticBatchInfo = default;
        _dynamicLightCommandBuffer.Dispose();
        _currentFrameDynamicLightJobs.Dispose();
        _dynamicLightCommandBuffer = null;
        _currentFrameDynamicLightJobs = default;
        _staticLightNormalCommandBuffer.Dispose();
        _staticLightRecentCommandBuffer.Dispose();
        _staticLightNormalCommandBuffer = null;
        _staticLightRecentCommandBuffer = null;
        _gpuLightDataBuffer?.Dispose();
        _gpuLightDataBuffer = null;
    }

    public static void Clear() {
        // It is possible to have the matrix cache destroyed before this is actually
        // destroyed, in which case it is possible to get a bad state.
        //
        // If the static light lists are created, everything else that matters will be
        // able to be accessed.
        if (!_lightSetsStaticBatchInfo.IsCreated) {
            return;
        }
        _gpuLightDataBuffer?.Clear();
        // GetBufferUnsafe exposes the backing array, which can be longer than the list; only the
        // first lightSetLen entries are live.
        var lightSetBufParams = _lightSets.GetBufferUnsafe(out int lightSetLen);
        for (int i = 0; i < lightSetLen; i++) {
            lightSetBufParams[i].Dispose();
        }
        _lightSets.Clear();
        _lightSetsStaticBatchInfo.Clear();
        _dynamicLightCommandBuffer?.Clear();
        _staticLightNormalCommandBuffer?.Clear();
        _staticLightRecentCommandBuffer?.Clear();
    }

    /// <summary>
    /// Returns the index given to the first of the new prototypes, so callers can make LightKind
    /// values from it. Example: with 30 prototypes registered, adding 4 returns 30, and they occupy
    /// indices 30 to 33.
    /// </summary>
    public static int RegisterLights([NotNull] TsLight[] prototypes) {
        var ret = _lightPrototypes.Length;
        _lightPrototypes.AddRange(prototypes);
        return ret;
    }

    public static void UpdateLights(Camera cam) {
        // Wait for last frame's jobs to complete and kill the jobs.
        JobHandle.CombineDependencies(_currentFrameDynamicLightJobs).Complete();
        // Emptied so that each frame waits only on handles reported since the last call.
        _currentFrameDynamicLightJobs.Clear();
        // Send the gpu light data, which those jobs wrote, onto the gpu immediately.
        UploadGpuLightData();
        
        // Fetched once and shared by the static and dynamic passes below.
        var lightSetBufParams = _lightSets.GetBufferUnsafe(out int lightSetLen);

        // The buffers move only when the camera changes. ReferenceEquals avoids Unity's overloaded
        // equality, which treats a destroyed camera as null.
        if (!ReferenceEquals(cam, _lastCam)) {
            // This uses Unity's null check, so a camera that has already been destroyed is not
            // asked to remove buffers.
            if (_lastCam != null) {
                _lastCam.RemoveCommandBuffer(CameraEvent.AfterLighting,
                                             _dynamicLightCommandBuffer);
                _lastCam.RemoveCommandBuffer(CameraEvent.AfterLighting,
                                             _staticLightNormalCommandBuffer);
                _lastCam.RemoveCommandBuffer(CameraEvent.AfterLighting,
                                             _staticLightRecentCommandBuffer);
            }
            // The buffers are added in this order, dynamic first, at the same camera event.
            cam.AddCommandBuffer(CameraEvent.AfterLighting,
                                 _dynamicLightCommandBuffer);
            cam.AddCommandBuffer(CameraEvent.AfterLighting,
                                 _staticLightNormalCommandBuffer);
            cam.AddCommandBuffer(CameraEvent.AfterLighting,
                                 _staticLightRecentCommandBuffer);
            _lastCam = cam;
        }

        var camTransform = cam.transform;
        // The camera pose is packed once as a RigidTransform, which the inside/outside tests in
        // DrawLights read.
        var camRt = new RigidTransform(camTransform.rotation, camTransform.position);
        float camNearClipPlane = cam.nearClipPlane;

        UpdateStaticLights(in camRt, camNearClipPlane, lightSetBufParams, lightSetLen);
        UpdateDynamicLights(in camRt, camNearClipPlane, lightSetBufParams, lightSetLen);
    }

    /// <summary>
    /// Records every dynamic light of every set again each frame, because dynamic render data can
    /// change between frames.
    /// </summary>
    private static void UpdateDynamicLights(in RigidTransform camRt, float camNearClipPlane, LightSet[] lightSetsBuf, int lightSetsLen) {
        // Cleanup last frame's command buffers.
        _dynamicLightCommandBuffer.Clear();
        // Rebuild lights per type.
        for (int i = 0; i < lightSetsLen; i++) {
            lightSetsBuf[i].EnqueueDynamicLights(in camRt, camNearClipPlane);
        }
    }

    /// <summary>
    /// The normal buffer is re-recorded only when the batch update reports a change; otherwise it
    /// keeps last time's commands. The recent buffer is re-recorded every frame for the sets marked
    /// Recent.
    /// </summary>
    private static void UpdateStaticLights(in RigidTransform camRt, float camNearClipPlane, LightSet[] lightSetsBuf, int lightSetsLen) {
        // Always clear the recent command buffer, since that only happens to have recent updates.
        _staticLightRecentCommandBuffer.Clear();
        // Update the state which tells us whether we need to update light cache groups.
        if (UpdateStaticLightBatchInfoImpl(in camRt)) {
            // Given we need to recalculate the scene state, rebuild command buffers.
            _staticLightNormalCommandBuffer.Clear();
            // Rebuild lights per type.
            for (int i = 0; i < lightSetsLen; i++) {
                // Taken by ref so that EnqueueStaticLights writes InfluenceBounds straight into
                // the native list, and so that clearing StaticLightsUpdated sticks.
                ref StaticBatchInfo staticBatchInfo = ref _lightSetsStaticBatchInfo.ElementRef(i);
                staticBatchInfo.StaticLightsUpdated = false;
                // The batch id picks the buffer, so a set marked Recent is recorded into the
                // recent buffer, which is cleared every frame.
                var cmdBuf = staticBatchInfo.BatchId == StaticBatchInfo.StaticBatchId.Normal
                                 ? _staticLightNormalCommandBuffer
                                 : _staticLightRecentCommandBuffer;
                lightSetsBuf[i].EnqueueStaticLights(in camRt, camNearClipPlane, ref staticBatchInfo, cmdBuf);
            }
        } else {
            for (int i = 0; i < lightSetsLen; i++) {
                // A copy of the list element, read here only to test BatchId before recording.
                var staticBatchInfo = _lightSetsStaticBatchInfo[i];
                if (staticBatchInfo.BatchId == StaticBatchInfo.StaticBatchId.Recent) {
                    lightSetsBuf[i].EnqueueStaticLights(in camRt, camNearClipPlane, ref staticBatchInfo, _staticLightRecentCommandBuffer);
                }
            }
        }
    }

    /// <summary>
    /// Passes a raw pointer to the batch info list so the helper can read and rewrite every element
    /// in place. The list must stay created, and must not be resized during the call.
    /// </summary>
    private static unsafe bool UpdateStaticLightBatchInfoImpl(in RigidTransform camRt) {
        var ptr = (StaticBatchInfo*)NativeListUnsafeUtility.GetUnsafePtr(_lightSetsStaticBatchInfo);
        int len = _lightSetsStaticBatchInfo.Length;
        return PlaceableLightManagerExtra.UpdateStaticLightBatchInfoImpl(in camRt, ptr, len);
    }

    /// <summary>
    /// Takes the mesh of a temporary sphere primitive and then destroys the game object. The shared
    /// mesh is a built-in asset, so it outlives the object.
    /// </summary>
    private static Mesh GetPointlightMesh() {
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        var mesh = go.GetComponent<MeshFilter>().sharedMesh;
        Destroy(go);
        return mesh;
    }

    /// <summary>
    /// Builds a four-sided pyramid with its apex at the origin and a square base at z = 1, spanning
    /// x and y from -1 to 1. CalcMatrixForSpotlightPyramid scales it to the cone of each light.
    /// </summary>
    private static Mesh MakeSpotlightMesh() {
        // The first two and the fifth and sixth triangles with vertex 0 are the four sides; the
        // triangles 3,2,1 and 3,1,4 close the base.
        var indices = new[] {
            0, 1, 2,
            0, 2, 3,
            3, 2, 1,
            0, 4, 1,
            0, 3, 4,
            3, 1, 4,
        };

        var vertices = new[] {
            new Vector3(0, 0, 0),
            new Vector3(1, 1, 1),
            new Vector3(1, -1, 1),
            new Vector3(-1, -1, 1),
            new Vector3(-1, 1, 1),
        };

        var normals = new[] {
            new Vector3(0, 1, 0),
            new Vector3(0, 1, 0),
            new Vector3(0, 1, 0),
            new Vector3(0, 1, 0),
            new Vector3(0, 1, 0),
        };
        var mesh = new Mesh {
            vertices = vertices,
            normals = normals,
            triangles = indices,
        };
        // Uploading with markNoLongerReadable frees the CPU-side copy, so vertices can no longer
        // be read back from this mesh.
        mesh.UploadMeshData(markNoLongerReadable: true);
        return mesh;
    }

    /// <summary>
    /// Uploads GPU light data for all light sets. <br />
    /// <br />
    /// Caller responsibility:
    /// Must ensure any jobs that write to <see cref="LightSet.StaticLightGpuData"/>
    /// or <see cref="LightSet.DynamicLightGpuData"/> have completed.
    /// </summary>
    private static void UploadGpuLightData() {
        // Called in UpdateLights right after the previous frame's dynamic jobs have been
        // completed, which meets the precondition stated above.
        _gpuLightDataBuffer.UploadLightSets(_lightSets);
    }

    [BurstCompile]
    public class LightSet : IDisposable {
        private bool _disposed;
        private int _lightSetIndex;
        private Camera _lastCam;
        public NativeList<LightLayout> StaticLightLayouts;
        public NativeList<LightLayout> DynamicLightLayouts;
        public NativeList<TsLightRenderData> StaticLightRenderData;
        public NativeList<TsLightRenderData> DynamicLightRenderData;
        public NativeList<TsLight.GpuData> StaticLightGpuData;
        public NativeList<TsLight.GpuData> DynamicLightGpuData;
        public GpuLightBuffer.Section StaticLightGpuSection;
        public GpuLightBuffer.Section DynamicLightGpuSection;
        int _lastStaticSize;
        /// <summary>
        /// True when the last ReInit found any dynamic lights.
        /// </summary>
        public bool HasDynamics;
        /// <summary>
        /// Set by ReInit and cleared after the static data is uploaded, so static GPU data is sent
        /// only after it has been reinitialized, or when the buffer demands a full re-upload.
        /// </summary>
        private bool _staticGpuDataRequiresUpload;

        /// <summary>
        /// Registers itself at the end of _lightSets and appends a matching batch info entry, so
        /// the manager must be set up before any set is built.
        /// </summary>
        public LightSet(int capacity, [NotNull] string debugName) {
            StaticLightLayouts = new NativeList<LightLayout>(capacity, Allocator.Persistent);
            DynamicLightLayouts = new NativeList<LightLayout>(capacity, Allocator.Persistent);
            StaticLightRenderData = new NativeList<TsLightRenderData>(capacity, Allocator.Persistent);
            DynamicLightRenderData = new NativeList<TsLightRenderData>(capacity, Allocator.Persistent);
            StaticLightGpuData = new NativeList<TsLight.GpuData>(capacity, Allocator.Persistent);
            DynamicLightGpuData = new NativeList<TsLight.GpuData>(capacity, Allocator.Persistent);
            _lightSetIndex = _lightSets.Length;
            _lightSets.Add(this);
            // New sets start in the Normal batch, with the bounds constant that
            // EnqueueStaticLights also uses as its starting value.
            _lightSetsStaticBatchInfo.Add(new StaticBatchInfo(bmath.MAXIMALLY_INVERSE_BOUNDS, StaticBatchInfo.StaticBatchId.Normal));
        }

        /// <summary>
        /// Running it a second time does nothing, because of _disposed.
        /// </summary>
        public void Dispose() {
            if (_disposed) {
                return;
            }
            _disposed = true;
            // Swap-back removal moves the last set into the freed slot. Example: with sets A, B
            // and C at 0, 1 and 2, disposing A moves C to slot 0, and the lines below set C's
            // stored index to 0.
            _lightSets.RemoveAtSwapBack(_lightSetIndex);
            // The batch list may already be gone after the manager is destroyed, so it is only
            // touched while created.
            if (_lightSetsStaticBatchInfo.IsCreated) {
                _lightSetsStaticBatchInfo.RemoveAtSwapBack(_lightSetIndex);
            }
            if (_lightSetIndex != _lightSets.Length) {
                _lightSets[_lightSetIndex]._lightSetIndex = _lightSetIndex;
            }

            if (StaticLightLayouts.IsCreated) {
                StaticLightLayouts.Dispose();
                StaticLightLayouts = default;
            }
            if (DynamicLightLayouts.IsCreated) {
                DynamicLightLayouts.Dispose();
                DynamicLightLayouts = default;
            }
            if (StaticLightRenderData.IsCreated) {
                StaticLightRenderData.Dispose();
                StaticLightRenderData = default;
            }
            if (DynamicLightRenderData.IsCreated) {
                DynamicLightRenderData.Dispose();
                DynamicLightRenderData = default;
            }
            if (StaticLightGpuData.IsCreated) {
                StaticLightGpuData.Dispose();
                StaticLightGpuData = default;
            }
            if (DynamicLightGpuData.IsCreated) {
                DynamicLightGpuData.Dispose();
                DynamicLightGpuData = default;
            }
        }

        /// <summary>
        /// Reinitializes this set with the layouts of the provided light surveys.
        /// </summary>
        public void ReInit(NativeHashMap<int, int> staticLightSurvey, NativeHashMap<int, int> dynamicLightSurvey) {
            // Layouts are rebuilt from the surveys, and then every data list is resized to the
            // total light count and zero-filled, so the writers must fill each slot before the
            // data is drawn.
            StaticLightLayouts.Clear();
            int staticCount = CollateLayoutResults(staticLightSurvey, StaticLightLayouts);
            DynamicLightLayouts.Clear();
            int dynamicCount = CollateLayoutResults(dynamicLightSurvey, DynamicLightLayouts);
            // Alloc for the volume data.
            StaticLightRenderData.Clear();
            StaticLightRenderData.Resize(staticCount, NativeArrayOptions.ClearMemory);
            ref var staticBatchInfo = ref _lightSetsStaticBatchInfo.ElementRef(_lightSetIndex);
            // Flags a static change when there are static lights now or there were some last time.
            // Going from 3 lights to 0 still flags a change, while going from 0 to 0 does not.
            staticBatchInfo.StaticLightsUpdated = staticCount != 0 || _lastStaticSize != 0;
            _lastStaticSize = staticCount;
            DynamicLightRenderData.Clear();
            DynamicLightRenderData.Resize(dynamicCount, NativeArrayOptions.ClearMemory);
            HasDynamics = dynamicCount != 0;
            // Alloc for gpu data.
            StaticLightGpuData.Clear();
            StaticLightGpuData.Resize(staticCount, NativeArrayOptions.ClearMemory);
            // GPU sections only grow: a smaller count keeps the existing larger section, and a
            // larger count recycles it for a new chunk.
            if (StaticLightGpuSection.Count < staticCount) {
                _gpuLightDataBuffer.RecycleSection(StaticLightGpuSection);
                StaticLightGpuSection = _gpuLightDataBuffer.RequestChunk(staticCount);
            }
            // Static GPU data is marked for upload on every ReInit, even when the count is
            // unchanged.
            _staticGpuDataRequiresUpload = true;
            DynamicLightGpuData.Clear();
            DynamicLightGpuData.Resize(dynamicCount, NativeArrayOptions.ClearMemory);
            if (DynamicLightGpuSection.Count < dynamicCount) {
                _gpuLightDataBuffer.RecycleSection(DynamicLightGpuSection);
                DynamicLightGpuSection = _gpuLightDataBuffer.RequestChunk(dynamicCount);
            }
        }

        /// <summary>
        /// Uploads GPU light data relevant to this light set into the given buffer.
        /// </summary>
        public void UploadGpuLightData(GpuLightBuffer buffer) {
            // Static data is sent only when flagged or when the buffer asks for a full re-upload.
            // Dynamic data is sent on every call.
            if (_staticGpuDataRequiresUpload || buffer.MustReUploadAll) {
                buffer.UploadData(StaticLightGpuData, StaticLightGpuSection);
                _staticGpuDataRequiresUpload = false;
            }
            buffer.UploadData(DynamicLightGpuData, DynamicLightGpuSection);
        }

        public static void InformOfDynamicsUpdate(JobHandle dynamicUpdateJobHandle) {
            // The handles are completed at the start of the next UpdateLights.
            _currentFrameDynamicLightJobs.Add(dynamicUpdateJobHandle);
        }

        /// <summary>
        /// Lays the runs out in the order the hash map enumerates its keys, with each run starting
        /// where the last one ended, and returns the total count. Example: a survey of {kind 3: 2,
        /// kind 7: 4} could give (3, 2, 0) and (7, 4, 2), and return 6.
        /// </summary>
        private static int CollateLayoutResults(NativeHashMap<int, int> survey, NativeList<LightLayout> results) {
            // The key and value arrays are temporary and are disposed at the end of the method by
            // the using declaration.
            using var layoutArrays = survey.GetKeyValueArrays(Allocator.TempJob);
            var (layoutKeys, layoutCounts) = layoutArrays;
            var len = layoutKeys.Length;
            results.ResizeUninitialized(len);
            var count = 0;
            for (int i = 0; i < len; i++) {
                var elementCount = layoutCounts[i];
                results[i] = new LightLayout(layoutKeys[i], elementCount, count);
                count += elementCount;
            }
            return count;
        }

        /// <summary>
        /// The size is fixed at 12 bytes, which is three 4-byte ints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 3 * 4)]
        public readonly struct LightLayout {
            public readonly int LightKind;
            public readonly int Count;
            public readonly int StartIndex;

            public LightLayout(int lightKind, int count, int startIndex) {
                LightKind = lightKind;
                Count = count;
                StartIndex = startIndex;
            }
        }

        /// <summary>
        /// Walks the layouts in order with one running dataIndex into StaticLightRenderData, grows
        /// the influence bounds over the lights, and stores the result in the batch info passed by
        /// ref.
        /// </summary>
        internal void EnqueueStaticLights(in RigidTransform camRt, float camNearClipPlane, ref StaticBatchInfo staticBatchInfo, CommandBuffer cmdBuf) {
            var influenceBounds = bmath.MAXIMALLY_INVERSE_BOUNDS;
            int dataIndex = 0;
            for (int i = 0, len = StaticLightLayouts.Length; i < len; i++) {
                var layout = StaticLightLayouts[i];
                var prototype = _lightPrototypes[layout.LightKind];
                // The bounds must be computed before DrawLights, because DrawLights advances
                // dataIndex past this layout.
                influenceBounds = CalcInfluenceBounds(camNearClipPlane, prototype, StaticLightRenderData, layout, influenceBounds, dataIndex);
                DrawLights(in camRt, camNearClipPlane, cmdBuf, prototype, StaticLightRenderData, layout, ref dataIndex);
            }
            staticBatchInfo.InfluenceBounds = influenceBounds;
        }

        /// <summary>
        /// Works like the static path, but records into the shared dynamic buffer and computes no
        /// bounds.
        /// </summary>
        public void EnqueueDynamicLights(in RigidTransform camRt, float camNearClipPlane) {
            int dataIndex = 0;
            for (int i = 0, len = DynamicLightLayouts.Length; i < len; i++) {
                var layout = DynamicLightLayouts[i];
                var prototype = _lightPrototypes[layout.LightKind];
                DrawLights(in camRt, camNearClipPlane, _dynamicLightCommandBuffer, prototype, DynamicLightRenderData, layout, ref dataIndex);
            }
        }

        /// <summary>
        /// Unknown kinds leave the bounds unchanged, and kinds outside the enum throw. Point and
        /// spot lights both use the same cube-per-light bound.
        /// </summary>
        private static Bounds CalcInfluenceBounds(float camNearClipPlane, TsLight prototype, NativeArray<TsLightRenderData> lightDataArr, LightLayout layout, Bounds influenceBounds, int dataIndex) {
            float range = prototype.Range;
            unsafe {
                var ptr = (TsLightRenderData*)lightDataArr.GetUnsafeReadOnlyPtr();
                switch (prototype.Kind) {
                    case TsLight.LightKind.Unknown:
                        return influenceBounds;
                    case TsLight.LightKind.Point:
                    case TsLight.LightKind.Spot:
                        CalcInfluenceBoundsImpl(camNearClipPlane, range, ptr, in layout, ref influenceBounds, dataIndex);
                        return influenceBounds;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        [BurstCompile]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe void CalcInfluenceBoundsImpl(float camNearClipPlane, float range, TsLightRenderData* lightDataArrPtr, [NotNull] in LightLayout layout, [NotNull] ref Bounds influenceBounds, int dataIndex) {
            // Each light adds a cube of side (range + 2 * near) * 2 centred on its position.
            // Example: with range 5 and near plane 0.3, the side is 11.2.
            float h = range + camNearClipPlane * 2;
            h *= 2;
            var size = new Vector3(h, h, h);
            for (int i = layout.StartIndex + layout.Count, j = layout.StartIndex; j < i; j++) {
                var data = lightDataArrPtr + dataIndex;
                influenceBounds.Encapsulate(new Bounds(data->ProcessedPosAndRange.xyz, size));
                ++dataIndex;
            }
        }

        /// <summary>
        /// dataIndex is shared across layouts and advanced once per light, which works because each
        /// layout's lights are contiguous and the layouts follow one another in the data list.
        /// </summary>
        private static void DrawLights(in RigidTransform camRt, float camNearClipPlane, CommandBuffer buf, TsLight prototype, NativeList<TsLightRenderData> lightDataArr, LightLayout layout, ref int dataIndex) {
            float range = prototype.Range;
            float spotAngle = prototype.SpotAngle;

            // Keywords and globals are set once per layout before its draws. The command buffer
            // keeps them in effect for the draws recorded after them.
            buf.DisableShaderKeyword("SHADOWS_CUBE");
            buf.SetGlobalFloat("_LightAsQuad", 0.0f);


            // Exclusive end of this layout's run. The loops use i only to count; the data itself
            // is read through dataIndex.
            int count = layout.StartIndex + layout.Count;
            switch (prototype.Kind) {
                case TsLight.LightKind.Unknown:
                    return;
                case TsLight.LightKind.Point:
                    buf.DisableShaderKeyword("DIRECTIONAL");
                    buf.DisableShaderKeyword("SPOT");
                    // A cookie texture switches the variant to POINT_COOKIE; otherwise the plain
                    // POINT variant is used.
                    if (prototype.LightCookie) {
                        buf.DisableShaderKeyword("POINT");
                        buf.EnableShaderKeyword("POINT_COOKIE");
                    } else {
                        buf.EnableShaderKeyword("POINT");
                        buf.DisableShaderKeyword("POINT_COOKIE");
                    }
                    buf.SetGlobalTexture("_LightTexture0", prototype.LightCookie);
                    // InsidePointlight returning true selects the outside material.
                    for (int i = layout.StartIndex; i < count; i++) {
                        ref readonly var data = ref lightDataArr.ElementReadOnlyRef(dataIndex);
                        var mat = InsidePointlight(in camRt, in data, range, camNearClipPlane)
                                      ? _outsideLightVolumeMaterial
                                      : _insideLightVolumeMaterial;
                        DrawLight(buf, _pointLightMesh, in data, mat);
                        ++dataIndex;
                    }
                    break;
                case TsLight.LightKind.Spot:
                    buf.DisableShaderKeyword("DIRECTIONAL");
                    buf.DisableShaderKeyword("POINT");
                    buf.DisableShaderKeyword("POINT_COOKIE");
                    buf.EnableShaderKeyword("SPOT");
                    // A spotlight always gets a cookie: either the prototype's own or the soft
                    // default texture.
                    var cookie = prototype.LightCookie == null ? _spotLightSoftTexture : prototype.LightCookie;
                    buf.SetGlobalTexture("_LightTexture0", cookie);
                    for (int i = layout.StartIndex; i < count; i++) {
                        ref readonly var data = ref lightDataArr.ElementReadOnlyRef(dataIndex);
                        var mat = !InsideSpotlight(in camRt, in data, spotAngle)
                                      ? _outsideLightVolumeMaterial
                                      : _insideLightVolumeMaterial;
                        DrawLight(buf, _spotlightMesh, in data, mat);
                        ++dataIndex;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The three globals are set before each DrawMesh, so each recorded draw picks up its own
        /// light's values rather than the previous light's.
        /// </summary>
        private static void DrawLight(CommandBuffer buf, Mesh mesh, in TsLightRenderData lightData, Material material) {
            buf.SetGlobalMatrix("unity_WorldToLight", lightData.WorldToLocal);
            buf.SetGlobalVector("_LightColor", lightData.ProcessedColorAndIntensity);
            buf.SetGlobalVector("_LightPos", lightData.ProcessedPosAndRange);
            buf.DrawMesh(mesh, lightData.LocalToWorld, material);
        }

        /// <summary>
        /// Tests the point one near-clip distance in front of the camera against the light's sphere
        /// and returns true when that point is farther than range from the light. Example: with
        /// range 4 and the point 5 away, 25 &gt; 16 gives true.
        /// </summary>
        private static bool InsidePointlight(in RigidTransform camRt, in TsLightRenderData lightData, float range, float camNearClipPlane) {
            var diff = (camRt.pos + math.forward(camRt.rot) * camNearClipPlane) - lightData.ProcessedPosAndRange.xyz;
            return diff.x * diff.x + diff.y * diff.y + diff.z * diff.z > range * range;
        }

        /// <summary>
        /// Compares the direction from the light to the camera with the light's forward axis
        /// against the cosine of half the cone angle. Example: a 60 degree cone gives cos 30° ≈
        /// 0.866. Distance from the light is not checked.
        /// </summary>
        private static bool InsideSpotlight(in RigidTransform camRt, in TsLightRenderData lightData, float lightAngle) {
            float cosAngle = math.cos(math.radians(lightAngle / 2f));
            var dirMagnitude = math.normalize(camRt.pos - lightData.ProcessedPosAndRange.xyz);
            var lightDir = math.forward(lightData.Rotation);
            return math.dot(dirMagnitude, lightDir) > cosAngle;
        }
    }

    /// <summary>
    /// Actual render data stored for TaleSpire lights.
    /// </summary>
    public readonly struct TsLightRenderData {
        public readonly Matrix4x4 LocalToWorld;
        public readonly Matrix4x4 WorldToLocal;
        public readonly float4 ProcessedPosAndRange;
        public readonly float4 ProcessedColorAndIntensity;
        public readonly quaternion Rotation;

        private TsLightRenderData(Matrix4x4 localToWorld,
                                  Matrix4x4 worldToLocal,
                                  float4 processedPosAndRange,
                                  float4 processedColorAndIntensity,
                                  quaternion rotation) {
            LocalToWorld = localToWorld;
            WorldToLocal = worldToLocal;
            ProcessedPosAndRange = processedPosAndRange;
            ProcessedColorAndIntensity = processedColorAndIntensity;
            Rotation = rotation;
        }

        /// <summary>
        /// The Unity sphere primitive has radius 0.5, so scaling it by range * 2 gives a volume of
        /// radius range around the light.
        /// </summary>
        [BurstCompile]
        [MustUseReturnValue]
        public static TsLightRenderData CreateForPointLight(RigidTransform rt,
                                                            float range,
                                                            TsLight.ColorAndIntensity colorAndIntensity) {
            // switch from mesh intrinsics to world space.
            var localToWorld = Matrix4x4.TRS(rt.pos, rt.rot, Vector3.one * range * 2f);
            var worldToLocal = PointLightWorldToLocal(rt);
            var processedPosAndRange = ProcessPos(in rt, range);
            var processedColorAndIntensity = ProcessColorAndIntensity(colorAndIntensity);
            return new TsLightRenderData(localToWorld, worldToLocal, processedPosAndRange,
                                         processedColorAndIntensity, rt.rot);
        }

        /// <summary>
        /// The volume is the unit pyramid mesh stretched to the cone, and the light matrix projects
        /// world points into the cookie's texture space.
        /// </summary>
        [BurstCompile]
        [MustUseReturnValue]
        public static TsLightRenderData CreateForSpotLight(RigidTransform rt,
                                                           float range,
                                                           float angle,
                                                           TsLight.ColorAndIntensity colorAndIntensity) {
            var localToWorld = CalcMatrixForSpotlightPyramid(rt.pos, rt.rot, angle, range);
            var worldToLocal = CalcWorldToSpotlightMatrix(rt.pos, rt.rot, range, angle);
            var processedPosAndRange = ProcessPos(in rt, range);
            var processedColorAndIntensity = ProcessColorAndIntensity(colorAndIntensity);
            return new TsLightRenderData(localToWorld, worldToLocal, processedPosAndRange,
                                         processedColorAndIntensity, rt.rot);
        }

        /// <summary>
        /// The w component holds 1 / range². Example: a range of 4 gives 0.0625.
        /// </summary>
        [BurstCompile]
        [MustUseReturnValue]
        private static float4 ProcessPos(in RigidTransform rt, float range)
            => math.float4(rt.pos, 1f / (range * range));

        /// <summary>
        /// RGB is multiplied by alpha and then raised to the power 2.2, and the intensity replaces
        /// w. Example: (1, 0.5, 0, 0.5) gives (0.5, 0.25, 0) before the power, and about (0.218,
        /// 0.047, 0) after it.
        /// </summary>
        [MustUseReturnValue]
        private static float4 ProcessColorAndIntensity(in TsLight.ColorAndIntensity colorAndIntensity) {
            var color = (float4)(Vector4)colorAndIntensity.Color;
            color = math.pow(color * color.w, new float4(2.2f));
            color.w = colorAndIntensity.Intensity;
            return color;
        }

        /// <summary>
        /// Undoes the translation and then the rotation, with no scale, so the light-space
        /// coordinates stay in world units.
        /// </summary>
        [BurstCompile]
        [MustUseReturnValue]
        private static Matrix4x4 PointLightWorldToLocal(RigidTransform rt) {
            return math.mul(new float4x4(math.inverse(rt.rot), float3.zero), float4x4.Translate(-rt.pos));
        }

        [BurstCompile]
        [MustUseReturnValue]
        private static float4x4 CalcMatrixForSpotlightPyramid(Vector3 pos, quaternion rot, float angle, float range) {
            // Half-width of the pyramid base at distance range. Example: a 90 degree angle and
            // range 10 give tan 45° * 10 = 10, so the base spans ±10 at z = 10.
            float size = math.tan(math.radians(angle) / 2f) * range;
            var scale = new float3(size, size, range);
            return float4x4.TRS(pos, rot, scale);
        }

        [BurstCompile]
        [MustUseReturnValue]
        private static Matrix4x4 CalcWorldToSpotlightMatrix(Vector3 pos, Quaternion rot, float range, float angle) {
            // World-to-light transform from the light's position and rotation, without scale.
            var worldToFlipY = Matrix4x4.TRS(pos, rot, Vector3.one).inverse;
            var matrixTextureCoords = Matrix4x4.TRS(
                new Vector3(0.5f, 0.5f, 0.0f),
                Quaternion.identity,
                new Vector3(-0.5f, -0.5f, 1.0f)
            );
            // Matrix4x4.Perspective takes a field of view in degrees with aspect 1, so the
            // projected cone matches the angle used for the mesh.
            var matrixProj = Matrix4x4.Perspective(angle, 1.0f, 0.0f, range);
            // Applied right to left: world to light, then projection, then a remap of x and y from
            // [-1, 1] to [1, 0] for sampling the cookie.
            return matrixTextureCoords * matrixProj * worldToFlipY;
        }
    }
}
