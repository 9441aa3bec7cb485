/*
 * Controls the board's water plane and the effects of the camera entering it. Static methods raise
 * static events that every enabled instance subscribes to. ChangeWaterLevel sets a target height
 * that LateUpdate eases toward and publishes as CurHeight and a global shader value.
 * CheckIfShouldBeUnderWater, run for the active camera, switches build display materials, sets the
 * post-process weight, and starts or stops the underwater low-pass audio effect.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.PostProcessing;

public class WaterPlane : MonoBehaviour
{
    public static event Action<float> WaterLevelChangeEvent;
    public static event Action<bool>  EnterWaterEvent;
    public static event Action<bool>  BuildDisplayToggleEvent;
    /// <summary>
    /// Private, so only CheckIfShouldBeUnderWater raises it; it carries the post-process blend
    /// weight.
    /// </summary>
    private static event Action<float>  WaterTransitionEvent;
    
    private Tweening.Tween _tweenWater;

    [SerializeField] private          Transform     water;
    [SerializeField] private          ParticleSystem particles;
    [SerializeField] private          Renderer      _waterRenderer;
    [SerializeField] private          PostProcessVolume _postVolume;
    [SerializeField] private          AudioMixerGroup _audioMixerGroup;
    [SerializeField] private   Material mat_water;
    [SerializeField] private   Material mat_buildWater;

    private static readonly int _timeValue = Shader.PropertyToID("_TimeValue");
    private static readonly int GWaterPlaneHeight = Shader.PropertyToID("G_WaterPlaneHeight");

    private float _waterMaterialWobble = 0;
    private Tweening.Tween _waterAudioEffectTween;

    private float _targetHeight;
    /// <summary>
    /// Static, so enter and leave events fire only on changes, shared across all instances.
    /// </summary>
    private static bool _isUnderWater;
    private static bool _isCurrentlyInBuildDisplay;
    public static bool UseBuildDisplay { get; private set; }

    private Transform _transform;
    public static float CurHeight { get; private set; }

    private void Awake()
    {
        _transform = transform;
    }

    /// <summary>
    /// Each handler is removed before it is added, so re-enabling never subscribes it twice.
    /// </summary>
    private void OnEnable()
    {
        WaterLevelChangeEvent -= MoveWaterPlane;
        WaterLevelChangeEvent += MoveWaterPlane;

        EnterWaterEvent -= OnEnterWaterEvent;
        EnterWaterEvent += OnEnterWaterEvent;

        WaterTransitionEvent -= OnWaterTransitionEvent;
        WaterTransitionEvent += OnWaterTransitionEvent;

        BuildDisplayToggleEvent -= OnBuildWaterToggleEvent;
        BuildDisplayToggleEvent += OnBuildWaterToggleEvent;
    }

    private void OnDisable()
    {
        WaterLevelChangeEvent -= MoveWaterPlane;
        EnterWaterEvent -= OnEnterWaterEvent;
        WaterTransitionEvent -= OnWaterTransitionEvent;
        BuildDisplayToggleEvent -= OnBuildWaterToggleEvent;
        // Stops any running underwater audio tween when the plane is disabled.
        _waterAudioEffectTween?.Destroy();
    }

    private void LateUpdate()
    {
        // Moves a fraction deltaTime × 8 of the remaining gap each frame. At 60 fps that is about
        // 13%, so a change from 0 to 1 reaches about 0.13 after one frame.
        CurHeight = Mathf.Lerp(CurHeight, _targetHeight, Time.deltaTime * 8);
        Vector3 pos = _transform.localPosition;
        pos.y = CurHeight;
        _transform.localPosition = pos;

        // Optimisation on show/hide
        water.gameObject.SetActive(CurHeight > 0.01f);

        // The wobble time only advances outside build display, so it pauses while the build
        // material is shown.
        if (!_isCurrentlyInBuildDisplay)
        {
            _waterMaterialWobble += Time.deltaTime * 0.1f;
            _waterRenderer.material.SetFloat(_timeValue, _waterMaterialWobble);
        }

        Shader.SetGlobalFloat(GWaterPlaneHeight, CurHeight);
    }

    public static void ToggleBuildDisplay(bool value)
    {
        UseBuildDisplay = value;
    }

    private static bool CheckBuildMode()
    {
        return BoardBuilder.InBuilderMode && UseBuildDisplay;
    }

    /// <summary>
    /// Only the active camera counts. Build display treats the surface as height 0, and the camera
    /// is underwater when it sits below surface + 0.1.
    /// </summary>
    public static void CheckIfShouldBeUnderWater(Vector3 cameraPos, Camera cam)
    {
        if (cam != ActiveCameraManager.ActiveCamera)
            return;

        bool newBuildDisplay = CheckBuildMode();
        if (_isCurrentlyInBuildDisplay != newBuildDisplay)
        {
            _isCurrentlyInBuildDisplay = newBuildDisplay;
            BuildDisplayToggleEvent?.Invoke(_isCurrentlyInBuildDisplay);
        }

        float curHeight = _isCurrentlyInBuildDisplay ? 0f : CurHeight;
        float height = cameraPos.y - (curHeight + .1f);
        // Weight ramps over 0.25 units above surface + 0.1. For example, a camera 0.1 above that
        // point gives clamp01(0.4), so the post-process weight is 0.6.
        height = Mathf.Clamp01(height * 4);
        WaterTransitionEvent?.Invoke(1f - height);

        if (cameraPos.y < curHeight + .1f)
        {
            if (!_isUnderWater)
            {
                EnterWaterEvent?.Invoke(true);
                _isUnderWater = true;
            }
        }
        else
        {
            if (_isUnderWater)
            {
                EnterWaterEvent?.Invoke(false);
                _isUnderWater = false;
            }
        }
    }

    /// <summary>
    /// Only sets the target height; the plane actually moves in LateUpdate.
    /// </summary>
    public static void ChangeWaterLevel(float height)
    {
        WaterLevelChangeEvent?.Invoke(height);
    }

    private void OnBuildWaterToggleEvent(bool obj)
    {
        _waterRenderer.sharedMaterial = obj ? mat_buildWater : mat_water;
    }

    private void OnWaterTransitionEvent(float value)
    {
        _postVolume.weight = value;
    }

    private void OnEnterWaterEvent(bool obj)
    {
        if (obj)
        {
            _waterAudioEffectTween?.Destroy();
            // Replaces any previous tween with one built from 400 and 20000 that drives the
            // mixer's LowPassFrequency; leaving the water destroys it and sets 20000 directly.
            _waterAudioEffectTween = Tweening.Tween.to(400f, 20000f, 60f, Tweening.Tween.EaseType.easeInCubic, tween =>
            {
                _audioMixerGroup.audioMixer.SetFloat("LowPassFrequency", (float)tween.Value);
            });
        }
        else
        {
            _waterAudioEffectTween?.Destroy();
            _audioMixerGroup.audioMixer.SetFloat("LowPassFrequency", 20000f);
        }
    }

    private void MoveWaterPlane(float height)
    {
        _targetHeight = height;
    }
}
