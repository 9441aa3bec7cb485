/*
 * Finds what lies under the mouse cursor by rendering object ids into a small scissored square of
 * an offscreen texture, extracting one result from it with a compute shader, and reading that
 * result back on a later frame through a native readback plugin. Each frame,
 * UpdateAndSetupForRender attaches the command buffers to the camera, collects the previous
 * readback and hands the caller a cleared pick buffer to draw ids into. TearDownAfterUpdate then
 * draws registered extra renderers and queues the compute pass and the copy. TryGetPicked decodes
 * the stored result into a creature, a placeable or a registered component. All of this state is
 * static and shared by these calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Bounce.Singletons;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Rendering;
using static DataModel.PlaceableGpuIdentifiers;
using float2 = Unity.Mathematics.float2;
using float3 = Unity.Mathematics.float3;
using float4 = Unity.Mathematics.float4;
using Math = Unity.Mathematics.math;

public class PixelPickingManager : SimpleSingletonBehaviour<PixelPickingManager>
{
    [SerializeField] private Shader _writeIdsStandardShader;
    [SerializeField] private Shader _writeIdsIgnoringHideStateStandardShader;
    [SerializeField] private Shader _writeIdsIndirectShader;
    [SerializeField] private Shader _writeIdsAdditionalRendererShader;
    [SerializeField] private ComputeShader _extractResultsShader;

    /// <summary>
    /// Category of what TryGetPicked found; None also covers stale, empty and unresolved results.
    /// </summary>
    public enum PickedKind
    {
        None,
        CreatureBoardAsset,
        Placeable,
        RegisteredAdditional
    }

    /// <summary>
    /// Reads only the result cached by the latest UpdateAndSetupForRender and does no GPU work.
    /// position is written even when None is returned, and then holds the last computed hit point.
    /// A result of 0, or any call inside the skip window after a board change, yields None with
    /// every other output cleared.
    /// </summary>
    public static unsafe PickedKind TryGetPicked(out float3 position, out DataModel.PlaceableRef placeableRef,
        out CreatureBoardAsset creatureBoardAsset, out Component component)
    {
        position = _latestPickedPosition;
        //0 is a special case where the computer shader did not know how to interpret this.
        if (Time.frameCount <= _skipFrame || _latestPickResult == 0)
        {
            placeableRef = default;
            creatureBoardAsset = null;
            component = null;
            return PickedKind.None;
        }


        // Unpack splits the packed 64-bit id into a target kind, a pointer and two integer ids;
        // which of these are meaningful depends on the kind.
        DataModel.Placeable* asPointer;
        int idA;
        int idB;
        var pickedKind = Unpack(_latestPickResult, out asPointer, out idA, out idB);
        switch (pickedKind)
        {
            case TargetKind.ShaderStateOwner:
                // Creature ids are resolved through CreaturePresenter. An id with no live asset is
                // reported as None rather than as a creature with a null asset.
                if (!CreaturePresenter.TryGetAsset(idA, out creatureBoardAsset))
                {
                    placeableRef = default;
                    component = null;
                    return PickedKind.None;
                }

                placeableRef = default;
                component = null;
                return PickedKind.CreatureBoardAsset;

            case TargetKind.Placeable:
                // The placeable is addressed directly through the unpacked pointer, so the
                // reference is only meaningful while that placeable data is still alive.
                placeableRef = new DataModel.PlaceableRef(asPointer);
                creatureBoardAsset = null;
                component = null;
                return PickedKind.Placeable;

            case TargetKind.AdditionalRenderer:
                // idB is the key handed out by RegisterRendererForPicking. If that key has since
                // been unregistered, TryGetValue leaves component null, but the kind is still
                // RegisteredAdditional, so callers must check component.
                if (!_additionalRenderersPOI.TryGetValue(idB, out component))
                {
                    Debug.Log("Huh, found an additional renderer but it's key is invalid");
                }

                placeableRef = default;
                creatureBoardAsset = null;
                return PickedKind.RegisteredAdditional;

            default:
                placeableRef = default;
                creatureBoardAsset = null;
                component = null;
                return PickedKind.None;
        }
    }


    /// <summary>
    /// The pick pass runs before lighting and the fetch before the G-buffer, so within one frame
    /// the fetch event is queued ahead of that frame's pick work.
    /// </summary>
    private const CameraEvent PICK_CAMERA_EVENT = CameraEvent.BeforeLighting;
    private const CameraEvent FETCH_RESULT_CAMERA_EVENT = CameraEvent.BeforeGBuffer;
    /// <summary>
    /// Half size in pixels of the scissored capture square around the cursor; 2 spans from cursor-2
    /// to cursor+2 on each axis.
    /// </summary>
    private const int CAPTURE_PADDING = 2;
    private static readonly int[] _idsDst = new int[1];

    /// <summary>
    /// Last frame whose results are discarded. It is set to the current frame plus one, which
    /// suppresses results this frame and the next so readbacks still carrying old ids are dropped.
    /// </summary>
    private static int _skipFrame = -1;

    /// <summary>
    /// Calls to perform after an update, use this to draw anything that cant use the mouse pick for
    /// </summary>
    public static unsafe void TearDownAfterUpdate(Ray pickRay)
    {
        //Add a pass for our additional renderers.
        var renderes = _additionalRenderers.List;
        // Must run after UpdateAndSetupForRender returned true in the same frame, because it
        // appends to the pick command buffer that call cleared and scissored. Only extra renderers
        // whose bounds intersect the pick ray are drawn.
        for (var i = 0; i < renderes.Count; ++i)
        {
            var curr = renderes[i];
            if (curr.bounds.IntersectRay(pickRay))
            {
                _pickCommandBuffer.DrawRenderer(curr, _writeIdsAdditionalRendererMaterial);
            }
        }

        // Scissoring ends here, once all id drawing into the capture square is done.
        _pickCommandBuffer.DisableScissorRect();
        _pickCommandBuffer.SetComputeTextureParam(_extractResultComputeShader, _extractResultsKernelId,
            _computeIdsTexturePropertyId, _lastRenderTexture);
        _pickCommandBuffer.SetComputeTextureParam(_extractResultComputeShader, _extractResultsKernelId,
            _computeIdsDepthTexturePropertyId, _lastRenderTexture, 0, RenderTextureSubElement.Depth);
        _pickCommandBuffer.SetComputeBufferParam(_extractResultComputeShader, _extractResultsKernelId,
            _computeResultBufferPropertyId, _pickResultBuffer);
        _pickCommandBuffer.SetComputeVectorParam(_extractResultComputeShader,
            _computeCursorAndClipParamsPropertyId, _lastCursorAndClipParams);
        // A single thread group is dispatched. It is given the ids texture, its depth, the cursor
        // with the near and far clip planes, and the one-element result buffer.
        _pickCommandBuffer.DispatchCompute(_extractResultComputeShader, _extractResultsKernelId, 1, 1, 1);

        // Event 0 hands the plugin the native result buffer and the staging buffer. _bufferHandles
        // is a persistent allocation, so its pointer stays valid when the render thread later
        // executes the event.
        _bufferHandles[0] = _pickResultBuffer.GetNativeBufferPtr();
        _bufferHandles[1] = _stagingBufferHandle;
        _pickCommandBuffer.IssuePluginEventAndData(_renderEventFuncPtr, 0,
            (IntPtr)NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(_bufferHandles));
    }


    /// <summary>
    /// Removing the handler before adding it keeps a single subscription even when setup runs more
    /// than once. The result buffer holds exactly one float4.
    /// </summary>
    protected override unsafe void OnSetupInternals()
    {
        BoardSessionManager.OnCurrentBoardChanged -= OnCurrentBoardChanged;
        BoardSessionManager.OnCurrentBoardChanged += OnCurrentBoardChanged;
        _pickResultBuffer = new ComputeBuffer(1, sizeof(float4), ComputeBufferType.Structured);

        _pickCommandBuffer = new CommandBuffer { name = "PixelPicker.Pick" };
        _writeIdsStandardMaterial = new Material(_writeIdsStandardShader) { enableInstancing = true };
        _writeIdsIgnoringHideStateStandardMaterial = new Material(_writeIdsIgnoringHideStateStandardShader)
            { enableInstancing = true };
        _writeIdsIndirectMaterial = new Material(_writeIdsIndirectShader) { enableInstancing = true };
        _writeIdsAdditionalRendererMaterial = new Material(_writeIdsAdditionalRendererShader)
            { enableInstancing = true };
        _extractResultComputeShader = _extractResultsShader;


        // Kernel and property ids are looked up once here and reused every frame; these names must
        // match those used in the compute shader and the id-writing shaders.
        _extractResultsKernelId =
            _extractResultComputeShader.FindKernel("TS_PixelPick_ExtractResult");
        _computeIdsTexturePropertyId = Shader.PropertyToID("TS_PixelPick_Ids");
        _computeIdsDepthTexturePropertyId = Shader.PropertyToID("TS_PixelPick_Depth");
        _computeResultBufferPropertyId = Shader.PropertyToID("TS_PixelPick_ResultBuffer");
        _computeCursorAndClipParamsPropertyId =
            Shader.PropertyToID("TS_PixelPick_CursorAndClipParams");
        _pickableIdPropertyId = Shader.PropertyToID("_TS_PixelPick_PickableId");

        // The plugin fills _resultIds with two ulongs: the packed pick id, and a value whose low
        // 32 bits hold the hit distance as float bits. These arrays are persistent because native
        // code reads and writes them outside the managed call.
        _resultIds = new NativeArray<ulong>(2, Allocator.Persistent);
        _fetchResultCommandBuffer = new CommandBuffer { name = "PixelPicker.FetchResult" };
        _fetchArgs = new NativeArray<IntPtr>(2, Allocator.Persistent);
        _renderEventFuncPtr = GetRenderEventFunc();
        _stagingBufferHandle = CreateStagingBuffer();
        _bufferHandles = new NativeArray<IntPtr>(2, Allocator.Persistent);
    }

    protected override unsafe void OnInstanceDestroy()
    {
        // The staging buffer is released only if a non-zero handle was created.
        if (_stagingBufferHandle != default)
        {
            ReleaseStagingBuffer(_stagingBufferHandle);
        }

        _resultIds.Dispose();

        _pickResultBuffer?.Dispose();
        _fetchResultCommandBuffer.Clear();
        _fetchArgs.Dispose();

        _bufferHandles.Dispose();

        _pickCommandBuffer.Clear();
    }

    /// <summary>
    /// Drops any pick that refers to the previous board and blocks results for this frame and the
    /// next. Registered extra renderers are forgotten only when no board is loaded.
    /// </summary>
    private static void OnCurrentBoardChanged()
    {
        _latestPickResult = 0;
        // The readback in flight and the stored result still hold ids from the previous board.
        _skipFrame = Time.frameCount + 1;
        // Guards against writing into a native array that is not allocated.
        if (_resultIds.IsCreated)
        {
            _resultIds[0] = 0;
        }

        if (BoardSessionManager.Board == null)
        {
            _additionalRenderers.Clear();
            _additionalRenderersPOI.Clear();
        }
    }
    /// <summary>
    /// Shameless hack to force a rebuild due to a hidebound change.
    /// </summary>
    public static void NotifyOfBoardStateChange()
    {
        // Same invalidation as a board change, but registered renderers are left alone. It writes
        // _resultIds without a check, so setup must already have run.
        _skipFrame = Time.frameCount + 1;
        _resultIds[0] = 0;
        _latestPickResult = 0;
    }
    public static unsafe bool UpdateAndSetupForRender(
        Camera cam,
        Ray pickRay,
        bool pickHiddenPlaceables,
        out CommandBuffer commandBuffer,
        out Material writeIdsStandardMaterial,
        out Material writeIdsIndirectMaterial)
    {
        // Without a live singleton the caller gets false and null outputs, and must skip id
        // drawing.
        if (!HasInstance)
        {
            commandBuffer = null;
            writeIdsStandardMaterial = null;
            writeIdsIndirectMaterial = null;
            return false;
        }

        // Both command buffers move to the new camera, so at most one camera carries them at a
        // time.
        if (_lastCamera != cam)
        {
            if (_lastCamera != null)
            {
                _lastCamera.RemoveCommandBuffer(PICK_CAMERA_EVENT, _pickCommandBuffer);
                _lastCamera.RemoveCommandBuffer(FETCH_RESULT_CAMERA_EVENT,
                    _fetchResultCommandBuffer);
            }

            cam.AddCommandBuffer(PICK_CAMERA_EVENT, _pickCommandBuffer);
            cam.AddCommandBuffer(FETCH_RESULT_CAMERA_EVENT, _fetchResultCommandBuffer);
            _lastCamera = cam;
        }

        // Both buffers are rebuilt from empty every frame.
        _pickCommandBuffer.Clear();
        _fetchResultCommandBuffer.Clear();
        // On the first frame there is no previous texture, so nothing is fetched and the cached
        // result stays unchanged.
        if (_lastRenderTexture != null)
        {
            // The fetch event is only queued here, but _resultIds is read on the CPU right away,
            // so the value switched on was written by an earlier fetch, not this one.
            _fetchArgs[0] = (IntPtr)NativeArrayUnsafeUtility.GetUnsafePtr(_resultIds);
            _fetchArgs[1] = _stagingBufferHandle;
            _fetchResultCommandBuffer.IssuePluginEventAndData(_renderEventFuncPtr, 1,
                (IntPtr)NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(_fetchArgs));
            // The two highest ulong values are error codes that clear the pick; any other value,
            // including 0, is stored as the result.
            switch (_resultIds[0])
            {
                case FETCH_ERR_1:
                    Debug.Log("Dang 1");
                    _latestPickResult = 0;
                    break;

                case FETCH_ERR_0:
                    Debug.Log("Dang 0");

                    _latestPickResult = 0;
                    break;

                default:

                    _latestPickResult = _resultIds[0];
                    // The distance is a float bit pattern in the low 32 bits, measured along the
                    // normalized ray saved by the previous call. Example: origin (0,1,0),
                    // direction (0,0,2) and distance 5 give the point (0,1,5).
                    var dis = Math.asfloat((uint)(_resultIds[1] & uint.MaxValue));
                    _latestPickedPosition = (float3)_lastPickRay.origin + Math.normalize((float3)_lastPickRay.direction) * dis;

                    break;
            }


            // This check follows the switch, so a stale value that was just read is overwritten.
            if (Time.frameCount <= _skipFrame)
            {
                _latestPickResult = 0;
                _resultIds[0] = 0;
            }

            // The texture from the previous frame goes back to Unity's temporary pool; a new one
            // is taken every frame.
            RenderTexture.ReleaseTemporary(_lastRenderTexture);
        }

        // The texture matches the camera's pixel size and has a 24-bit depth buffer. It becomes
        // the target for id drawing, and TearDownAfterUpdate binds both its color and its depth to
        // the compute pass.
        _lastRenderTexture = RenderTexture.GetTemporary(cam.pixelWidth, cam.pixelHeight, 24, RenderTextureFormat.RGFloat);
        _pickCommandBuffer.SetRenderTarget(_lastRenderTexture, _lastRenderTexture, 0);

        var (captureRect, cursorPosition) = GetCaptureRect();

        _lastCaptureRect = captureRect;
        var clampMin = float2.zero;
        var clampMax = new float2(_lastRenderTexture.width - 1, _lastRenderTexture.height - 1);
        // Keeps the cursor on valid pixels; for a 1920x1080 texture it stays within (0,0) to
        // (1919,1079), even with the mouse outside the window.
        cursorPosition = Math.clamp(cursorPosition, clampMin, clampMax);
        // Packed as cursor x, cursor y, near plane and far plane for the compute shader.
        _lastCursorAndClipParams = new float4(cursorPosition, cam.nearClipPlane, cam.farClipPlane);

        // Kept so the next call can turn the read-back distance into a world position along the
        // same ray that was rendered.
        _lastPickRay = pickRay;

        // Scissoring confines id drawing to the capture square around the cursor.
        _pickCommandBuffer.EnableScissorRect(_lastCaptureRect);
        _pickCommandBuffer.ClearRenderTarget(true, true, Color.black);
        commandBuffer = _pickCommandBuffer;
        // pickHiddenPlaceables selects the material variant that writes ids regardless of hide
        // state.
        writeIdsStandardMaterial = pickHiddenPlaceables
            ? _writeIdsIgnoringHideStateStandardMaterial
            : _writeIdsStandardMaterial;
        writeIdsIndirectMaterial = _writeIdsIndirectMaterial;
        return true;
    }

    private const ulong FETCH_ERR_0 = 18446744073709551615;
    private const ulong FETCH_ERR_1 = 18446744073709551614;

    private static nint _renderEventFuncPtr = default;
    private static nint _stagingBufferHandle = default;

    private static NativeArray<IntPtr> _bufferHandles;

    private static NativeArray<ulong> _resultIds;

    private static IntPtr CreateStagingBuffer() => OneFrameReadbackBuffer.CreateStagingBuffer();

    private static void ReleaseStagingBuffer(IntPtr ptr) => OneFrameReadbackBuffer.ReleaseStagingBuffer(ptr);

    private static IntPtr GetRenderEventFunc() => OneFrameReadbackBuffer.GetRenderEventFunc();

    private static CommandBuffer _fetchResultCommandBuffer;
    private static NativeArray<IntPtr> _fetchArgs;

    private static int _pickableIdPropertyId;

    private static Camera _lastCamera;
    private static CommandBuffer _pickCommandBuffer;

    private static RenderTexture _lastRenderTexture;
    private static Rect _lastCaptureRect;

    private static ComputeBuffer _pickResultBuffer;


    private static int _extractResultsKernelId;
    private static int _computeIdsTexturePropertyId;
    private static int _computeIdsDepthTexturePropertyId;
    private static int _computeResultBufferPropertyId;
    private static int _computeCursorAndClipParamsPropertyId;
    private static ComputeShader _extractResultComputeShader;
    /// <summary>
    /// Keys start at 1 and only grow, so a key is never reused after being unregistered.
    /// </summary>
    private static int _nextAdditionalRendererKey = 1;

    private static float4 _lastCursorAndClipParams;
    private static Ray _lastPickRay;

    private static Material _writeIdsStandardMaterial;
    private static Material _writeIdsIgnoringHideStateStandardMaterial;
    private static Material _writeIdsIndirectMaterial;
    private static Material _writeIdsAdditionalRendererMaterial;
    private static ulong _latestPickResult;
    private static float3 _latestPickedPosition;

    private static readonly DictionaryList<int, Renderer> _additionalRenderers = new DictionaryList<int, Renderer>();

    private static readonly Dictionary<int, Component> _additionalRenderersPOI =
        new Dictionary<int, Component>();

    /// <summary>
    /// Returns a square of 2*CAPTURE_PADDING pixels per side centred on the mouse; with the mouse
    /// at (100,50) it spans (98,48) to (102,52). The returned cursor is not yet clamped.
    /// </summary>
    private static (Rect, float2) GetCaptureRect()
    {
        var centerPosition = (float2)MouseManager.Position;

        return (new Rect
        {
            min = centerPosition - CAPTURE_PADDING,
            max = centerPosition + CAPTURE_PADDING
        }, new float2(centerPosition));
    }

    /// <summary>
    /// The key is written into the renderer's property block under the pickable id property so the
    /// additional-renderer shader can output it, and TryGetPicked maps the same key back to poi.
    /// Callers keep the returned key to unregister later.
    /// </summary>
    public static int RegisterRendererForPicking(Renderer renderer, Component poi,
        MaterialPropertyBlock mpb)

    {
        var id = _nextAdditionalRendererKey++;
        _additionalRenderers.Add(id, renderer);
        _additionalRenderersPOI.Add(id, poi);

        mpb.SetInt(_pickableIdPropertyId, id);
        renderer.SetPropertyBlock(mpb);

        return id;
    }

    /// <summary>
    /// A pick read back later with this key resolves to a null component.
    /// </summary>
    public static void UnregisterRendererFromPicking(int key)
    {
        _additionalRenderers.Remove(key);
        _additionalRenderersPOI.Remove(key);
    }
}
