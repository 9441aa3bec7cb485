/*
 * Animates a spherical indicator made of an inner circle, a spinning circle and a grid decal. Two
 * clamped timers count up while enabled and down while disabled. One timer scales the inner
 * circle, and the other scales and spins the outer circle and sizes the decal. The object
 * deactivates once the main timer reaches zero.
 */
using System.ComponentModel.Design.Serialization;
using Unity.Mathematics;
using UnityEngine;

public class IndicatorSphere : MonoBehaviour
{
    [SerializeField] private Transform innerCircle;
    [SerializeField] private Transform spinningCircle;

    [SerializeField] private AnimationCurve animScaleCurve;
    [SerializeField] private AnimationCurve animSpinCurve;
    [SerializeField] private AnimationCurve animSecondScaleCurve;
    
    private float _targetSize = 1;
    private float _currentSize = 1;
    private float _currentSpinningSize = 1f;

    [SerializeField] private Decal _gridDecal;

    private static readonly int ShaderIdSize = Shader.PropertyToID("_SphereSize");
    private static readonly int ShaderIdWorldOffset = Shader.PropertyToID("_WorldOffset");

    public void SetSize(float size)
    {
        _targetSize = size;
    }

    /// <summary>
    /// Only enabling from a disabled state reactivates the object and restarts both timers.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        if (_isEnabled != enabled & enabled)
        {
            gameObject.SetActive(true);
            _enabledTimer = 0;
            _spinTimer = 0;
        }
        _isEnabled = enabled;
        
    }

    private void Awake()
    {
        _gridDecal.m_Material = Instantiate(_gridDecal.m_Material);
    }

    private bool _isEnabled;
    private float _enabledTimer;
    private float _spinTimer;
    private void Update()
    {
        // The main timer opens in about 0.33 s, while the spin timer below takes about 1.5 s at
        // rate 0.66.
        _enabledTimer += _isEnabled ? Time.deltaTime * 3f : -Time.deltaTime *6f;
        _enabledTimer = Mathf.Clamp01(_enabledTimer);

        _spinTimer += _isEnabled ? Time.deltaTime * 0.66f : -Time.deltaTime * 5f;
        _spinTimer = Mathf.Clamp01(_spinTimer);
        
        if (_enabledTimer < 1)
        {
            _currentSize = Mathf.LerpUnclamped(0.01f, _targetSize, animScaleCurve.Evaluate(_enabledTimer));
        }
        else
        {
            // Once fully open, the size follows _targetSize directly, so SetSize then takes effect
            // immediately.
            _currentSize = _targetSize;
        }
        innerCircle.localScale = new float3(_currentSize);
        
        _currentSpinningSize = Mathf.LerpUnclamped(0.01f, _targetSize, animSecondScaleCurve.Evaluate(_spinTimer));
        spinningCircle.localScale = new float3(_currentSpinningSize);
        
        _gridDecal.transform.localScale = new Vector3(_currentSpinningSize + 1f, _currentSpinningSize + 1f, _currentSpinningSize + 1f);
        // Half the inner size minus one, floored at zero: a size of 4 gives 1, and any size up to
        // 2 gives 0.
        _gridDecal.m_Material.SetFloat(ShaderIdSize, Mathf.Max(_currentSize*0.5f - 1,0));
        _gridDecal.m_Material.SetVector(ShaderIdWorldOffset, transform.position);

        float a = Mathf.Sin(Time.time * 0.2f);
        
        // Euler angles in degrees, times 6 per second: x turns 4.8°/s, y swings within ±6°/s, and
        // z follows the spin curve.
        spinningCircle.Rotate(new Vector3(0.8f,a,animSpinCurve.Evaluate(_spinTimer)) * (Time.deltaTime * 6f),Space.Self);

        if (!_isEnabled && _enabledTimer < float.Epsilon)
        {
            gameObject.SetActive(false);
        }
    }
}
