using TaleSpire.Atmosphere;
using UnityEngine;

/// <summary>
/// Shows the atmosphere that AtmosphereManager sets: the day cycle's sky, sun, light and fog
/// colours sampled at the time of day, the sun turned to its direction, and the fog and exposure
/// scaled. A new day cycle blends in from the one shown over the transition time.
/// </summary>
public class AtmosphereApplier : MonoBehaviour
{
    private static readonly int SkyColorId = Shader.PropertyToID("_SkyColor");
    private static readonly int SunColorId = Shader.PropertyToID("_SunColor");

    [SerializeField] private Light _sun;
    [SerializeField] private float _transitionTime = 1f;
    [SerializeField] private float _baseFogDensity = 0.01f;

    private DayCycleData _previous;
    private DayCycleData _next;
    private float _blend = 1f;
    private float _timeOfDay;
    private float _sunDirection;
    private float _fogMultiplier = 1f;
    private float _exposure = 1f;

    /// <summary>
    /// The day cycle shown now becomes the one blended from; the first one is shown at once.
    /// </summary>
    public void SetNextDayCycleData(DayCycleData data)
    {
        _previous = _next ?? data;
        _next = data;
        _blend = _previous == _next ? 1f : 0f;
        Apply();
    }

    /// <summary>
    /// normalizedTime runs from 0 to 1 over the day.
    /// </summary>
    public void ApplyTime(float normalizedTime)
    {
        _timeOfDay = normalizedTime;
        Apply();
    }

    /// <summary>
    /// The sun's heading in degrees around the up axis.
    /// </summary>
    public void SetSunDir(float degrees)
    {
        _sunDirection = degrees;
        Apply();
    }

    public void SetFogMultiplier(float multiplier)
    {
        _fogMultiplier = multiplier;
        Apply();
    }

    public void SetExposure(float value)
    {
        _exposure = value;
        Apply();
    }

    private void Update()
    {
        if (_blend >= 1f)
            return;

        _blend = _transitionTime > 0f ? Mathf.Min(1f, _blend + Time.deltaTime / _transitionTime) : 1f;
        Apply();
    }

    private void Apply()
    {
        if (_next == null)
            return;

        float samplePoint = _timeOfDay;

        Shader.SetGlobalColor(SkyColorId, DayCycleData.LerpGradient(_previous.SkyColor, _next.SkyColor, samplePoint, _blend) * _exposure);
        Shader.SetGlobalColor(SunColorId, DayCycleData.LerpGradient(_previous.SunColor, _next.SunColor, samplePoint, _blend));

        Color fogAndAmbient = DayCycleData.LerpGradient(_previous.FogAndAmbient, _next.FogAndAmbient, samplePoint, _blend);
        RenderSettings.ambientLight = fogAndAmbient * _exposure;
        RenderSettings.fogColor = fogAndAmbient;
        RenderSettings.fogDensity = _baseFogDensity * _fogMultiplier;

        if (_sun != null)
        {
            _sun.color = DayCycleData.LerpGradient(_previous.SunLightColor, _next.SunLightColor, samplePoint, _blend);
            _sun.intensity = DayCycleData.LerpCurve(_previous.SunLightIntencity, _next.SunLightIntencity, samplePoint, _blend) * _exposure;
            // The sun rises at a quarter of the day and sets at three quarters.
            _sun.transform.rotation = Quaternion.Euler(samplePoint * 360f - 90f, _sunDirection, 0f);
        }
    }
}
