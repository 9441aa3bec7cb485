using UnityEngine;

/// <summary>
/// Fades a glow on its renderer in and out: Glow(true, color) fades the renderer's colour up to
/// the given colour, Glow(false, ...) fades it back to clear; the renderer is hidden while fully
/// faded out.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class IndicatorGlowfader : MonoBehaviour
{
    private static readonly int ShaderColorId = Shader.PropertyToID("_Color");

    [SerializeField] private float _fadeSpeed = 4f;

    private Renderer _renderer;
    private MaterialPropertyBlock _propertyBlock;
    private Color _color;
    private bool _glowing;
    private float _amount;

    private void Awake()
    {
        _renderer = GetComponent<Renderer>();
        _propertyBlock = new MaterialPropertyBlock();
        _renderer.enabled = false;
    }

    public void Glow(bool value, Color color)
    {
        _glowing = value;
        _color = color;
        if (value)
        {
            _renderer.enabled = true;
        }
    }

    private void Update()
    {
        _amount = Mathf.MoveTowards(_amount, _glowing ? 1f : 0f, Time.deltaTime * _fadeSpeed);
        var color = _color;
        color.a *= _amount;
        _propertyBlock.SetColor(ShaderColorId, color);
        _renderer.SetPropertyBlock(_propertyBlock);
        if (!_glowing && _amount <= 0f)
        {
            _renderer.enabled = false;
        }
    }
}
