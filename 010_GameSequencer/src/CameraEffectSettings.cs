/*
 * Exposes player graphics options by driving the effects of one post-processing profile and the
 * anti-aliasing mode of one layer. In Awake each effect is fetched from the default volume's
 * profile, its enabled flag is overridden with the stored graphics setting, and a handler is
 * passed so later changes to that setting re-apply it. Depth of field is recomputed in Awake and
 * again every LateUpdate from the camera controller's static position and zoom.
 */
using System;
using Bounce.Singletons;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Random = UnityEngine.Random;

public class CameraEffectSettings : MonoBehaviour
{
    [SerializeField] private PostProcessVolume _defaultVolume;
    [SerializeField] private PostProcessLayer layer;
    [SerializeField] private AnimationCurve _dofApertureCurve;
    [SerializeField] private float _dofApertureMin;
    [SerializeField] private float _dofApertureMax;

    /// <summary>
    /// Option labels for the anti-aliasing setting, in the same order as the first three
    /// PostProcessLayer.Antialiasing values, so index 1 is FXAA.
    /// </summary>
    private string[] _antiAliasingSettingStrings = new string[] { "None", "Fast Approximate (FXAA)", "Subpixel Morphological (SMAA)" };

    private AmbientOcclusion _ambientOcclusion;
    private DepthOfField _depthOfField;
    private ChromaticAberration _chromaticAberration;
    private ScreenSpaceReflections _reflections;

    private void Awake()
    {
        _depthOfField = _defaultVolume.profile.GetSetting<DepthOfField>();
        // The returned value seeds the flag now, and the handler applies later changes.
        _depthOfField.enabled.Override(GameSettings.GraphicsCollection.GetSetting("DepthOfFieldEnabled", true, DepthOfFieldEnabledChanged));

        UpdateDepthOfField();

        _ambientOcclusion = _defaultVolume.profile.GetSetting<AmbientOcclusion>();
        _ambientOcclusion.enabled.Override(GameSettings.GraphicsCollection.GetSetting("AmbientOcclusionEnabled", true, AmbientOcclusionEnabledChanged));

        _chromaticAberration = _defaultVolume.profile.GetSetting<ChromaticAberration>();
        _chromaticAberration.enabled.Override(GameSettings.GraphicsCollection.GetSetting("ChromaticAberrationEnabled", true, ChromaticAberrationEnabledChanged));

        _reflections = _defaultVolume.profile.GetSetting<ScreenSpaceReflections>();
        // Reflections are the one effect here that defaults to off.
        _reflections.enabled.Override(GameSettings.GraphicsCollection.GetSetting("ScreenspaceReflectionsEnabled", false, ScreenSpaceReflectionsChanged));

        // The stored int is cast straight to the enum, and the lambda does the same on change; the
        // default of 1 selects FXAA.
        layer.antialiasingMode = (PostProcessLayer.Antialiasing) GameSettings.GraphicsCollection.GetSetting("SetAntiAliasingMode", 1, i => { layer.antialiasingMode = (PostProcessLayer.Antialiasing)i; }, _antiAliasingSettingStrings);
    }

    /// <summary>
    /// Each change handler treats 1 as on and any other int as off.
    /// </summary>
    private void DepthOfFieldEnabledChanged(int value)
    {
        _depthOfField.enabled.Override(value == 1);
    }

    private void AmbientOcclusionEnabledChanged(int value)
    {
        _ambientOcclusion.enabled.Override(value == 1);
    }

    private void ChromaticAberrationEnabledChanged(int value)
    {
        _chromaticAberration.enabled.Override(value == 1);
    }

    private void ScreenSpaceReflectionsChanged(int value)
    {
        _reflections.enabled.Override(value == 1);
    }

    /// <summary>
    /// Focus distance is the distance from the controller's focus point to the camera. Aperture
    /// uses the inverted zoom: with ZoomLerpValue 0.25 the curve is sampled at 0.75, and with a
    /// linear 0-to-1 curve the aperture is three quarters of the way from min to max.
    /// </summary>
    private void UpdateDepthOfField()
    {
        _depthOfField.focusDistance.value = Vector3.Distance(CameraController.ControllerPosition, CameraController.GetCamera().transform.position);
        _depthOfField.aperture.value = Mathf.Lerp(_dofApertureMin, _dofApertureMax, _dofApertureCurve.Evaluate(1f - CameraController.ZoomLerpValue));
    }

    /// <summary>
    /// LateUpdate runs after all Update calls, so the focus follows camera movement made in the
    /// same frame.
    /// </summary>
    private void LateUpdate()
    {
        UpdateDepthOfField();
    }
}
