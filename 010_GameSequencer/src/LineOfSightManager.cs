using System.Collections.Generic;
using Bounce;
using Bounce.Singletons;
using DataModel;
using Bounce.ManagedCollections;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

using static Bounce.BDebug;

/// <summary>
/// Runs one line-of-sight check at a time. Each request renders the creature layer into a cube map,
/// using the requester's occlusion view map, and fills a collate buffer. A compaction pass then
/// reduces that buffer to a result buffer that is read back asynchronously.
/// </summary>
public class LineOfSightManager : SimpleSingletonBehaviour<LineOfSightManager>
{
    /// <summary>
    /// Holds the shader ids of the figures seen in one check. Instances are pooled, so call Release
    /// rather than dropping them.
    /// </summary>
    public class LineOfSightResult
        : System.IDisposable
    {
        public readonly NativeList<int> ShaderIdsInView;

        /// <summary>
        /// The global creature position state at the time of capture. If this does not match
        /// what it is now, it is almost certain that something in the Creature position
        /// data changed, and while the result has information we might be able to use,
        /// we should generally attempt to perform a new check to keep things up-to-date.
        /// </summary>
        public ulong GlobalCreaturePositionStateAtTimeOfCapture { get; private set; }

        internal LineOfSightResult()
        {
            // Persistent allocation, because a result can outlive the frame and is kept for reuse
            // in the pool. Dispose must free it.
            ShaderIdsInView = new NativeList<int>(32, Allocator.Persistent);
        }

        public void Reset(ulong globalCreaturePositionState)
        {
            ShaderIdsInView.Clear();
            GlobalCreaturePositionStateAtTimeOfCapture = globalCreaturePositionState;
        }

        /// <summary>Should be called when a result is no longer needed and
        /// can be reused, as to avoid excess generation of garbage to clean up.</summary>
        public void Release()
        {
            // Once the manager is gone, the pool has already been drained and disposed. Adding the
            // result to it then would leak the native list, so it is disposed here instead.
            if (HasInstance)
            {
                ShaderIdsInView.Clear();
                _resultsPool.Add(this);
            }
            else
            {
                Dispose();
            }
        }

        /// <summary>Clean up the memory used by the result.</summary>
        public void Dispose() => ShaderIdsInView.Dispose();

        /// <summary>
        /// A linear scan over the ids. This is fine while the list stays at most MAX_TARGET_COUNT -
        /// 1 long.
        /// </summary>
        public bool HasLineOfSightTo(CreatureBoardAsset asset) => ShaderIdsInView.Contains(asset.ShaderStateRef.Id);
    }

    /// <summary>
    /// The result buffer is this many ints long. The last slot holds the count written by the GPU,
    /// so at most 1023 ids fit.
    /// </summary>
    private const int MAX_TARGET_COUNT = 1024;
    /// <summary>
    /// Matches the collate clear dispatch of 16 * 128 = 2048 groups. That covers 1048576 ints only
    /// if the kernel uses 512 threads per group.
    /// </summary>
    private const int COLLATE_BUFFER_SIZE = 1048576;
    private const int CUBE_TEX_RESOLUTION = 512;

    /// <summary>The layer ID to render creature targets, custom camera.</summary>
    private const int CREATURE_SELECTION_LAYER_ID = 26;

    /// <summary>
    /// At most one pending entry per requester. Every ViewMap in this list holds a reference that
    /// must be released when the entry is replaced or consumed.
    /// </summary>
    private readonly List<(CreatureGuid, ViewPointManager.ViewMap)> _pendingVisibilityUpdates
        = new List<(CreatureGuid, ViewPointManager.ViewMap)>();
    private static readonly List<LineOfSightResult> _resultsPool = new List<LineOfSightResult>();

    private Camera _captureCamera;
    private Transform _captureCameraTransform;
    private Shader _captureShader;
    private Transform _rootTransform;

    public ComputeShader LosComputeShader;

    private int _clearResultBufferKernelId;
    private int _clearCollateBufferKernelId;
    private int _compactionPassKernelId;

    private int _cubePropertyId;
    private int _resultBufferPropertyId;
    private int _collateBufferPropertyId;

    private ComputeBuffer _lineOfSightResultsBuffer;
    private ComputeBuffer _lineOfSightCollateBuffer;

    private RenderTexture _captureCubeTexture;

    private CreatureGuid _currentRequester;
    private ViewPointManager.ViewMap _currentViewMap;
    private AsyncGPUReadbackRequest _currentAsyncReadback;
    private ulong _currentGlobalCreaturePositionState;

    private int _pendingIndex;

    private bool _shownLosError;

    protected override void OnSetupInternals()
    {
        AssertHard(UnityContext.IsPlaying);

        _captureShader = Shader.Find("TS_LineOfSight_CreatureShader");
        _captureCamera = new GameObject().AddComponent<Camera>();
        
        _captureCamera.farClipPlane = 30f;
        _captureCamera.nearClipPlane = 0.01f;

        // An empty replacement tag draws every object with the capture shader, whatever its own
        // shader tags are.
        _captureCamera.SetReplacementShader(_captureShader, "");
        // We won't be rendering this every frame, actually so we should always set it to be disabled to make sure
        // it doesn't sneak any unwanted render passes in.
        _captureCamera.gameObject.SetActive(false);
        _captureCamera.renderingPath = RenderingPath.Forward;
        _captureCamera.depthTextureMode = DepthTextureMode.None;
        // Clearing is done by the collate clear kernel, not by the camera. The cube texture is
        // only a render target; the output goes to the random-write buffer.
        _captureCamera.clearFlags = CameraClearFlags.Nothing;
        _captureCamera.backgroundColor = Color.black;
        _captureCamera.allowHDR = true;
        // Only the creature targets are drawn here. The occluders come from the view map cube that
        // is bound as a global texture.
        _captureCamera.cullingMask = 1 << CREATURE_SELECTION_LAYER_ID;

        _captureCameraTransform = _captureCamera.transform;

        _captureCameraTransform.SetParent(transform);

        _captureCubeTexture = new RenderTexture(CUBE_TEX_RESOLUTION, CUBE_TEX_RESOLUTION, 0, GraphicsFormat.R32G32_SFloat, 0)
        {
            useMipMap = false,
            autoGenerateMips = false,
            useDynamicScale = false,
            dimension = TextureDimension.Cube,
            filterMode = FilterMode.Point,
            bindTextureMS = false,
            antiAliasing = 1,
        };


        _lineOfSightResultsBuffer = new ComputeBuffer(MAX_TARGET_COUNT, sizeof(int), ComputeBufferType.Structured);
        _lineOfSightCollateBuffer = new ComputeBuffer(COLLATE_BUFFER_SIZE, sizeof(int), ComputeBufferType.Structured);

        _clearResultBufferKernelId = LosComputeShader.FindKernel("TS_ViewPoint_ClearResultBuffer");
        _clearCollateBufferKernelId = LosComputeShader.FindKernel("TS_ViewPoint_ClearCollateBuffer");
        _compactionPassKernelId = LosComputeShader.FindKernel("TS_ViewPoint_CompactionPass");

        _cubePropertyId = Shader.PropertyToID("TS_LightOfSight_ViewMapCube");
        _resultBufferPropertyId = Shader.PropertyToID("TS_ViewPoint_ResultBuffer");
        _collateBufferPropertyId = Shader.PropertyToID("TS_LineOfSight_CollateBuffer");

        // Each kernel needs its own binding of the same buffer. The compaction pass reads the
        // collate buffer and writes the result buffer.
        LosComputeShader.SetBuffer(_clearResultBufferKernelId, _resultBufferPropertyId, _lineOfSightResultsBuffer);
        LosComputeShader.SetBuffer(_compactionPassKernelId, _resultBufferPropertyId, _lineOfSightResultsBuffer);

        LosComputeShader.SetBuffer(_clearCollateBufferKernelId, _collateBufferPropertyId, _lineOfSightCollateBuffer);
        LosComputeShader.SetBuffer(_compactionPassKernelId, _collateBufferPropertyId, _lineOfSightCollateBuffer);

        // Bound globally so the creature replacement shader can write into it as a random-write
        // target.
        Shader.SetGlobalBuffer(_collateBufferPropertyId, _lineOfSightCollateBuffer);
    }

    protected override void OnInstanceSetup()
    {
        BoardSessionManager.OnCurrentBoardChanged -= OnCurrentBoardChanged;
        BoardSessionManager.OnCurrentBoardChanged += OnCurrentBoardChanged;
    }

    protected override void OnInstanceDestroy()
    {
        BoardSessionManager.OnCurrentBoardChanged -= OnCurrentBoardChanged;
        _lineOfSightResultsBuffer.Release();
        _lineOfSightCollateBuffer.Release();

        _pendingVisibilityUpdates.Clear();
        _pendingIndex = 0;

        int count = _resultsPool.Count;
        for (int i = 0; i < count; i++)
        {
            _resultsPool[i].Dispose();
        }
        _resultsPool.Clear();
    }

    private void OnCurrentBoardChanged()
    {
        // Only on unloading. Any view maps still in the queue have their references released and
        // are dropped. An in-flight readback is forgotten, but _currentViewMap is kept and is still
        // released by UpdateProcess.
        if (BoardSessionManager.Board == null)
        {
            _currentAsyncReadback = default;
            for (int i = _pendingIndex; i < _pendingVisibilityUpdates.Count; i++)
            {
                _pendingVisibilityUpdates[i].Item2?.ReleaseReference();
            }
            _pendingVisibilityUpdates.Clear();
            _pendingIndex = 0;
        }
    }

    public static void RequestLineOfSightCheck(CreatureGuid creatureId, ViewPointManager.ViewMapRef viewMapRef)
    {
        Instance.RequestLineOfSightCheckImpl(creatureId, viewMapRef);
    }

    private void RequestLineOfSightCheckImpl(CreatureGuid requester, ViewPointManager.ViewMapRef viewMapRef)
    {
        // We do ref acquisition here to ensure alignment with our live scratch buffer.
        var viewMap = ViewPointManager.TakeViewMap(viewMapRef);

        int pendingSetCount = _pendingVisibilityUpdates.Count;

        for (int i = 0; i < pendingSetCount; i++)
        {
            var (pendingRequester, pendingViewMap) = _pendingVisibilityUpdates[i];

            // A newer request from the same requester replaces the queued one. The older view
            // map's reference is released, so each requester keeps at most one entry.
            if (pendingRequester == requester)
            {
                pendingViewMap.ReleaseReference();
                _pendingVisibilityUpdates[i] = (pendingRequester, viewMap);
                return;
            }
        }

        _pendingVisibilityUpdates.Add((requester, viewMap));
    }

    public void RunUpdateStep()
    {
        // A new check starts only when none is in flight, or the previous one has just finished in
        // this same call.
        bool result = UpdateProcess();

        if (result)
        {
            if (_pendingVisibilityUpdates.Count > 0)
            {
                var (requester, viewMap) = _pendingVisibilityUpdates[_pendingIndex];
                // Consumed slots are nulled, not removed, so indexes stay stable. The list is
                // cleared only once every entry has been consumed. New requests are appended after
                // _pendingIndex, so none is skipped.
                _pendingVisibilityUpdates[_pendingIndex] = (default, null);

                ++_pendingIndex;
                if (_pendingIndex == _pendingVisibilityUpdates.Count)
                {
                    _pendingVisibilityUpdates.Clear();
                    _pendingIndex = 0;
                }

                StartProcess(requester, viewMap);
            }
        }
    }

    private void StartProcess(CreatureGuid requester, ViewPointManager.ViewMap viewMap)
    {
        // Both buffers are cleared before every capture. Otherwise ids and counts from the
        // previous requester would leak into this result.
        LosComputeShader.Dispatch(_clearCollateBufferKernelId, 16 * 128, 1, 1);
        LosComputeShader.Dispatch(_clearResultBufferKernelId, 32, 1, 1);

        Shader.SetGlobalTexture(_cubePropertyId, viewMap.Cubemap);
        Shader.SetGlobalBuffer(_collateBufferPropertyId, _lineOfSightCollateBuffer);

        _currentRequester = requester;
        _currentViewMap = viewMap;
        _currentGlobalCreaturePositionState = CreatureManager.GlobalCreaturePositionStateCounter;


        // Identity rotation: RenderToCubemap renders all six faces around this point, so the
        // orientation of the camera does not matter.
        _captureCameraTransform.SetPositionAndRotation(viewMap.ViewPosition, quaternion.identity);

        // Drop shadow distance to zero so it doesn't render any shadows.
        float cachedShadowDist = QualitySettings.shadowDistance;
        SharedBatchRenderer.SetBatchShadowRenderingState(false);
        QualitySettings.shadowDistance = 0;
        try
        {
            // Slot 1 is the first UAV slot after the single render target. Some GPUs or drivers
            // throw an ArgumentOutOfRangeException here, which the catch below handles.
            Graphics.SetRandomWriteTarget(1, _lineOfSightCollateBuffer, true);

            _captureCamera.RenderToCubemap(_captureCubeTexture);

            Graphics.ClearRandomWriteTargets();
        }
        catch (System.ArgumentOutOfRangeException ex)
        {
            // The message is shown once per session, and only when the device supports a single
            // random-write target.
            if (!_shownLosError && SystemInfo.supportedRandomWriteTargetCount == 1) 
            {
                _shownLosError = true;
                // Let the user know there's nothing we can really do about it.
                SystemMessage.SendSystemMessage(
                    "Line-of-sight Error",
                    "Hi. Currently, TaleSpire doesn't support line-of-sight with this GPU/Driver's features. " +
                        "We will be trying to improve that in future, but for now, line-of-sight will not work.\n" +
                        "You should be able to build and GM without it, but player-mode will be incorrect. " +
                        "Our apologies for this, we are looking forward to supporting a wider range of hardware in the future.",
                    "Ok");
            }
            Debug.LogError(ex.ToString());
            QualitySettings.shadowDistance = cachedShadowDist;
            SharedBatchRenderer.SetBatchShadowRenderingState(true);
            // The reference taken at request time is released here, because UpdateProcess will
            // never see this view map. Shadow settings are restored above on this path.
            _currentViewMap.ReleaseReference();
            _currentViewMap = null;
            _currentAsyncReadback = default;
            return;
        }
        // Now set it back to the global value.
        QualitySettings.shadowDistance = cachedShadowDist;
        SharedBatchRenderer.SetBatchShadowRenderingState(true);

        LosComputeShader.Dispatch(_compactionPassKernelId, 16 * 128, 1, 1);

        // The readback is polled by UpdateProcess in later frames. The compaction result is queued
        // before it, so the readback sees the finished buffer.
        _currentAsyncReadback = AsyncGPUReadback.Request(_lineOfSightResultsBuffer);
    }

    /// <returns>True if process finished and is ready to start again, false if still in progress.</returns>
    private bool UpdateProcess()
    {
        // A null view map means no check is running.
        if (_currentViewMap == null)
        {
            return true;
        }

        if (_currentAsyncReadback.done)
        {
            // Ensure to release our scratch buffer, regardless of error or not.
            try
            {
                if (_currentAsyncReadback.hasError)
                {
                    Debug.Log("Aw, line of sight failed");
                }
                else
                {
                    // The position counter is recorded when the check started, not now, so the
                    // consumer can tell if figures have moved since.
                    var result = GetLineOfSightResult(_currentGlobalCreaturePositionState);
                    var shaderIdsInView = result.ShaderIdsInView;
                    shaderIdsInView.Clear();
                    
                    var resultData = _currentAsyncReadback.GetData<int>();

                    // The last element holds the result count.
                    var count = math.min(resultData[MAX_TARGET_COUNT - 1], MAX_TARGET_COUNT - 1);

                    var resultArray = resultData.GetSubArray(0, count);

                    if (CreatureManager.TryGetCreatureShaderState(_currentRequester, out var state))
                    {
                        var requesterId = state.Id;
                        // Make sure to add before anything else even if the GPU did not report it.
                        if (requesterId >= 1 && requesterId < 0x3ff && !resultArray.Contains(requesterId))
                        {
                            shaderIdsInView.Add(ref requesterId);
                        }
                    }

                    shaderIdsInView.AddRange(resultArray);
                    CreatureManager.OnLineOfSightReady(_currentRequester, result);
                }
            }
            finally
            {
                // Runs on success and on GPU error alike, so the view map reference is returned
                // exactly once.
                _currentViewMap.ReleaseReference();
                _currentViewMap = null;
                _currentAsyncReadback = default;
            }
            return true;
        }

        return false;
    }

    private static LineOfSightResult GetLineOfSightResult(ulong globalCreaturePositionState)
    {
        if (_resultsPool.Count != 0)
        {
            var item = _resultsPool.PopLast();
            item.Reset(globalCreaturePositionState);
            return item;
        }

        var created = new LineOfSightResult();
        created.Reset(globalCreaturePositionState);
        return created;
    }
}
