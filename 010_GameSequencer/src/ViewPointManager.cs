/*
 * Renders occluder cubemaps from creature view positions and hands them out through versioned
 * handles. RequestViewMap queues a creature and its current capture position. Each RunUpdateStep
 * first prunes the active set, then renders at most one queued request into a pooled ViewMap and
 * reports its ViewMapRef to CreatureManager. ViewMaps are reference counted: the active set holds
 * one reference and each TakeViewMap caller adds another, and the last release either pools the
 * map or frees its texture.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Bounce;
using Bounce.Singletons;
using DataModel;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

using static Bounce.BDebug;
using static Bounce.ManagedCollections.ManagedCollectionExtensions;

public class ViewPointManager : SimpleSingletonBehaviour<ViewPointManager>
{
    /// <summary>
    /// Handle to an active-set slot. Id is the slot index and Version is the slot's version when
    /// the map was added. ViewPosition copies the capture position so callers can test it without
    /// looking up the map.
    /// </summary>
    public readonly struct ViewMapRef
    {
        public readonly int Id;
        public readonly int Version;
        public readonly float3 ViewPosition;

        public ViewMapRef(int id, int version, float3 viewPos)
        {
            Id = id;
            Version = version;
            ViewPosition = viewPos;
        }
    }

    /// <summary>
    /// Pooled capture target, plus the metadata used to judge whether it is stale; its ref count
    /// decides when it goes back to the pool or is freed.
    /// </summary>
    public class ViewMap
    {
        public readonly RenderTexture Cubemap;

        public float3 ViewPosition { get; private set; }
        public int BoardStateWhenTaken { get; private set; }
        public float Time { get; private set; }
        public CreatureGuid CreatureId { get; private set; }

        int _refCount;

        bool _disposed;

        /// <summary>
        /// Set when Dispose is called while references remain, so the last ReleaseReference frees
        /// the texture instead of pooling it.
        /// </summary>
        bool _disposeOnRelease;

        internal ViewMap()
        {
            Cubemap = new RenderTexture(VIEW_POINT_RESOLUTION, VIEW_POINT_RESOLUTION, 24,
                GraphicsFormat.R32G32_SFloat, 0)
            {
                useMipMap = false,
                autoGenerateMips = false,
                useDynamicScale = false,
                dimension = TextureDimension.Cube,
                filterMode = FilterMode.Point,
                bindTextureMS = false,
                antiAliasing = 1,
            };

            AssertHard(Cubemap.sRGB == false, "Cubemap.sRGB == true");
        }

        public void Reset(float3 viewPosition, Board board, float time, CreatureGuid creatureId)
        {
            // Only an unreferenced map may be reused, because anyone still holding a reference
            // would otherwise see the new contents.
            AssertHard(_refCount == 0, "Attempted to reset ViewMap when ref-count was not zero");

            ViewPosition = viewPosition;
            BoardStateWhenTaken = board.SyncworthyGameEventsCounter;
            Time = time;
            CreatureId = creatureId;
        }

        internal void TakeReferenceInternal()
        {
            Interlocked.Increment(ref _refCount);
        }

        public void ReleaseReference()
        {
            // When the count reaches zero, the map is disposed if it was flagged or if the pool
            // already holds DESIRED_MAX_COUNT (16) maps; otherwise it goes back to the pool for
            // GetViewMap.
            if (Interlocked.Decrement(ref _refCount) == 0)
            {
                if (_disposeOnRelease || _viewMapPool.Count >= DESIRED_MAX_COUNT)
                {
                    Dispose();
                    return;
                }

                _viewMapPool.Add(this);
            }
        }

        public void Dispose()
        {
            AssertHard(!_disposed);

            // With references outstanding, the texture is kept and only flagged; ReleaseReference
            // calls Dispose again at zero, and then this branch runs.
            if (_refCount == 0)
            {
                _disposed = true;

                Cubemap.Release();
                return;
            }

            _disposeOnRelease = true;
        }
    }

    public const float VIEW_POINT_CAPTURE_RANGE = 30;
    private const float NEAR_CLIP_DISTANCE = 0.1f;
    private const int VIEW_POINT_RESOLUTION = 512;
    private const int COLLATE_BUFFER_SIZE = 1048576;
    private const float VIEWMAP_EXPIRY_TIME_DEFAULT = 120;     //in seconds
    private const int DESIRED_MAX_COUNT = 16;

    static int _viewMapIndexToInspect;
    
    private static readonly Queue<(CreatureGuid requester, float3 position)> _toPopulate
        = new Queue<(CreatureGuid requester, float3 position)>();
    private static readonly List<ViewMap> _viewMapPool = new List<ViewMap>();

    /// <summary>The layer ID to use for occluder/geometry, gameview camera,
    /// and custom view-point camera.</summary>
    private const int OCCLUDER_LAYER_ID = 7;

    private static readonly List<ViewMap> _activeSet = new List<ViewMap>(DESIRED_MAX_COUNT);
    private static readonly List<int> _activeSetVersions = new List<int>(DESIRED_MAX_COUNT);
    private static readonly List<int> _activeSetHoles = new List<int>(DESIRED_MAX_COUNT);

    public Camera CaptureCamera;
    public Shader TilePropOccluderShader;
    public Shader StandardOccluderShader;

    private Mesh _dummyFloorMesh;
    private Material _tilePropOccluderMaterial;
    private Material _standardOccluderMaterial;

    protected override void OnSetupInternals()
    {
        AssertHard(UnityContext.IsPlaying);
        CaptureCamera.nearClipPlane = NEAR_CLIP_DISTANCE;
        CaptureCamera.farClipPlane = VIEW_POINT_CAPTURE_RANGE;
        // A square aspect with a 90-degree field of view covers each cube face exactly, and the
        // far plane matches the capture range.
        CaptureCamera.aspect = 1;
        CaptureCamera.fieldOfView = 90;
        CaptureCamera.gameObject.SetActive(false);
        CaptureCamera.renderingPath = RenderingPath.Forward;
        CaptureCamera.depthTextureMode = DepthTextureMode.None;
        CaptureCamera.clearFlags = CameraClearFlags.SolidColor;
        // Texels that no occluder covers are cleared with the capture range (30) in the red
        // channel.
        CaptureCamera.backgroundColor = new Color(VIEW_POINT_CAPTURE_RANGE, 0, 0, 0);
        CaptureCamera.allowHDR = true;
        CaptureCamera.cullingMask = 1 << OCCLUDER_LAYER_ID;

        // Only the cube primitive's shared mesh is used; the object stays inactive and hidden from
        // the hierarchy.
        var dummyFloor = GameObject.CreatePrimitive(PrimitiveType.Cube);
        dummyFloor.SetActive(false);
        dummyFloor.hideFlags = HideFlags.HideInHierarchy;
        dummyFloor.transform.SetParent(transform);

        _dummyFloorMesh = dummyFloor.GetComponent<MeshFilter>().sharedMesh;
        _standardOccluderMaterial = new Material(StandardOccluderShader);
        _tilePropOccluderMaterial = new Material(TilePropOccluderShader) { enableInstancing = true };
    }

    protected override void OnInstanceSetup()
    {
        BoardSessionManager.OnCurrentBoardChanged -= OnCurrentBoardChanged;
        BoardSessionManager.OnCurrentBoardChanged += OnCurrentBoardChanged;

    }

    protected override void OnInstanceDestroy()
    {
        BoardSessionManager.OnCurrentBoardChanged -= OnCurrentBoardChanged;
        _toPopulate.Clear();
        var fromPool = _viewMapPool;
        int count = fromPool.Count;
        for (int i = 0; i < count; i++)
        {
            fromPool[i].Dispose();
        }

        fromPool.Clear();
    }

    /// <summary>
    /// Unloading the board drops queued capture requests. The active set is left alone, and
    /// UpdateActiveSet returns early while no board is loaded.
    /// </summary>
    private static void OnCurrentBoardChanged()
    {
        if (BoardSessionManager.Board == null)
        {
            _toPopulate.Clear();
        }
    }

    public static void RequestViewMap(CreatureGuid requester)
    {
        // The position is read at request time, so the capture reflects where the creature stood
        // when asked. Creatures without a capture position are ignored, and repeat requests are
        // not merged.
        if (CreatureManager.TryGetViewCapturePosition(requester, out var viewCapturePosition))
        {
            _toPopulate.Enqueue((requester, viewCapturePosition));
        }
    }

    public void RunUpdateStep()
    {
        UpdateActiveSet();
        UpdateCaptureQueue();
    }

    private void RenderToCubemap(RenderTexture cubemap, float3 capturePos)
    {
        // Shadows are switched off for the occluder render, and the previous shadow distance is
        // restored afterwards.
        float cachedShadowDist = QualitySettings.shadowDistance;
        SharedBatchRenderer.SetBatchShadowRenderingState(false);
        QualitySettings.shadowDistance = 0;
        BoardSessionManager.BoardPresentation.CullAndRenderOccludersToCubemap(
            CaptureCamera, capturePos, VIEW_POINT_CAPTURE_RANGE,
            cubemap,
            _tilePropOccluderMaterial,
            _dummyFloorMesh, _standardOccluderMaterial,
            OCCLUDER_LAYER_ID);
        QualitySettings.shadowDistance = cachedShadowDist;
        SharedBatchRenderer.SetBatchShadowRenderingState(true);
    }

    private static (ViewMap, ViewMapRef) GetViewMap(float3 viewPosition, Board board, CreatureGuid creatureId)
    {
        // Reuses the most recently pooled map when there is one; a new map allocates a 512x512
        // float cubemap.
        var viewMap = _viewMapPool.Count == 0 ? new ViewMap() : _viewMapPool.PopLast();

        viewMap.Reset(viewPosition, board, UnityEngine.Time.time, creatureId);

        return (viewMap, AddToActiveSet(viewMap));
    }

    private static ViewMapRef AddToActiveSet(ViewMap viewMap)
    {
        ViewMapRef viewMapRef;

        if (_activeSetHoles.Count != 0)
        {
            var index = _activeSetHoles.PopLast();
            // Reusing a hole bumps that slot's version, so refs handed out for the previous
            // occupant fail ViewMapRefStillValid. For example, slot 3 at version 1 is freed and
            // refilled, becoming version 2, and a ref (3, 1) is now stale.
            var newVersion = ++_activeSetVersions[index];

            viewMapRef = new ViewMapRef(index, newVersion, viewMap.ViewPosition);
            _activeSet[index] = viewMap;
        }
        else
        {
            var index = _activeSet.Count;
            const int start_version = 1;

            viewMapRef = new ViewMapRef(index, start_version, viewMap.ViewPosition);

            _activeSet.Add(viewMap);
            _activeSetVersions.Add(start_version);
        }

        return viewMapRef;
    }

    public static ViewMap TakeViewMap(ViewMapRef viewMapRef)
    {
        // Looks up the map by Id alone; the caller gets a new reference and must balance it with
        // ReleaseReference.
        var viewMap = _activeSet[viewMapRef.Id];
        viewMap.TakeReferenceInternal();
        return viewMap;
    }

    private void UpdateCaptureQueue()
    {
        if (_toPopulate.Count > 0)
        {
            var (creatureId, capturePos) = _toPopulate.Dequeue();

            var (viewMap, viewMapRef) = GetViewMap(capturePos, BoardSessionManager.Board, creatureId);
            RenderToCubemap(viewMap.Cubemap, capturePos);
            // This reference belongs to the active set and is released when UpdateActiveSet evicts
            // or invalidates the slot.
            viewMap.TakeReferenceInternal();
            // Fog is cleared with this view only when CreatureManager returns true for the
            // capture.
            if (CreatureManager.OnViewCaptureReady(creatureId, viewMapRef))
            {
                SimpleSingletonBehaviour<FogMaskManager>.Instance.RemoveFogUsingView(viewMapRef);
            }
        }
    }

    private static void UpdateActiveSet()
    {
        // Once every slot is a hole, the lists are emptied, so indices restart at 0 and versions
        // restart at 1.
        if (_activeSet.Count != 0 && _activeSetHoles.Count == _activeSet.Count)
        {
            _activeSet.Clear();
            _activeSetVersions.Clear();
            _activeSetHoles.Clear();
        }

        var activeSetCount = _activeSet.Count;

        if (activeSetCount == 0 || BoardSessionManager.Board == null)
        {
            return;
        }

        var syncworthyGameEventsCounter = BoardSessionManager.Board.SyncworthyGameEventsCounter;

        // Live entries are slots minus holes. For example, 18 slots with 1 hole give 17 live
        // entries, which is above 16, so the entry with the smallest capture Time is evicted, at
        // most one per step.
        if (activeSetCount - _activeSetHoles.Count > DESIRED_MAX_COUNT)
        {
            int remove = -1;
            float minTime = float.MaxValue;

            for (int i = 0; i < activeSetCount; i++)
            {
                var viewMap = _activeSet[i];

                if (viewMap != null && viewMap.Time < minTime)
                {
                    remove = i;
                    minTime = viewMap.Time;
                }
            }

            _activeSet[remove].ReleaseReference();
            _activeSet[remove] = null;
            _activeSetHoles.Add(remove);
        }
        else
        {
            // Otherwise one slot per step is checked round-robin; with 5 slots and the index at 4,
            // the next slot checked is 0.
            _viewMapIndexToInspect = (_viewMapIndexToInspect + 1) % activeSetCount;

            var viewMap = _activeSet[_viewMapIndexToInspect];

            if (viewMap == null)
            {
                return;
            }

            // A map is dropped if any syncworthy event has happened since capture, if the creature
            // has no capture position or has moved, or if the map is more than 120 seconds old.
            if (viewMap.BoardStateWhenTaken != syncworthyGameEventsCounter ||
                !CreatureManager.TryGetViewCapturePosition(viewMap.CreatureId, out var viewCapturePosition)
                || !viewCapturePosition.Equals(viewMap.ViewPosition)
                || ViewMapExpired(ref viewMap))
            {
                viewMap.ReleaseReference();
                _activeSet[_viewMapIndexToInspect] = null;
                _activeSetHoles.Add(_viewMapIndexToInspect);
            }
        }
    }

    private static bool ViewMapExpired(ref ViewMap entry) =>
        UnityEngine.Time.time - entry.Time > VIEWMAP_EXPIRY_TIME_DEFAULT;

    public static bool ViewMapRefStillValidForPosition(in ViewMapRef viewMapRef, float3 forPosition)
    {
        // The position comparison runs first, so the slot lookup only happens when the ref was
        // captured at exactly this position.
        return viewMapRef.ViewPosition.Equals(forPosition) && ViewMapRefStillValid(in viewMapRef);
    }

    private static bool ViewMapRefStillValid(in ViewMapRef viewMapRef)
    {
        // An Id past the end of the list can occur after the lists are cleared, and it counts as
        // invalid.
        if (_activeSet.Count <= viewMapRef.Id)
        {
            return false;
        }

        var viewMap = _activeSet[viewMapRef.Id];

        if (viewMap == null)
        {
            return false;
        }

        // Both the slot version and the board's event counter must still match what was recorded
        // at capture.
        return _activeSetVersions[viewMapRef.Id] == viewMapRef.Version &&
               viewMap.BoardStateWhenTaken == BoardSessionManager.Board.SyncworthyGameEventsCounter;
    }
}
