/*
 * Controls a movable box that cuts away geometry, and records per-camera render commands that give
 * shaders the box and a cap texture. Each time it renders, UpdateAndSetupForRender attaches a
 * single reusable command buffer to the current camera before the G-buffer pass. It then
 * repositions the collider from the rotator's facing and publishes the bounds as global shader
 * vectors. While active, it also prepares a temporary render target. TearDownAfterUpdate must
 * follow it to expose that target as a global texture.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using Bounce.Mathematics;
using UnityEngine.Serialization;
using Random =  UnityEngine.Random;

/// <summary>
/// Runs after scripts at the default order.
/// </summary>
[DefaultExecutionOrder(200)]
public class CutVolume : MonoBehaviour
{
    [SerializeField, FormerlySerializedAs("col")] private Collider _volumeCollider;
    [SerializeField, FormerlySerializedAs("_commanMaterial")] private Material _cutCapMaterial;
    [SerializeField, Header("::OffsetPoints::")] private float2 minOffsetPoint;
    [SerializeField] private float2 maxOffsetPoint;
    [SerializeField] private Transform _rotator;
    [SerializeField] private Transform _target;
    [SerializeField] private float _heightOffset = 2f;

    private bool _active;

    private CommandBuffer _commandBuffer = null;

    private Camera _lastCam = null;
    private int _tempID;

    private static class CutoutShaderID
    {
        public static readonly int Position = Shader.PropertyToID("G_CutoutPosition");
        public static readonly int Bounds = Shader.PropertyToID("_G_CutoutBounds");
    }

    /// <summary>
    /// Toggling Active also shows or hides the collider's GameObject.
    /// </summary>
    public bool Active
    {
        get => _active;
        set
        {
            _active = value;
            _volumeCollider.gameObject.SetActive(value);
        }
    }

    public Bounds WorldBounds
    {
        get;
        private set;
    }

    public Material CutCapMaterial => _cutCapMaterial;
    private void Awake()
    {
        Active = false;
    }

    /// <summary>
    /// Detaches the buffer from its last camera and drops it, so the next setup call rebuilds it.
    /// </summary>
    private void OnDisable()
    {
        if (_commandBuffer != null)
        {
            _commandBuffer.ClearRenderTarget(true, false, Color.gray);
            _commandBuffer.ReleaseTemporaryRT(_tempID);
            if (_lastCam != null)
            {
                _lastCam.RemoveCommandBuffer(CameraEvent.BeforeGBuffer, _commandBuffer);
            }

            _commandBuffer = null;
        }
    }

    /// <summary>
    /// The rotator's forward is dotted with world X and world Z, and each result is remapped from
    /// [-1,1] to [0,1] to blend between the two offset points. Facing +X gives x = 1 and z = 0.5,
    /// so the X offset is maxOffsetPoint.x and the Z offset lies halfway. When inactive, the bounds
    /// collapse to a zero-size box at y = -200.
    /// </summary>
    private void UpdateOffsetAndWorldBounds()
    {
        Vector3 dir = _rotator.forward;
        float dotUp = math.dot(dir, Vector3.right);
        float dotRight = math.dot(dir, Vector3.forward);
        (float x, float z) = new float2((dotUp + 1) * 0.5f, (dotRight + 1) * 0.5f);
        float xOff = math.lerp(minOffsetPoint.x, maxOffsetPoint.x, x);
        float zOff = math.lerp(minOffsetPoint.y, maxOffsetPoint.y, z);
        _volumeCollider.transform.position = _target.position - new Vector3(xOff, _heightOffset, zOff);
        WorldBounds = Active ? _volumeCollider.bounds : new Bounds(new Vector3(0, -200, 0), Vector4.zero);
    }

    /// <summary>
    /// Lazily creates the buffer and moves it from the previous camera to cam when the camera
    /// changes. The buffer is cleared each call, so commands last for one frame only.
    /// </summary>
    public bool UpdateAndSetupForRender(Camera cam, out CommandBuffer commandBuffer)
    {
        if (_commandBuffer == null)
        {
            _tempID = Shader.PropertyToID("RenderingEdges");
            _commandBuffer = new CommandBuffer { name = "CutoutCap" };
            _lastCam = null;
        }

        if (cam != _lastCam)
        {
            if (_lastCam != null)
            {
                _lastCam.RemoveCommandBuffer(CameraEvent.BeforeGBuffer, _commandBuffer);
            }

            if (cam != null)
            {
                cam.AddCommandBuffer(CameraEvent.BeforeGBuffer, _commandBuffer);
            }

            _lastCam = cam;
        }

        _commandBuffer.Clear();
        UpdateOffsetAndWorldBounds();

        if (Active)
        {
            // A width and height of -1 size the target to the camera's pixels, with a 24-bit depth
            // buffer.
            _commandBuffer.GetTemporaryRT(_tempID, -1, -1, 24, FilterMode.Bilinear, RenderTextureFormat.DefaultHDR);
            _commandBuffer.SetRenderTarget(_tempID);
            _commandBuffer.ClearRenderTarget(true, true, Color.gray);
        }

        // The globals are set even when inactive, so shaders receive the off-screen, zero-size
        // bounds.
        _commandBuffer.SetGlobalVector(CutoutShaderID.Position, new float4(WorldBounds.center, 0));
        _commandBuffer.SetGlobalVector(CutoutShaderID.Bounds, new float4(WorldBounds.extents, 0));

        commandBuffer = _commandBuffer;

        // The caller gets the buffer either way; the return value says whether the cut is active.
        return Active;
    }

    /// <summary>
    /// Needs the buffer and target ID from UpdateAndSetupForRender, so it must run after it. It
    /// clears only depth and keeps the colour that was just published.
    /// </summary>
    public void TearDownAfterUpdate()
    {
        _commandBuffer.SetGlobalTexture("G_CutCapMap", _tempID);
        _commandBuffer.ClearRenderTarget(true, false, Color.gray);
    }

    /// <summary>
    /// The offset points are drawn relative to this transform, while the cube marks the target.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Vector3 pos = transform.position;
        Gizmos.DrawSphere(pos + new Vector3(minOffsetPoint.x, 0, minOffsetPoint.y), 0.2f);
        Gizmos.DrawSphere(pos + new Vector3(maxOffsetPoint.x, 0, maxOffsetPoint.y), 0.2f);
        Gizmos.DrawCube(_target.position, Vector3.one * 0.25f);
    }
}
