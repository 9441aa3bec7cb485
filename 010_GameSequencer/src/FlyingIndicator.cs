/*
 * Shows a rod from a raised object down to the surface beneath it, with a base where the rod meets
 * the ground and shader sizes set through one property block shared by all listed renderers. The
 * object starts inactive, and _block is created only in Init, so Init has to run before
 * SetBaseColorIndex or UpdateIndicators push values into the block. EnableIndicators and
 * DisableIndicators tween the top base's x/z scale in and out. Pickup and Drop tween a lift offset
 * and a size reduction that UpdateIndicators reads on each call. UpdateIndicators raycasts
 * downward, places the rod, cap and base, and decides visibility from the camera hide plane and
 * the explicit hide flag.
 */
using Tweening;
using Unity.Mathematics;
using UnityEngine;
using Math = System.Math;
using Maths = UnityEngine.Mathf;

public class FlyingIndicator : MonoBehaviour
{
    /// <summary>
    /// Serves both as the lift target and as the third Tween.to argument in Pickup.
    /// </summary>
    private const float _PICKUPOFFSET = 0.25f;

    [SerializeField] private Transform topBase;

    [SerializeField] private Transform scaleRodTransform;

    [SerializeField] private Transform bottomBase;

    [SerializeField] private Transform capTransform;

    [SerializeField] private LayerMask _indicatorMask;

    [SerializeField] private SerializableCollisionQueryFilter _indicatorQueryFilter;
    
    [SerializeField] private Renderer[] _blockRenderers;

    /// <summary>
    /// Holds the last ray hit point and keeps its previous value when the ray misses.
    /// </summary>
    private float3 _latestBottomBasePosition = float3.zero;
    private int _baseColorIndex;
    private float _pickupOffset = 0;
    private float _pickupSize = 0;

    public float3 LatestBottomBasePosition => _latestBottomBasePosition;

    Tween activeTween;
    
    Tween _pickupTween;
    Tween _sizeTween;

    private static readonly int Size = Shader.PropertyToID("_size");
    private static readonly int RodSize = Shader.PropertyToID("_rodSize");
    private static readonly int BaseIndex = Shader.PropertyToID("_baseIndex");

    private float _size = 0;

    private float _rodSize = 0;

    /// <summary>
    /// Set by HideIndicator; while true, UpdateIndicators leaves the object inactive whatever
    /// shouldShow is.
    /// </summary>
    private bool _hiddenExplicitly = false;

    private bool IsShowing => gameObject.activeSelf;

    /// <summary>
    /// Height of the indicator above the hit surface, with the ray's 0.1 start offset removed.
    /// </summary>
    private float _elevationAmount;

    public float ElevationAmount => _elevationAmount;

    void Awake()
    {
        gameObject.SetActive(false);
    }

    private MaterialPropertyBlock _block;

    public void Init(DataModel.ShaderStateRef shaderStateRef)
    {
        _block = new MaterialPropertyBlock();
        // An invalid ref writes the unset id into the block instead.
        if (shaderStateRef.IsValid) 
        {
            shaderStateRef.ApplyToMaterialPropertyBlock(_block);
        } else {
            DataModel.ShaderStateRef.ApplyUnsetIdToMaterialPropertyBlock(_block);
        }
        for (int i = 0; i < _blockRenderers.Length; i++)
        {
            _blockRenderers[i].SetPropertyBlock(_block);
        }
    }

    public void EnableIndicators()
    {
        // The previous tween's OnCompleteEvent is invoked here, whereas DisableIndicators destroys
        // its predecessor.
        activeTween?.OnCompleteEvent();
        gameObject.SetActive(true);
        transform.localPosition = Vector3.zero;
        // Scales the top base's x and z from 0 to 1 while y stays at 1.
        activeTween = Tween.to(0f, 1f, 0.2f, Tween.EaseType.easeOutBounce, tween =>
        {
            float3 value = new float3((float)tween.Value, 1f, (float)tween.Value);
            topBase.localScale = value;
        });
    }

    private void ApplyBlock(Renderer rend,MaterialPropertyBlock block)
    {
        // Reading the renderer's current block first keeps the values written in Init, and only
        // the three indicator properties are overwritten.
        rend.GetPropertyBlock(block);
        block.SetFloat(Size, _size);
        block.SetFloat(RodSize, _rodSize);
        block.SetInt(BaseIndex, _baseColorIndex);
        rend.SetPropertyBlock(block);
    }

    public void SetBaseColorIndex(int index)
    {
        _baseColorIndex = index;
        UpdateAllRenderersWithBlock();
    }

    public void Pickup()
    {
        _pickupTween?.Destroy();
        // Both tweens start from the current values, so a Pickup that interrupts a Drop continues
        // from where the Drop left off.
        _pickupTween = Tween.to(_pickupOffset,_PICKUPOFFSET,_PICKUPOFFSET,Tween.EaseType.easeOutElastic,tween=>{
            _pickupOffset = (float)tween.Value;
        });
        _sizeTween?.Destroy();
        _sizeTween = Tween.to(_pickupSize,0.2f,_PICKUPOFFSET,Tween.EaseType.easeOutElastic,tween=>{
            _pickupSize = (float)tween.Value;
        });
    }

    public void Drop()
    {
        _pickupTween?.Destroy();
        // The lift drops back to 0 with 0.08 as the third argument, while the size reduction
        // relaxes with 0.5.
        _pickupTween = Tween.to(_pickupOffset,0f,0.08f,Tween.EaseType.easeInCubic,tween=>{
            _pickupOffset = (float)tween.Value;
        });
        _sizeTween?.Destroy();
        _sizeTween = Tween.to(_pickupSize,0f,0.5f,Tween.EaseType.easeOutElastic,tween=>{
            _pickupSize = (float)tween.Value;
        });
    }

    public void HideIndicator(bool hide)
    {
        _hiddenExplicitly = hide;
    }

    public void DisableIndicators()
    {
        activeTween?.Destroy();
        // The completion callback deactivates the object after the top base has shrunk.
        activeTween = Tween.to(1f, 0f, 0.1f, Tween.EaseType.easeInQuad,
            tween =>
            {
                float3 value = new float3((float)tween.Value, 1f, (float)tween.Value);
                topBase.localScale = value;
            },
            tween => { gameObject.SetActive(false); });
    }

    public void UpdateIndicators(bool shouldShow = true)
    {
        BouncePhysics.HitInfo indicatorHit = default;
        // Starting the ray 0.1 above the transform still hits a surface level with it; on a miss
        // nothing is updated.
        if (!BouncePhysics.Raycast(transform.position + Vector3.up * 0.1f,
                Vector3.down, out indicatorHit, 100000f, _indicatorQueryFilter))
        {
            return;
        }

        _elevationAmount = indicatorHit.distance - 0.1f;
        _latestBottomBasePosition = indicatorHit.point;

        bottomBase.transform.position = indicatorHit.point+new float3(0f, _pickupOffset, 0f);
        // Distance from the hit point up to the camera hide plane; it is negative when the surface
        // lies above the plane.
        float hidePlaneHeight = CameraController.HidePlaneHeight - indicatorHit.point.y;
        // Mathf.Lerp clamps t to 0..1, so the size stops at -0.3 beyond a distance of about 3.33;
        // distance 1 gives -0.09 minus the pickup size.
        _size = Maths.Lerp(0f, -0.3f, indicatorHit.distance * 0.3f)-_pickupSize;
        _rodSize = Maths.Lerp(0f, -0.45f, indicatorHit.distance * 0.3f);
        UpdateAllRenderersWithBlock();

        // The rod is at least 0.2 high and no higher than the hide plane; for example, distance 2
        // with lift 0.25 gives 1.75, a rod scale of 1.55 and the cap at 1.75.
        float rodHeight = Math.Max(indicatorHit.distance - _pickupOffset, 0.2f);
        rodHeight = Math.Min(rodHeight, hidePlaneHeight);
        scaleRodTransform.localScale = new float3(1, rodHeight - 0.2f, 1);
        capTransform.localPosition = new float3(0f, rodHeight, 0f);
        // The base is hidden when the object is within 0.2 of the ground or the ground is above
        // the hide plane.
        if (indicatorHit.distance < 0.2f || hidePlaneHeight < 0)
        {
            bottomBase.gameObject.SetActive(false);
        }
        else
        {
            bottomBase.gameObject.SetActive(true);
        }


        // The second check folds in shouldShow, so the object ends active only when shouldShow
        // holds, the hide plane is more than 0.02 above the hit and no explicit hide is set.
        gameObject.SetActive(hidePlaneHeight > 0.02f && !_hiddenExplicitly);
        if (shouldShow != IsShowing)
        {
            gameObject.SetActive(shouldShow && hidePlaneHeight > 0.02f && !_hiddenExplicitly);
        }
    }

    /// <summary>
    /// Pushes the current _size, _rodSize and base color index to every listed renderer.
    /// </summary>
    private void UpdateAllRenderersWithBlock()
    {
        for(int i=0;i<_blockRenderers.Length;i++)
        {
            ApplyBlock(_blockRenderers[i],_block);
        }
    }
}
