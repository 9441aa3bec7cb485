/*
 * Tracks board zone presentations, runs their per-frame updates, and draws every registered zone
 * with GPU-driven indirect instancing. Each render call first runs CullRenderCommonSetup to size
 * the shared indirect-argument buffers and per-renderer native arrays. It then picks visible
 * zones, sums their batch instance counts per asset mesh renderer and turns those into offsets,
 * and has each visible zone's ZoneGpuState cull through a compute kernel before the draws are
 * queued. CullAndRender does this per camera with frustum culling, cut-volume and pixel-picking
 * passes, while CullAndRenderOccludersToCubemap uses a box overlap test and a six-face layout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Rendering;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

/// <summary>
/// Owns persistent native containers, compute buffers and a registration with BouncePhysics, all of
/// which are released in Dispose.
/// </summary>
[BurstCompile]
public class BoardPresentation : DataModel.IBoardPresentation, IDisposable
{
    public DataModel.ShaderStateManager ShaderStateManager => _shaderStateManager;

    /// <summary>
    /// Raised from NotifyOfZoneHavingPresented and set to null in Dispose, which drops every
    /// subscriber.
    /// </summary>
    public event Action<DataModel.IZonePresentation> OnZoneHasPresented;
    public bool SupportsPhysics => true;

    /// <summary>
    /// Every presentation created through SpawnPresentation; Dispose disposes each of them, and
    /// nothing in this class removes entries before then.
    /// </summary>
    private readonly List<DataModel.IZonePresentation> _presentations = new List<DataModel.IZonePresentation>(40);
    /// <summary>
    /// Update walks this list and drops a presentation once its Update returns true; RequestUpdates
    /// appends only when the presentation isn't already present.
    /// </summary>
    private readonly List<DataModel.IZonePresentation> _updatingPresentations = new List<DataModel.IZonePresentation>(40); // Strictly updating presentations
    /// <summary>
    /// Zones appended by RegisterZoneForRendering as (code, presentation, GPU state). Position i
    /// here matches position i in _renderingZoneBounds, and the visible-zone index list stores
    /// these positions.
    /// </summary>
    private readonly List<(ulong, ZonePresentation, ZoneGpuState)> _renderingZones = new List<(ulong, ZonePresentation, ZoneGpuState)>(64);
    /// <summary>
    /// One property block per asset mesh renderer index, grown in CullRenderCommonSetup and reused
    /// by both the main and the cubemap draw loops.
    /// </summary>
    private readonly List<MaterialPropertyBlock> _assetMeshRendererMpbs = new List<MaterialPropertyBlock>(64);
    /// <summary>
    /// Eight slots, one per combination of the three CullVariant bits; the constructor fills them
    /// with kernel ids and CullAndRender indexes the table with each visible zone's computed
    /// variant.
    /// </summary>
    private readonly int[] _cullKernelIdsByVariant = new int[1 << 3];

    private readonly Transform _root;
    private readonly DataModel.ShaderStateManager _shaderStateManager;

    /// <summary>
    /// Read by FrustumCullZones and CalcCullVariantForZone through AsArray, so an element's index
    /// is the zone's index in _renderingZones.
    /// </summary>
    private NativeList<Bounds> _renderingZoneBounds; // Kept in sync with _renderingZones
    /// <summary>
    /// Scratch array of six planes, reused on every CullAndRender call when asking ZoneGpuState for
    /// the camera's plane packets.
    /// </summary>
    private readonly Plane[] _tmpCamPlanes = new Plane[6];
    /// <summary>
    /// Indices into _renderingZones for the current call's visible zones, filled by
    /// FrustumCullZones in CullAndRender and by the box overlap loop in the cubemap path.
    /// </summary>
    private NativeList<int> _visibleZoneIndicies;
    /// <summary>
    /// After the resize in CullAndRender, entry i holds the flags for visible slot i, not for zone
    /// index i.
    /// </summary>
    private NativeList<CullVariant> _visibleZoneCullVariants; // Kept in sync with _visibleZoneIndicies
    /// <summary>
    /// Codes of zones that passed frustum culling in the latest CullAndRender and had at least one
    /// instance; the cubemap path does not touch it.
    /// </summary>
    private NativeHashSet<ulong> _visibleZones;
    /// <summary>
    /// Instance totals per asset mesh renderer, cleared and re-summed on every render call. Its
    /// length is the chunked draw count from CullRenderCommonSetup, a multiple of 64, so it can be
    /// longer than the renderer count.
    /// </summary>
    private NativeList<uint> _assetMeshRendererInstanceCounts;
    /// <summary>
    /// Exclusive prefix sums of the counts, written by CountsToOffsets and uploaded to
    /// _assetMeshRendererOffsetBuffer; it is resized together with the counts list every time.
    /// </summary>
    private NativeList<uint> _assetMeshRendererInstanceOffsets;
    /// <summary>
    /// Renderer count and layout used by the last args write in CullRenderCommonSetup; the
    /// incremental path writes only the entries past _lastMeshRendererCount.
    /// </summary>
    private int _lastMeshRendererCount;
    private bool _lastSetupForCube;

    /// <summary>
    /// Static and shared across instances; each constructor overwrites it, along with the
    /// per-instance kernel ids, through ZoneGpuState.InitComputeShader.
    /// </summary>
    private static ComputeShader _presentComputeShader;
    private int _cullTileKernelId;
    private int _cullTileAndCutVolumeKernelId;
    private int _cullTileAndPickRayKernelId;
    private int _cullTileAndCutVolumeAndPickRayKernelId;
    private int _cullTileAndPickRayPickHiddenKernelId;
    private int _cullTileAndCutVolumeAndPickRayPickHiddenKernelId;
    private int _cullToFaceKernelId;
    private int _clearInstanceCountKernelId;
    /// <summary>
    /// Each *_NAME constant is the shader property name for the buffer or uniform declared beside
    /// it; the matching static id is looked up in every constructor with Shader.PropertyToID.
    /// </summary>
    private const string MASTER_TRANSFORM_BUFFER_NAME = "TS_Zone_MasterTransformBuffer";
    private static int _masterTransformBufferPropertyId;
    private ComputeBuffer _masterTransformBuffer;
    private const string CUT_VOLUME_TRANSFORM_BUFFER_NAME = "TS_Zone_CutVolumeTransformBuffer";
    private static int _cutVolumeTransformBufferPropertyId;
    private ComputeBuffer _cutVolumeTransformBuffer;
    private const string PICK_RAY_TRANSFORM_BUFFER_NAME = "TS_Zone_PickRayTransformBuffer";
    private static int _pickRayTransformBufferPropertyId;
    private ComputeBuffer _pickRayTransformBuffer;
    private const string ASSET_MESH_RENDERER_OFFSET_BUFFER_NAME = "TS_Zone_AssetMeshRendererOffsetBuffer";
    private static int _assetMeshRendererOffsetBufferPropertyId;
    private ComputeBuffer _assetMeshRendererOffsetBuffer; /* uint */
    private const string DRAW_INDIRECT_ARGS_BUFFER_NAME = "TS_Zone_Draw_IndirectArgsBuffer";
    private static int _drawIndirectArgsBufferPropertyId;
    private ComputeBuffer _drawIndirectArgsBuffer;
    private const string CUT_VOLUME_ARGS_BUFFER_NAME = "TS_Zone_CutVolume_IndirectArgsBuffer";
    private static int _cutVolumeIndirectArgsBufferPropertyId;
    private ComputeBuffer _cutVolumeIndirectArgsBuffer;
    private const string PICK_RAY_ARGS_BUFFER_NAME = "TS_Zone_PickRay_IndirectArgsBuffer";
    private static int _pickRayIndirectArgsBufferPropertyId;
    private ComputeBuffer _pickRayIndirectArgsBuffer;
    private const string FRUSTUM_PACKETS_BUFFER_NAME = "TS_Zone_FrustumPacketsBuffer";
    private ComputeBuffer _frustumPacketsBuffer;
    private const string SHADER_STATE_BUFFER_NAME = "TS_Zone_ShaderStateBuffer";
    private static int _shaderStateBufferPropertyId;
    private const string ASSET_MESH_RENDERER_OFFSET_UNIFORM_NAME = "TS_Zone_AssetMeshRendererOffset";
    private static int _assetMeshRendererOffsetUniformPropertyId;
    private const string CUBE_CULL_SECTION_SIZE_UNIFORM_NAME = "TS_Zone_CubeCullSectionSize";
    private static int _cubeCullSectionSizeId;
    private const string CAMERA_POSITION_UNIFORM_NAME = "TS_Zone_CameraPosition";
    private static int _cameraPositionUniformPropertyId;
    private const string PACKED_CUT_VOLUME_AND_PICK_ARGS = "TS_Zone_PackedCutVolumeAndPickArgs";
    private static int _packedCutVolumeAndPickArgsPropertyId;
    private SharedBatchRenderer _sharedBatchRenderer;

    /// <summary>
    /// sizeof(float4x4) is 64 bytes, so one chunk is 1048576 / 64 = 16384 matrices;
    /// MaybeUpdateBufferCapacity rounds transform buffer sizes up to whole chunks.
    /// </summary>
    private static readonly unsafe int _bufferChunkInstanceCount =
        (1024 * 1024) / sizeof(float4x4); // 1 MB worth of float4x4
    /// <summary>
    /// Granularity for the indirect-args buffers and the per-renderer native arrays; the clear
    /// kernel is also dispatched with their length divided by this value as its group count.
    /// </summary>
    private const int ASSET_INSTANCE_COUNTS_CHUNK_SIZE = 64;

    /// <summary>
    /// Camera orientations for the six cube faces in the order +X, -X, +Y, -Y, +Z, -Z, so index
    /// cubeFace lines up with the face bit 1 &lt;&lt; cubeFace passed to RenderToCubemap and with
    /// that face's section of the transform buffer.
    /// </summary>
    private static readonly Quaternion[] _cubeCamRotations = new[] {
        Quaternion.Euler(0, 90, 0),
        Quaternion.Euler(0, -90, 0),
        Quaternion.Euler(-90, 0, 0),
        Quaternion.Euler(90, 0, 0),
        Quaternion.identity,
        Quaternion.Euler(0, -180, 0)
    };

    /// <summary>
    /// Bit flags whose combined value, 0 to 7, directly indexes _cullKernelIdsByVariant.
    /// </summary>
    [Flags]
    private enum CullVariant
    {
        CutVolume = 1 << 0,
        PickRay = 1 << 1,
        PickHidden = 1 << 2
    }

    /// <summary>
    /// Collects the indices of all zone bounds that the camera planes don't fully exclude; bounds
    /// that are only partly inside still count as visible.
    /// </summary>
    [BurstCompile]
    private struct FrustumCullZones : IJob
    {
        private NativeArray<Bounds> _zoneBounds;
        private NativeArray<FrustumPlanes.PlanePacket4> _planePackets;
        private NativeList<int> _visibleZoneIndicies;

        /// <summary>
        /// Copies container handles into the job; since native containers refer to shared memory,
        /// the indices written in Execute land in the caller's list.
        /// </summary>
        public static FrustumCullZones Create(ref NativeList<int> visibleZoneIndicies, ref NativeArray<Bounds> zoneBounds, in NativeArray<FrustumPlanes.PlanePacket4> planePackets)
        {
            return new FrustumCullZones
            {
                _zoneBounds = zoneBounds,
                _planePackets = planePackets,
                _visibleZoneIndicies = visibleZoneIndicies
            };
        }

        public void Execute()
        {
            // The list is reused across frames, so it is emptied before the new visible set is
            // appended.
            _visibleZoneIndicies.Clear();

            for (int i = 0, iEnd = _zoneBounds.Length; i < iEnd; ++i)
            {
                var b = _zoneBounds[i];
                // Bounds and AABB both store a center and extents, so the conversion is a plain
                // field copy.
                var aabb = new AABB()
                {
                    Center = b.center,
                    Extents = b.extents
                };
                
                // Any result other than Out, that is fully inside or straddling a plane, keeps the
                // zone.
                if (FrustumPlanes.Intersect2(_planePackets, aabb) != FrustumPlanes.IntersectResult.Out)
                {
                    _visibleZoneIndicies.Add(i);
                }
            }
        }
    }
    
    /// <summary>
    /// For each visible zone, works out the cull kernel variant: PickRay when the zone's bounds
    /// meet the camera ray, CutVolume when the cut volume's bounds overlap it, and PickHidden
    /// whenever hidden picking is on, hit or miss.
    /// </summary>
    [BurstCompile]
    private struct CalcCullVariantForZone : IJob
    {
        private bool _pickHidden;
        private bool _haveCutVolume;
        private Ray _pickRay;
        private Bounds _cutVolumeBounds;
        
        private NativeArray<CullVariant> _cullVariants;
        private NativeArray<int> _visibleZoneIndices;
        private NativeArray<Bounds> _zoneBounds;

        /// <summary>
        /// cullVariants must be at least as long as visibleZoneIndices, while zoneBounds is indexed
        /// by zone index rather than by visible slot.
        /// </summary>
        public static CalcCullVariantForZone Create(bool pickHidden, in bool haveCutVolume, in Ray pickRay, in Bounds cutVolumeBounds,
            ref NativeArray<CullVariant> cullVariants, ref NativeArray<int> visibleZoneIndices, ref NativeArray<Bounds> zoneBounds)
        {
            return new CalcCullVariantForZone
            {
                _pickHidden = pickHidden,
                _haveCutVolume = haveCutVolume,
                _pickRay = pickRay,
                _cutVolumeBounds = cutVolumeBounds,
                _cullVariants = cullVariants,
                _visibleZoneIndices = visibleZoneIndices,
                _zoneBounds = zoneBounds
            };
        }
        
        public void Execute()
        {
            // Example: with pickHidden true, a ray hit and an overlapping cut volume, the flags
            // are PickHidden | PickRay = 6, then | CutVolume = 7, which selects the cut-volume,
            // pick-ray, pick-hidden kernel. With pickHidden false and a miss, the value stays 0.
            var noInclusionFlags = _pickHidden ? CullVariant.PickHidden : 0;
            var defaultFlags = noInclusionFlags | CullVariant.PickRay;
            
            var count = _visibleZoneIndices.Length;
            
            // Pick Ray Flags
            for (int i = 0; i < count; ++i)
            {
                var idx = _visibleZoneIndices[i];
                var boundsCopy = _zoneBounds.ElementReadOnlyRef(idx);
                // Writes every slot from 0 to count - 1, which is why the caller can resize the
                // output list with uninitialized memory.
                _cullVariants[i] = boundsCopy.IntersectRay(_pickRay) ? defaultFlags : noInclusionFlags;
            }
            
            // The second pass only ORs in CutVolume, leaving the pick flags from the first pass as
            // they are.
            if (_haveCutVolume)
            {
                for (int i = 0; i < count; ++i)
                {
                    var idx = _visibleZoneIndices[i];
                    var boundsCopy = _zoneBounds.ElementReadOnlyRef(idx);
                    ref var flags = ref _cullVariants.ElementRef(i);

                    flags = flags | (boundsCopy.Intersects(_cutVolumeBounds) ? CullVariant.CutVolume : 0);
                }
            }
        }
    }

    /// <summary>
    /// Creates the root object, registers with BouncePhysics, allocates the persistent native
    /// containers, fetches the compute shader and kernel ids, builds the variant-to-kernel table,
    /// looks up property ids, and binds the frustum packets buffer to every cull kernel. Transform,
    /// offset and indirect-args buffers are created later, by the render calls.
    /// </summary>
    public unsafe BoardPresentation()
    {
        var rootGo = new GameObject("Presenter Root");
        var t = rootGo.transform;
        
        t.position = Vector3.zero;
        t.rotation = Quaternion.identity;

        _root = t;

        _shaderStateManager = new DataModel.ShaderStateManager();

        BouncePhysics.RegisterAsOwner(this);

        // The lists start empty, with capacity only, so the first CullRenderCommonSetup sees a
        // counts length of 0 and takes its full rebuild branch whenever there is at least one
        // renderer.
        _renderingZoneBounds = new NativeList<Bounds>(ASSET_INSTANCE_COUNTS_CHUNK_SIZE, Allocator.Persistent);
        _visibleZoneIndicies = new NativeList<int>(ASSET_INSTANCE_COUNTS_CHUNK_SIZE, Allocator.Persistent);
        _visibleZoneCullVariants = new NativeList<CullVariant>(ASSET_INSTANCE_COUNTS_CHUNK_SIZE, Allocator.Persistent);
        _assetMeshRendererInstanceCounts = new NativeList<uint>(ASSET_INSTANCE_COUNTS_CHUNK_SIZE, Allocator.Persistent);
        _assetMeshRendererInstanceOffsets = new NativeList<uint>(ASSET_INSTANCE_COUNTS_CHUNK_SIZE, Allocator.Persistent);
        _visibleZones = new NativeHashSet<ulong>(ASSET_INSTANCE_COUNTS_CHUNK_SIZE, Allocator.Persistent);
        
        // Overwrites the static shader field and fills this instance's eight kernel ids.
        ZoneGpuState.InitComputeShader(
            out _presentComputeShader,
            out _cullTileKernelId,
            out _cullTileAndCutVolumeKernelId,
            out _cullTileAndPickRayKernelId,
            out _cullTileAndCutVolumeAndPickRayKernelId,
            out _cullTileAndPickRayPickHiddenKernelId,
            out _cullTileAndCutVolumeAndPickRayPickHiddenKernelId,
            out _cullToFaceKernelId,
            out _clearInstanceCountKernelId);
        
        // PickHidden changes the kernel only together with PickRay: the PickHidden-only and
        // CutVolume | PickHidden slots reuse the kernels of their counterparts without it.
        _cullKernelIdsByVariant[(int)(                                                                 0                                                                 )] = _cullTileKernelId;
        _cullKernelIdsByVariant[(int)(                                                   CullVariant.CutVolume                                    )] = _cullTileAndCutVolumeKernelId;
        _cullKernelIdsByVariant[(int)(                                     CullVariant.PickRay                                                     )] = _cullTileAndPickRayKernelId;
        _cullKernelIdsByVariant[(int)(                       CullVariant.CutVolume | CullVariant.PickRay                                           )] = _cullTileAndCutVolumeAndPickRayKernelId;
        _cullKernelIdsByVariant[(int)(                                                          CullVariant.PickHidden                                 )] = _cullTileKernelId;
        _cullKernelIdsByVariant[(int)(                          CullVariant.CutVolume           | CullVariant.PickHidden                                 )] = _cullTileAndCutVolumeKernelId;
        _cullKernelIdsByVariant[(int)(                            CullVariant.PickRay           | CullVariant.PickHidden                                 )] = _cullTileAndPickRayPickHiddenKernelId;
        _cullKernelIdsByVariant[(int)(           CullVariant.CutVolume | CullVariant.PickRay     | CullVariant.PickHidden                                 )] = _cullTileAndCutVolumeAndPickRayPickHiddenKernelId;
        
        // Shared Shader Properties
        _masterTransformBufferPropertyId = Shader.PropertyToID(MASTER_TRANSFORM_BUFFER_NAME);
        // These ids are static but reassigned in every constructor; each name has to match the
        // property name used by the compute shader and the draw shaders.
        _cutVolumeTransformBufferPropertyId = Shader.PropertyToID(CUT_VOLUME_TRANSFORM_BUFFER_NAME);
        _pickRayTransformBufferPropertyId = Shader.PropertyToID(PICK_RAY_TRANSFORM_BUFFER_NAME);
        _drawIndirectArgsBufferPropertyId = Shader.PropertyToID(DRAW_INDIRECT_ARGS_BUFFER_NAME);
        _cutVolumeIndirectArgsBufferPropertyId = Shader.PropertyToID(CUT_VOLUME_ARGS_BUFFER_NAME);
        _pickRayIndirectArgsBufferPropertyId = Shader.PropertyToID(PICK_RAY_ARGS_BUFFER_NAME);
        _assetMeshRendererOffsetBufferPropertyId = Shader.PropertyToID(ASSET_MESH_RENDERER_OFFSET_BUFFER_NAME);
        _shaderStateBufferPropertyId = Shader.PropertyToID(SHADER_STATE_BUFFER_NAME);
        
        // Uniforms
        _assetMeshRendererOffsetUniformPropertyId = Shader.PropertyToID(ASSET_MESH_RENDERER_OFFSET_UNIFORM_NAME);
        _cubeCullSectionSizeId = Shader.PropertyToID(CUBE_CULL_SECTION_SIZE_UNIFORM_NAME);
        _cameraPositionUniformPropertyId = Shader.PropertyToID(CAMERA_POSITION_UNIFORM_NAME);
        _packedCutVolumeAndPickArgsPropertyId = Shader.PropertyToID(PACKED_CUT_VOLUME_AND_PICK_ARGS);
        
        // Two PlanePacket4 entries hold up to eight planes, enough for a camera's six frustum
        // planes; the id stays local because this buffer is bound only here.
        var __frustumPacketsBufferPropertyId = Shader.PropertyToID(FRUSTUM_PACKETS_BUFFER_NAME);
        _frustumPacketsBuffer = new ComputeBuffer(
            2,
            sizeof(FrustumPlanes.PlanePacket4),
            ComputeBufferType.Structured);

        // The same buffer is bound once to all seven culling kernels; later calls only replace its
        // contents with SetData, so it never needs rebinding.
        _presentComputeShader.SetBuffer(_cullTileKernelId, __frustumPacketsBufferPropertyId, _frustumPacketsBuffer);
        _presentComputeShader.SetBuffer(_cullTileAndCutVolumeKernelId, __frustumPacketsBufferPropertyId, _frustumPacketsBuffer);
        _presentComputeShader.SetBuffer(_cullTileAndPickRayKernelId, __frustumPacketsBufferPropertyId, _frustumPacketsBuffer);
        _presentComputeShader.SetBuffer(_cullTileAndCutVolumeAndPickRayKernelId, __frustumPacketsBufferPropertyId, _frustumPacketsBuffer);
        _presentComputeShader.SetBuffer(_cullTileAndPickRayPickHiddenKernelId, __frustumPacketsBufferPropertyId, _frustumPacketsBuffer);
        _presentComputeShader.SetBuffer(_cullTileAndCutVolumeAndPickRayPickHiddenKernelId, __frustumPacketsBufferPropertyId, _frustumPacketsBuffer);
        _presentComputeShader.SetBuffer(_cullToFaceKernelId, __frustumPacketsBufferPropertyId, _frustumPacketsBuffer);
    }
    
    /// <summary>
    /// Releases everything the constructor and the render calls acquired. The compute buffers use
    /// ?. because they are created lazily by render calls and may not exist yet.
    /// </summary>
    public void Dispose()
    {
        BouncePhysics.UnregisterOwner(this);

        OnZoneHasPresented = null;

        _shaderStateManager.Dispose();
        
        // Each spawned presentation is disposed before the list is cleared.
        for (int i = 0, iEnd = _presentations.Count; i < iEnd; ++i)
        {
            _presentations[i].Dispose();
        }
        _presentations.Clear();

        _renderingZoneBounds.Dispose();
        _visibleZoneIndicies.Dispose();
        _visibleZoneCullVariants.Dispose();
        _visibleZones.Dispose();
        _assetMeshRendererInstanceCounts.Dispose();
        _assetMeshRendererInstanceOffsets.Dispose();
        
        _assetMeshRendererOffsetBuffer?.Dispose();
        _drawIndirectArgsBuffer?.Dispose();
        _cutVolumeIndirectArgsBuffer?.Dispose();
        _pickRayIndirectArgsBuffer?.Dispose();
        _frustumPacketsBuffer?.Dispose();
        _masterTransformBuffer?.Dispose();
        _cutVolumeTransformBuffer?.Dispose();
        _pickRayTransformBuffer?.Dispose();
        
        _sharedBatchRenderer?.Dispose();
    }

    /// <summary>
    /// The shared batch renderer is created on the first spawn and handed to every later
    /// presentation; the new presentation is tracked so Dispose can release it.
    /// </summary>
    public DataModel.IZonePresentation SpawnPresentation(
        DataModel.IPresentationOwner owner)
    {
        _sharedBatchRenderer ??= new SharedBatchRenderer();
        
        var p = ZonePresentation.Spawn(this, owner, _sharedBatchRenderer);
        _presentations.Add(p);
        return p;
    }

    /// <summary>
    /// Builds a slab from the copied data and hands it straight to the slab builder tool; nothing
    /// is kept here.
    /// </summary>
    public void SpawnCopied(DataModel.Copied copied)
    {
        var s = Slab.Spawn(copied);
        SlabBuilderBoardTool.SpawnSlab(s);
    }

    /// <summary>
    /// The loop runs exactly the starting count of times, while idx advances only for entries that
    /// stay, because RemoveAtSwapBack moves the last entry into slot idx. Example: with [A, B, C]
    /// where A finishes, C moves to slot 0 and is visited next, then B, so each is visited once.
    /// Presentations added during the loop wait for the next call.
    /// </summary>
    public DataModel.PresentUpdateResult Update()
    {
        var hasErrors = false;

        var updatingPresentationCount = _updatingPresentations.Count;

        var idx = 0;
        for (int vIdx = 0; vIdx < updatingPresentationCount; vIdx++)
        {
            var presentation = _updatingPresentations[ idx ];
                
            try
            {
                if ( presentation.Update() )
                {
                    _updatingPresentations.RemoveAtSwapBack(idx );
                }
                else
                {
                    ++idx;
                }
            }
            catch (Exception e)
            {
                // A throwing presentation stays in the list and is retried on the next call; the
                // error only changes the returned result to SomeFailed.
                Debug.LogWarning($"Caught Update Error: {e}");
                hasErrors = true;
                ++idx;
            }
        }

        if ( !hasErrors )
        {
            return DataModel.PresentUpdateResult.Success;
        }
        else
        {
            return DataModel.PresentUpdateResult.SomeFailed;
        }
    }

    public void RequestUpdates(DataModel.IZonePresentation presentation)
    {
        // IndexOf is a linear search, so a presentation is never queued twice.
        var existingIndex = _updatingPresentations.IndexOf(presentation );
            
        if ( existingIndex == -1 )
        {
            _updatingPresentations.Add(presentation );
        }
    }

    public bool ShouldUpdateRealtimeElements(ulong code)
    {
        // Reflects the latest CullAndRender: true only if the zone with this code was inside the
        // frustum and had instances.
        return _visibleZones.Contains(code);
    }

    public void NotifyOfZoneHavingPresented(DataModel.IZonePresentation zonePresentation)
    {
        OnZoneHasPresented?.Invoke(zonePresentation);
    }

    public void LateUpdate()
    {
        // Calls Sync on the shader state manager; the render calls read its GPU buffer through
        // GetGpuStateInternals each time they run.
        _shaderStateManager.Sync();
    }

    public void RegisterZoneForRendering(Bounds bounds, ulong code, ZonePresentation zonePresentation, ZoneGpuState zoneGpuState)
    {
        // Appends to both lists together so their indices stay aligned; duplicates aren't checked,
        // and nothing in this class removes a registered zone.
        _renderingZones.Add((code, zonePresentation, zoneGpuState));
        _renderingZoneBounds.Add(bounds);
    }

    /// <summary>
    /// Grows the three transform buffers, keeping them the same size. The requirement is twice the
    /// instance count, and growth happens once it reaches the current count, rounding up to whole
    /// chunks. Example: 10000 instances need 20000, ceil(20000 / 16384) = 2 chunks, so 32768
    /// entries; a later call with 10000 keeps them. Buffers never shrink, and replaced ones are
    /// rebound to the kernels below.
    /// </summary>
    private unsafe void MaybeUpdateBufferCapacity(
        int totalInstanceCount,
        // Re out so that it's clear we're replacing them
        ref ComputeBuffer masterTransformBuffer, ref ComputeBuffer cutVolumeTransformBuffer, ref ComputeBuffer pickRayTransformBuffer,
        ComputeShader presentComputeShader,
        int cullToFaceKernelId)
    {
        var requiredCount = totalInstanceCount * 2;
                    
        if (masterTransformBuffer == null || requiredCount >= masterTransformBuffer.count)
        {
            var newSize = (int)(math.ceil(requiredCount / (float)_bufferChunkInstanceCount) * _bufferChunkInstanceCount);
            
            masterTransformBuffer?.Dispose();
            masterTransformBuffer = new ComputeBuffer(
                newSize,
                sizeof(float4x4),
                ComputeBufferType.Structured
            );
            
            cutVolumeTransformBuffer?.Dispose();
            cutVolumeTransformBuffer = new ComputeBuffer(
                newSize,
                sizeof(float4x4),
                ComputeBufferType.Structured
            );
            
            pickRayTransformBuffer?.Dispose();
            pickRayTransformBuffer = new ComputeBuffer(
                newSize,
                sizeof(float4x4),
                ComputeBufferType.Structured
            );

            // Master transforms go to every cull kernel, while the cut-volume and pick-ray
            // transforms go only to the kernels whose variant includes that flag.
            presentComputeShader.SetBuffer(_cullTileKernelId, _masterTransformBufferPropertyId, masterTransformBuffer);
            presentComputeShader.SetBuffer(_cullTileAndCutVolumeKernelId, _masterTransformBufferPropertyId, masterTransformBuffer);
            presentComputeShader.SetBuffer(_cullTileAndPickRayKernelId, _masterTransformBufferPropertyId, masterTransformBuffer);
            presentComputeShader.SetBuffer(_cullTileAndCutVolumeAndPickRayKernelId, _masterTransformBufferPropertyId, masterTransformBuffer);
            presentComputeShader.SetBuffer(_cullTileAndPickRayPickHiddenKernelId, _masterTransformBufferPropertyId, masterTransformBuffer);
            presentComputeShader.SetBuffer(_cullTileAndCutVolumeAndPickRayPickHiddenKernelId, _masterTransformBufferPropertyId, masterTransformBuffer);
            presentComputeShader.SetBuffer(_cullTileAndCutVolumeKernelId, _cutVolumeTransformBufferPropertyId, cutVolumeTransformBuffer);
            presentComputeShader.SetBuffer(_cullTileAndCutVolumeAndPickRayKernelId, _cutVolumeTransformBufferPropertyId, cutVolumeTransformBuffer);
            presentComputeShader.SetBuffer(_cullTileAndCutVolumeAndPickRayPickHiddenKernelId, _cutVolumeTransformBufferPropertyId, cutVolumeTransformBuffer);
            presentComputeShader.SetBuffer(_cullTileAndPickRayKernelId, _pickRayTransformBufferPropertyId, pickRayTransformBuffer);
            presentComputeShader.SetBuffer(_cullTileAndPickRayPickHiddenKernelId, _pickRayTransformBufferPropertyId, pickRayTransformBuffer);
            presentComputeShader.SetBuffer(_cullTileAndCutVolumeAndPickRayKernelId, _pickRayTransformBufferPropertyId, pickRayTransformBuffer);
            presentComputeShader.SetBuffer(_cullTileAndCutVolumeAndPickRayPickHiddenKernelId, _pickRayTransformBufferPropertyId, pickRayTransformBuffer);
            presentComputeShader.SetBuffer(cullToFaceKernelId, _masterTransformBufferPropertyId, masterTransformBuffer);
        }
    }
    
    /// <summary>
    /// Renders zone occluders near capturePos into all six faces of a cubemap. A zone is kept when
    /// its ZoneBoundsWithOverlap meets a cube of side 2 * range around the capture point. Its
    /// instances are culled with the face kernel into six consecutive sections of the master
    /// buffer, and each face is then posed, drawn with a floor mesh and rendered on its own.
    /// </summary>
    public unsafe void CullAndRenderOccludersToCubemap(Camera camera, float3 capturePos, float range, RenderTexture renderTexture, Material material, Mesh floorMesh, Material floorMaterial,
        int layerId)
    {
        var meshRendererCount = PlaceableManager.AssetMeshRendererCount;
        // Six indirect-args entries per renderer, one for each face.
        var drawCount = meshRendererCount * 6;
        
        // Passing true forces CullRenderCommonSetup into its full rebuild branch on this call and
        // again on the next CullAndRender, since the two layouts differ.
        CullRenderCommonSetup(meshRendererCount, drawCount, true);
        
        // (Re)Allocate
        _shaderStateManager.GetGpuStateInternals(out var shaderStateBuffer);
        // Only the face kernel is dispatched in this path, so only it gets the shader state
        // buffer.
        _presentComputeShader.SetBuffer(_cullToFaceKernelId, _shaderStateBufferPropertyId, shaderStateBuffer);
        // The visible set here comes from a box overlap test instead of FrustumCullZones, and
        // _visibleZones is left unchanged.
        _visibleZoneIndicies.Clear();
            
        var totalInstanceCount = 0;
        // The counts are summed with +=, so they are zeroed first; the array is longer than
        // meshRendererCount here, and only the first meshRendererCount slots receive sums.
        var assetMeshRendererInstanceCounts = _assetMeshRendererInstanceCounts.AsArray();
            
        // Clear the instance counts
        assetMeshRendererInstanceCounts.MemClear(); // Fast clear

        var captureRangeDiameter = range * 2;
        
        // Example: range 5 gives a 10 x 10 x 10 box spanning capturePos plus or minus 5 on every
        // axis.
        var captureBounds = new Bounds((Vector3)capturePos, new Vector3(captureRangeDiameter, captureRangeDiameter, captureRangeDiameter));
        // Cull simple AABBs instead of Frustums/planes when capturing zone shadows
        for (int zidx = 0, zcount = _renderingZones.Count; zidx < zcount; zidx++)
        {
            var (_, zPresent, _) = _renderingZones[zidx];
            var zoneBounds = zPresent.ZoneBoundsWithOverlap;
            
            if (zoneBounds.Intersects(captureBounds))
            {
                _visibleZoneIndicies.Add(zidx);
                var meshRendererBatches = zPresent.TsBatches;
                for (int i = 0, iEnd = meshRendererBatches.Length; i < iEnd; i++)
                {
                    var batchInfo = meshRendererBatches[i];
                    totalInstanceCount += batchInfo.InstanceCount;
                    assetMeshRendererInstanceCounts[batchInfo.MeshRendererIndex] += batchInfo.InstanceCount;
                }
            }
        }
        
        if (totalInstanceCount > 0)
        {
            var totalRasterCount = totalInstanceCount * 6; // [ +X, -X, +Y, -Y, +Z, -Z ] == 6 rasters per cube
                
            // Asks for room for six copies of every instance; MaybeUpdateBufferCapacity doubles
            // that again.
            MaybeUpdateBufferCapacity(totalRasterCount, ref _masterTransformBuffer, ref _cutVolumeTransformBuffer, ref _pickRayTransformBuffer, _presentComputeShader, _cullToFaceKernelId);

            var assetMeshRendererInstanceOffsets = _assetMeshRendererInstanceOffsets.AsArray();
            // Offsets cover one face. Example: counts [3, 0, 2] give offsets [0, 3, 3] and a total
            // of 5; face k of renderer i then starts at offset[i] + k * 5, so renderer 2 on face 1
            // starts at 8.
            CountsToOffsets(assetMeshRendererInstanceCounts, assetMeshRendererInstanceOffsets, meshRendererCount);
            _assetMeshRendererOffsetBuffer.SetData(assetMeshRendererInstanceOffsets);
            
            // One clear-kernel group per 64 entries of the chunked args length; with 10 renderers,
            // 60 entries round up to 64, so one group.
            var kernelDispatches = _assetMeshRendererInstanceCounts.Length / ASSET_INSTANCE_COUNTS_CHUNK_SIZE;
            _presentComputeShader.Dispatch(_clearInstanceCountKernelId, kernelDispatches, 1, 1);
            _presentComputeShader.SetVector(_cameraPositionUniformPropertyId, new float4(capturePos, 1));

            {
                var visibleCount = _visibleZoneIndicies.Length;
                for (int vIdx = 0; vIdx < visibleCount; ++vIdx)
                {
                    var (_, _, gpuState) = _renderingZones[_visibleZoneIndicies[vIdx]];
                    // Zones whose GPU state reports no instances are not dispatched.
                    if (gpuState.MostRecentTotalInstanceCount != 0)
                    {
                        // The section size is the one-face total, matching the cubeFace *
                        // totalInstanceCount step used in the draw offsets below.
                        _presentComputeShader.SetInt(_cubeCullSectionSizeId, totalInstanceCount);
                        gpuState.Cull(_cullToFaceKernelId, _presentComputeShader);
                    }
                }
            }
            DebugCommon(meshRendererCount);
            var stride = sizeof(IndirectInstancingArgs);
            
            {
                for (var cubeFace = 0; cubeFace < 6; ++cubeFace)
                {
                    for (var amrIdx = 0; amrIdx < meshRendererCount; amrIdx++)
                    {
                        // The camera is posed for the face before the draws are queued; passing a
                        // camera to Graphics.DrawMeshInstancedIndirect only queues the draw, and
                        // RenderToCubemap below renders it.
                        camera.transform.SetPositionAndRotation(capturePos, _cubeCamRotations[cubeFace]);
    
                        if (assetMeshRendererInstanceCounts[amrIdx] == 0)
                        {
                            continue;
                        }

                        var assetMeshRenderer = PlaceableManager.GetAssetMeshRendererByIndex(amrIdx);
                        var mpb = _assetMeshRendererMpbs[amrIdx];
                        
                        // Set again before each draw because MaybeUpdateBufferCapacity may have
                        // replaced the buffer since the block was created.
                        mpb.SetBuffer(_masterTransformBufferPropertyId, _masterTransformBuffer);
                        
                        var offset = assetMeshRendererInstanceOffsets[amrIdx] + cubeFace * totalInstanceCount;
                        mpb.SetInt(_assetMeshRendererOffsetUniformPropertyId, (int)offset);
                        
                        // Uses each renderer's occluder mesh with the given material. The args
                        // offset of amrIdx * 6 + cubeFace entries matches the six-per-renderer
                        // layout written in CullRenderCommonSetup, and the 10000-unit bounds
                        // around the origin keep Unity's own bounds check from rejecting the call.
                        Graphics.DrawMeshInstancedIndirect(
                            assetMeshRenderer.OccluderMesh,
                            assetMeshRenderer.SubMeshIndex,
                            material,
                            new Bounds(Vector3.zero, new Vector3(10000, 10000, 10000)),
                            _drawIndirectArgsBuffer,
                            (amrIdx * 6 + cubeFace) * stride,
                            mpb,
                            ShadowCastingMode.Off,
                            false,
                            layerId,
                            camera,
                            LightProbeUsage.Off);
                    }

                    // The floor sits half a unit below y = 0 under the capture point and spans 4 *
                    // range on X and Z, so range 5 gives a 20 x 20 footprint.
                    var floorPos = new Vector3(capturePos.x, -0.5f, capturePos.z);
                    var floorScale = new Vector3(range * 4, 1f, range * 4);
                    Graphics.DrawMesh(
                        floorMesh, 
                        Matrix4x4.TRS(floorPos, Quaternion.identity, floorScale), 
                        floorMaterial,
                        layerId,
                        camera,
                        0,
                        null,
                        false,
                        false,
                        false);
                    
                    // The mask selects only the current face, so each face renders with its own
                    // pose and its own queued draws.
                    camera.RenderToCubemap(renderTexture, 1 << cubeFace);
                }
            }
            
            // Returning here skips the empty-face pass below.
            return;
        }

        // No instances near the capture point: each face is still rendered, with nothing queued by
        // this method.
        for (var cubeFace = 0; cubeFace < 6; ++cubeFace)
        {
            camera.RenderToCubemap(renderTexture, 1 << cubeFace);
        }
    }

    private void DebugCommon(int meshRendererCount)
    {
    }

    /// <summary>
    /// Renders all registered zones for one camera. In order, it sets up one args entry per
    /// renderer, binds the shader state buffer, uploads frustum planes, culls zones on the CPU,
    /// sums instance counts, and prepares pixel picking. It then either just clears the args or
    /// sizes buffers, computes offsets, picks a kernel variant per zone, dispatches culling, and
    /// queues the cut-volume, picking and main draws. Creature picking runs last whenever picking
    /// is set up.
    /// </summary>
    public unsafe void CullAndRender(Camera camera)
    {
        var meshRendererCount = PlaceableManager.AssetMeshRendererCount;
        
        CullRenderCommonSetup(meshRendererCount, meshRendererCount, false);

        // (Re)Allocate
        _shaderStateManager.GetGpuStateInternals(out var shaderStateBuffer); // Invalidated every frame 
        _presentComputeShader.SetBuffer(_cullTileKernelId, _shaderStateBufferPropertyId, shaderStateBuffer);
        _presentComputeShader.SetBuffer(_cullTileAndCutVolumeKernelId, _shaderStateBufferPropertyId, shaderStateBuffer);
        _presentComputeShader.SetBuffer(_cullTileAndPickRayKernelId, _shaderStateBufferPropertyId, shaderStateBuffer);
        _presentComputeShader.SetBuffer(_cullTileAndCutVolumeAndPickRayKernelId, _shaderStateBufferPropertyId, shaderStateBuffer);
        _presentComputeShader.SetBuffer(_cullTileAndPickRayPickHiddenKernelId, _shaderStateBufferPropertyId, shaderStateBuffer);
        _presentComputeShader.SetBuffer(_cullTileAndCutVolumeAndPickRayPickHiddenKernelId, _shaderStateBufferPropertyId, shaderStateBuffer);

        // The TempJob packets are disposed at the end of the using block, after both the GPU
        // upload and the culling job have used them.
        using (var planePackets = ZoneGpuState.GetPlanePacketsForCam(camera, _tmpCamPlanes, Allocator.TempJob))
        {
            _frustumPacketsBuffer.SetData(planePackets);
            
            
            // Zone culling per cam
            var zoneBounds = _renderingZoneBounds.AsArray();
            // Run executes the Burst job synchronously on this thread, so _visibleZoneIndicies is
            // complete when the next line runs.
            FrustumCullZones.Create(ref _visibleZoneIndicies, ref zoneBounds, planePackets).Run();
            
            // Rebuilt from scratch on each call for ShouldUpdateRealtimeElements.
            _visibleZones.Clear();
            var assetMeshRendererInstanceCounts = _assetMeshRendererInstanceCounts.AsArray();
            var totalInstanceCount = 0;
            assetMeshRendererInstanceCounts.MemClear(); // Fast clear

            {
                var visibleCount = _visibleZoneIndicies.Length;
                for (int vIdx = 0; vIdx < visibleCount; ++vIdx)
                {
                    var (code, zonePresentation, _) = _renderingZones[_visibleZoneIndicies[vIdx]];
                    var zoneTotalInstanceCount = 0;
                    var meshRendererBatches = zonePresentation.TsBatches;
                    for (int i = 0, iEnd = meshRendererBatches.Length; i < iEnd; i++)
                    {
                        var batchInfo = meshRendererBatches[i];
                        zoneTotalInstanceCount += batchInfo.InstanceCount;
                        assetMeshRendererInstanceCounts[batchInfo.MeshRendererIndex] += batchInfo.InstanceCount;
                    }

                    totalInstanceCount += zoneTotalInstanceCount;

                    // A visible but empty zone is left out, so it isn't reported for realtime
                    // updates.
                    if (zoneTotalInstanceCount != 0)
                    {
                        _visibleZones.Add(code);
                    }
                }
            }
            
            var cameraRay = CameraController.GetCameraRay();
            // Hidden objects are pickable in GM mode with the overlay enabled, or in builder mode.
            var pickHidden = (LocalClient.IsInGmMode && GmOverlayManager.IsEnabled) || BoardBuilder.InBuilderMode;

            var hasPixelPicking = PixelPickingManager.UpdateAndSetupForRender(camera, cameraRay, pickHidden,
                out var pickCommandBuffer, out var mat, out var matPropBlock);
            
            // With no instances, only the clear kernel runs and no zone draws are queued; creature
            // picking below still happens.
            if (totalInstanceCount == 0)
            {
                var kernelDispatches = _assetMeshRendererInstanceCounts.Length / ASSET_INSTANCE_COUNTS_CHUNK_SIZE;
                _presentComputeShader.Dispatch(_clearInstanceCountKernelId, kernelDispatches, 1, 1);
            }
            else
            {
                // Single-view path: capacity is requested for the plain total, which is doubled
                // inside MaybeUpdateBufferCapacity.
                MaybeUpdateBufferCapacity(totalInstanceCount, ref _masterTransformBuffer, ref _cutVolumeTransformBuffer, ref _pickRayTransformBuffer, _presentComputeShader, _cullToFaceKernelId);

                var assetMeshRendererInstanceOffsets = _assetMeshRendererInstanceOffsets.AsArray();
                // Each renderer gets a contiguous range of the transform buffer; for example,
                // counts [3, 0, 2] become offsets [0, 3, 3].
                CountsToOffsets(assetMeshRendererInstanceCounts, assetMeshRendererInstanceOffsets, meshRendererCount);
                _assetMeshRendererOffsetBuffer.SetData(assetMeshRendererInstanceOffsets);
                
                var kernelDispatches = _assetMeshRendererInstanceCounts.Length / ASSET_INSTANCE_COUNTS_CHUNK_SIZE;
                _presentComputeShader.Dispatch(_clearInstanceCountKernelId, kernelDispatches, 1, 1);
                
                // Per-frame agnostic CutVolume Variables
                var haveCutVolume = CameraController.TryGetCutVolume(out var cutVolume, out var cutVolumeBounds);
                // CutVolume flags need the cut volume to exist and be Active, whereas the cut-cap
                // pass further down only needs it to exist.
                var cutVolumeIsActive = haveCutVolume && cutVolume.Active;
                
                // Packed cut volume min/max and pick ray origin/inverse direction
                var packedCutVolumeAndPickRayMatrix = new Matrix4x4(
                    cutVolumeBounds.min, cutVolumeBounds.max, cameraRay.origin, new float4(1f / (float3)cameraRay.direction, 0));
                
                // Resized to the visible count without clearing, because CalcCullVariantForZone
                // writes every slot.
                _visibleZoneCullVariants.Resize(_visibleZoneIndicies.Length, NativeArrayOptions.UninitializedMemory);
                var cullVariants = _visibleZoneCullVariants.AsArray();
                var visibleZoneIndices = _visibleZoneIndicies.AsArray();
                // The flags use cutVolumeIsActive, so an inactive cut volume never adds CutVolume.
                CalcCullVariantForZone.Create(pickHidden, in cutVolumeIsActive, in cameraRay, in cutVolumeBounds, ref cullVariants, ref visibleZoneIndices, ref zoneBounds).Run();

                // Transposed so the four packed vectors become the rows of the uploaded matrix.
                _presentComputeShader.SetMatrix(_packedCutVolumeAndPickArgsPropertyId, packedCutVolumeAndPickRayMatrix.transpose);
                
                // ComputeShader - cull visible zones per zone
                {
                    var visibleCount = _visibleZoneIndicies.Length;
                    for (int vIdx = 0; vIdx < visibleCount; ++vIdx)
                    {
                        var (_, _, gpuState) = _renderingZones[_visibleZoneIndicies[vIdx]];
                        if (gpuState.MostRecentTotalInstanceCount != 0)
                        {
                            // Variant slot vIdx lines up with _visibleZoneIndicies[vIdx], and its
                            // value 0 to 7 picks one of the eight kernel ids.
                            var cullVariant = _visibleZoneCullVariants[vIdx];
                            Bounce.BDebug.AssertHard((int)cullVariant >= 0 && (int)cullVariant < _cullKernelIdsByVariant.Length,
                                "Invalid cull variant {0}", cullVariant);
                            gpuState.Cull(_cullKernelIdsByVariant[(int)cullVariant], _presentComputeShader);
                        }
                    }
                }

                DebugCommon(meshRendererCount);
                
                var argsStreamOffsetStride = sizeof(IndirectInstancingArgs);
                
                // Runs when a cut volume exists and its setup hands back a command buffer. It
                // queues one draw per renderer with instances, using the cut-volume args and
                // transforms and the cut cap material, then calls TearDownAfterUpdate.
                if (haveCutVolume && cutVolume.UpdateAndSetupForRender(camera, out var cutVolumeCommandBuffer))
                {
                    for (int amIdx = 0; amIdx < meshRendererCount; ++amIdx)
                    {
                        if (assetMeshRendererInstanceCounts[amIdx] == 0)
                        {
                            continue;
                        }

                        var assetMeshRenderer = PlaceableManager.GetAssetMeshRendererByIndex(amIdx);
                        var offset = assetMeshRendererInstanceOffsets[amIdx];
                        
                        // Inside this command buffer, the master transform property is pointed
                        // globally at the cut-volume transform buffer, so the same shader property
                        // reads the cut-volume output.
                        cutVolumeCommandBuffer.SetGlobalBuffer(_masterTransformBufferPropertyId, _cutVolumeTransformBuffer);
                        cutVolumeCommandBuffer.SetGlobalInt(_assetMeshRendererOffsetUniformPropertyId, (int)offset);
                        
                        cutVolumeCommandBuffer.DrawMeshInstancedIndirect(
                                assetMeshRenderer.Mesh,
                                assetMeshRenderer.SubMeshIndex,
                                cutVolume.CutCapMaterial,
                                -1,
                                _cutVolumeIndirectArgsBuffer,
                                amIdx * argsStreamOffsetStride);
                    }

                    cutVolume.TearDownAfterUpdate();
                }

                // Same pattern for pixel picking: draws from the pick-ray transforms and args go
                // into the picking command buffer.
                if (hasPixelPicking)
                {
                    for (int amIdx = 0; amIdx < meshRendererCount; ++amIdx)
                    {
                        if (assetMeshRendererInstanceCounts[amIdx] == 0)
                        {
                            continue;
                        }

                        var assetMeshRenderer = PlaceableManager.GetAssetMeshRendererByIndex(amIdx);
                        var offset = assetMeshRendererInstanceOffsets[amIdx];
                        
                        pickCommandBuffer.SetGlobalBuffer(_masterTransformBufferPropertyId, _pickRayTransformBuffer);
                        pickCommandBuffer.SetGlobalInt(_assetMeshRendererOffsetUniformPropertyId, (int)offset);

                        pickCommandBuffer.DrawMeshInstancedIndirect(
                                assetMeshRenderer.Mesh,
                                assetMeshRenderer.SubMeshIndex,
                                matPropBlock,
                                -1,
                                _pickRayIndirectArgsBuffer,
                                amIdx * argsStreamOffsetStride);
                    }
                }
                
                // Main pass: one indirect draw per renderer with instances, with shadow casting
                // off, shadow receiving on, the renderer's own layer and blended light probes.
                for (int amIdx = 0; amIdx < meshRendererCount; ++amIdx)
                {
                    if (assetMeshRendererInstanceCounts[amIdx] == 0)
                    {
                        continue;
                    }

                    var assetMeshRenderer = PlaceableManager.GetAssetMeshRendererByIndex(amIdx);
                    var mpb = _assetMeshRendererMpbs[amIdx];
                    var offset = assetMeshRendererInstanceOffsets[amIdx];
                    
                    // Set before each draw since MaybeUpdateBufferCapacity may have replaced the
                    // master buffer after the block was created.
                    mpb.SetBuffer(_masterTransformBufferPropertyId, _masterTransformBuffer);
                    mpb.SetInt(_assetMeshRendererOffsetUniformPropertyId, (int)offset);

                    Graphics.DrawMeshInstancedIndirect(
                        assetMeshRenderer.Mesh,
                        assetMeshRenderer.SubMeshIndex,
                        assetMeshRenderer.Material,
                        new Bounds(Vector3.zero, new Vector3(10000, 10000, 10000)),
                        _drawIndirectArgsBuffer,
                        amIdx * argsStreamOffsetStride,
                        mpb,
                        ShadowCastingMode.Off,
                        true,
                        assetMeshRenderer.Layer,
                        camera,
                        LightProbeUsage.BlendProbes
                    );
                }
            }

            if (hasPixelPicking)
            {
                // Creatures are drawn into the picking command buffer even when there were no zone
                // instances, then picking is torn down with the same ray.
                var creaturePickingVisitor = new CreaturePickingVisitor( 
                    cameraRay,
                    mat,
                    pickCommandBuffer,
                    pickHidden);

                CreaturePresenter.VisitAllCreatures(creaturePickingVisitor);

                PixelPickingManager.TearDownAfterUpdate(cameraRay);
            }
        }
    }

    /// <summary>
    /// Draws a creature's pickable renderers into the picking command buffer when their bounds meet
    /// the ray and their GameObject is active. Unloaded creatures are skipped, and so are hidden
    /// ones unless hidden picking is on. Model renderers are checked for every creature; flying
    /// creatures add their indicator renderers and the rest their base renderers.
    /// </summary>
    private readonly struct CreaturePickingVisitor : ICreatureAssetVisitor
    {
        private readonly bool _pickHidden;
        private readonly Ray _ray;
        private readonly Material _material;
        private readonly CommandBuffer _pickCommandBuffer;

        public CreaturePickingVisitor(Ray ray, Material material, CommandBuffer commandBuffer, bool pickHidden)
        {
            _pickHidden = pickHidden;
            _ray = ray;
            _material = material;
            _pickCommandBuffer = commandBuffer;
        }
        
        public void Visit(CreatureBoardAsset creature)
        {
            if ( creature.HasLoaded && (_pickHidden || creature.IsVisible ) )
            {
                // Returns a backing array plus a count, and only the first count entries are read.
                var ca = creature.PickableModelRenderers.GetBufferUnsafe(out var count);
                    
                for (var j = 0; j < count; j++)
                {
                    var pr = ca[ j ];
                        
                    if ( pr.bounds.IntersectRay(_ray) && pr.gameObject.activeSelf ) // Need ray verification for when models are moving
                    {
                        _pickCommandBuffer.DrawRenderer(pr, _material);
                    }
                }
                    
                if ( creature.IsFlying )
                {
                    // Indicator renderers come as a plain array, so its Length is the count.
                    ca = creature.PickableIndicatorRenderers;
                    count = ca.Length;
                        
                    for (var j = 0; j < count; j++)
                    {
                        var pr = ca[ j ];
                            
                        if ( pr.bounds.IntersectRay(_ray) && pr.gameObject.activeSelf ) // Need ray verification for when models are moving
                        {
                            _pickCommandBuffer.DrawRenderer(pr, _material);
                        }
                    }
                }
                else
                {
                    ca = creature.PickableBaseRenderers.GetBufferUnsafe(out count);
                        
                    for (var j = 0; j < count; j++)
                    {
                        var pr = ca[ j ];

                        if ( pr.bounds.IntersectRay(_ray) && pr.gameObject.activeSelf ) // Need ray verification for when models are moving
                        {
                            _pickCommandBuffer.DrawRenderer(pr, _material);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Prepares the args buffers, offset buffer, native count arrays and property blocks for
    /// meshRendererCount renderers and drawCount args entries. It fully rebuilds when the counts
    /// array is shorter than the renderer count, when setting up for the cube, or when the previous
    /// setup was for the cube. Otherwise, if only the renderer count changed, it writes just the
    /// new renderers' entries; with no change, it only tops up the property blocks.
    /// </summary>
    private unsafe void CullRenderCommonSetup(int meshRendererCount, int drawCount, bool setupForCube)
    {
        // We can just compare the count of the asset mesh renderers - if we get more since last render, we need to recapacitize everything
        if (_assetMeshRendererInstanceCounts.Length < meshRendererCount | setupForCube || _lastSetupForCube)
        {
            // Capacitize buffers according to chunks
            var chunkedCount = (int)(math.ceil(drawCount / (float)ASSET_INSTANCE_COUNTS_CHUNK_SIZE) * ASSET_INSTANCE_COUNTS_CHUNK_SIZE);
            
            // Buffers are replaced only when the chunked size differs, which can also shrink them
            // when switching from the cube layout back to one entry per renderer.
            if (_drawIndirectArgsBuffer == null || _drawIndirectArgsBuffer.count != chunkedCount)
            {
                _drawIndirectArgsBuffer?.Dispose();
                _cutVolumeIndirectArgsBuffer?.Dispose();
                _pickRayIndirectArgsBuffer?.Dispose();
                _assetMeshRendererOffsetBuffer?.Dispose();

                // The native arrays take the same chunked length; their new contents are
                // uninitialized, but every render call clears the counts before summing.
                _assetMeshRendererInstanceCounts.ResizeUninitialized(chunkedCount);
                _assetMeshRendererInstanceOffsets.ResizeUninitialized(chunkedCount);

                _drawIndirectArgsBuffer = new ComputeBuffer(
                        chunkedCount,
                        sizeof(IndirectInstancingArgs),
                        ComputeBufferType.IndirectArguments);

                _cutVolumeIndirectArgsBuffer = new ComputeBuffer(
                        chunkedCount,
                        sizeof(IndirectInstancingArgs),
                        ComputeBufferType.IndirectArguments);

                _pickRayIndirectArgsBuffer = new ComputeBuffer(
                        chunkedCount,
                        sizeof(IndirectInstancingArgs),
                        ComputeBufferType.IndirectArguments);
                
                _assetMeshRendererOffsetBuffer = new ComputeBuffer(
                    chunkedCount,
                    sizeof(uint),
                    ComputeBufferType.Structured);
            }

            // A cleared temp array of exactly drawCount args; uploading it writes the first
            // drawCount entries of each buffer.
            using (var indirectDrawArgsArray = new NativeArray<IndirectInstancingArgs>(drawCount, Allocator.Temp,
                       NativeArrayOptions.ClearMemory))
            {
                // We need to fill out the draws per mesh renderer

                if (setupForCube)
                {
                    // Cube layout: renderer i owns entries i * 6 through i * 6 + 5, one per face,
                    // matching the draw offset used in the cubemap path.
                    var d = 0;
                    for (var i = 0; i < meshRendererCount; i++)
                    {
                        var assetMeshRenderer = PlaceableManager.GetAssetMeshRendererByIndex(i);
                        for (int k = 0; k < 6; ++k) // One for each cube face
                        {
                            indirectDrawArgsArray[d] = IndirectInstancingArgs.Create(assetMeshRenderer);
                            d++;
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < meshRendererCount; i++)
                    {
                        var assetMeshRenderer = PlaceableManager.GetAssetMeshRendererByIndex(i);
                        indirectDrawArgsArray[i] = IndirectInstancingArgs.Create(assetMeshRenderer);
                    }
                }

                // All three args buffers start from the same per-renderer arguments.
                _drawIndirectArgsBuffer.SetData(indirectDrawArgsArray);
                _cutVolumeIndirectArgsBuffer.SetData(indirectDrawArgsArray);
                _pickRayIndirectArgsBuffer.SetData(indirectDrawArgsArray);
            }

            // Recorded so the next call can detect a layout switch or a change in renderer count.
            _lastMeshRendererCount = meshRendererCount;
            _lastSetupForCube = setupForCube;
            
            // Bindings are redone on every full rebuild because the buffers may have been replaced
            // above.
            _presentComputeShader.SetBuffer(_clearInstanceCountKernelId, _drawIndirectArgsBufferPropertyId, _drawIndirectArgsBuffer);
            _presentComputeShader.SetBuffer(_clearInstanceCountKernelId, _cutVolumeIndirectArgsBufferPropertyId, _cutVolumeIndirectArgsBuffer);
            _presentComputeShader.SetBuffer(_clearInstanceCountKernelId, _pickRayIndirectArgsBufferPropertyId, _pickRayIndirectArgsBuffer);
            
            var sids = stackalloc int[]
            {
                _cullTileKernelId,
                _cullTileAndCutVolumeKernelId,
                _cullTileAndPickRayKernelId,
                _cullTileAndCutVolumeAndPickRayKernelId,
                _cullTileAndPickRayPickHiddenKernelId,
                _cullTileAndCutVolumeAndPickRayPickHiddenKernelId
            };

            // All of the cull to tile kernels need these
            for (var i = 0; i < 6; ++i)
            {
                // Every tile kernel gets all three args buffers and the offset buffer, whatever
                // its variant.
                var sid = sids[i];
                _presentComputeShader.SetBuffer(sid, _drawIndirectArgsBufferPropertyId, _drawIndirectArgsBuffer);
                _presentComputeShader.SetBuffer(sid, _cutVolumeIndirectArgsBufferPropertyId, _cutVolumeIndirectArgsBuffer);
                _presentComputeShader.SetBuffer(sid, _pickRayIndirectArgsBufferPropertyId, _pickRayIndirectArgsBuffer);
                _presentComputeShader.SetBuffer(sid, _assetMeshRendererOffsetBufferPropertyId,_assetMeshRendererOffsetBuffer);
            }

            // This uses the same indirect draw currently
            _presentComputeShader.SetBuffer(_cullToFaceKernelId, _drawIndirectArgsBufferPropertyId, _drawIndirectArgsBuffer);
            _presentComputeShader.SetBuffer(_cullToFaceKernelId, _assetMeshRendererOffsetBufferPropertyId,_assetMeshRendererOffsetBuffer);
        }
        else if ( _lastMeshRendererCount != meshRendererCount)
        {
            // Reaching here means the renderer count changed without a rebuild, so the arrays
            // already hold at least meshRendererCount entries. Example: with last 5 and now 8,
            // three new args entries are written at positions 5, 6 and 7 of each buffer, and the
            // earlier entries stay as they were.
            var newMeshRendererCount = meshRendererCount - _lastMeshRendererCount;
            using (var newIndirectDrawArgsArray = new NativeArray<IndirectInstancingArgs>(newMeshRendererCount, Allocator.Temp, NativeArrayOptions.ClearMemory))
            {
                for (var i = 0; i < newMeshRendererCount; i++)
                {
                    var assetMeshRenderer = PlaceableManager.GetAssetMeshRendererByIndex(_lastMeshRendererCount + i);
                    newIndirectDrawArgsArray[i] = IndirectInstancingArgs.Create(assetMeshRenderer);
                }

                // We just rewrite the end segment to accommodate the new renderers
                _drawIndirectArgsBuffer.SetData(newIndirectDrawArgsArray, 0, _lastMeshRendererCount,newMeshRendererCount);
                _cutVolumeIndirectArgsBuffer.SetData(newIndirectDrawArgsArray, 0, _lastMeshRendererCount,newMeshRendererCount);
                _pickRayIndirectArgsBuffer.SetData(newIndirectDrawArgsArray, 0, _lastMeshRendererCount,newMeshRendererCount);
            }
            
            _lastMeshRendererCount = meshRendererCount;
            _lastSetupForCube = setupForCube;
        }


        // Nothing is removed, so we don't need to regenerate the whole thing
        while (_assetMeshRendererMpbs.Count < meshRendererCount)
        {
            // Blocks are only ever added. On the first call the transform buffers don't exist yet,
            // since MaybeUpdateBufferCapacity runs after this, which is one reason the draw loops
            // set the master buffer again before each draw.
            var mpb = new MaterialPropertyBlock();
            mpb.SetBuffer(_masterTransformBufferPropertyId, _masterTransformBuffer);
            mpb.SetBuffer(_cutVolumeTransformBufferPropertyId, _cutVolumeTransformBuffer);
            mpb.SetBuffer(_pickRayTransformBufferPropertyId, _pickRayTransformBuffer);
            _assetMeshRendererMpbs.Add(mpb);
        }
    }

    /// <summary>
    /// Turns counts into an exclusive prefix sum. All of counts is copied first, then only the
    /// first len entries are converted: counts [3, 0, 2] with len 3 give [0, 3, 3]. Entries past
    /// len keep their copied count values, and CopyFrom needs both arrays to have the same length.
    /// </summary>
    private static void CountsToOffsets(NativeArray<uint> counts, NativeArray<uint> dstOffsets, int len)
    {
        dstOffsets.CopyFrom(counts); // Clone counts to offsets
            
        var currentOffset = 0U;
        for (var i = 0; i < len; ++i)
        {
            var copiedOffset = currentOffset;
            currentOffset += dstOffsets[i];
            dstOffsets[i] = copiedOffset;
        }
    }
}
