/*
 * Drives the photo-mode settings panel. Slider and knob callbacks either override post-processing
 * volume settings, change the camera and fog directly, or forward to AtmosphereManager.
 * SetUIValues pulls current values back into the controls without firing their callbacks.
 * TakePhoto hides the interface, captures a scaled screenshot after a short delay, and restores
 * the interface later. Switching to the orthographic camera temporarily forces depth of field and
 * fog off. The user's own choices are kept in the two _should flags so they can be restored on the
 * way back.
 */
using System;
using System.IO;
using TaleSpire.Atmosphere;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

using Slider = UnityEngine.UI.Slider;

public class GUIPhotoMode : MonoBehaviour
{
    /// <summary>
    /// User preferences, changed only by ToggleDepthOfField and ToggleFog, so temporary overrides
    /// for the ortho camera do not overwrite them.
    /// </summary>
    private bool _shouldHaveDepthOfField = true;
    private bool _shouldFogBeEnabled = true;
    /// <summary>
    /// Screenshot supersize factors chosen by _photoScaleIndex; valid indices are 0 to 2, giving
    /// 1x, 2x or 4x resolution.
    /// </summary>
    private readonly int[] _photoScaleArray = { 1, 2, 4 };

    [SerializeField] private Transform tabsParent;
    [SerializeField] private RectTransform settingsRectTransform;
    [SerializeField] private Camera         camera;
    [SerializeField] private PostProcessLayer postLayer;
    [SerializeField] private Canvas         canvas;

    [Header("Camera Settings")]
    [SerializeField] private Slider uiFocusDistance;
    [SerializeField] private Slider uiAperture;
    [SerializeField] private Slider uiExposure;
    [SerializeField] private Slider uiFov;
    [SerializeField] private Slider uiVignette;
    [SerializeField] private Slider uiChromAbr;
    [SerializeField] private UI_SwitchButtonGroup cameraTypeSwitchButtonGroup;

    [Header("Atmosphere")]
    [SerializeField] private UI_DailKnob daytimeKnob;
    [SerializeField] private UI_DailKnob sunDirKnob;
    [SerializeField] private UI_AtmosphereSkyDropdown skyCycleDropdown;
    [SerializeField] private Slider fogMultiplerSlider;

    [SerializeField]
    [Header("PostEffect")]
    private Slider postEffectAmountKnob;
    [SerializeField] private UI_AtmosphereEffectDropdown effectDropdown;

    [SerializeField] private PostProcessVolume volume;

    [Header("Other")]
    [SerializeField] private TMP_Dropdown _antiAliasingDropDown;

    [SerializeField] private GameObject           dofUIOccluder;
    [SerializeField] private GameObject           fovUIOccluder;
    [SerializeField] private GraphicRaycaster     graphicsRayCaster;
    [SerializeField] private PhotoMode            photoMode;
    [SerializeField] private Renderer _gridCamCircleIndicatorRenderer;

    /// <summary>
    /// Filled in Awake from the volume profile; every setter below writes into these shared profile
    /// settings.
    /// </summary>
    private DepthOfField     _depthOfField;
    private ColorGrading     _colorGrading;
    private ChromaticAberration _chromaAber;
    private Vignette _vignette;

    private int  _photoScaleIndex;
    /// <summary>
    /// Set for the whole two-second window of TakePhoto, so repeated presses during a capture are
    /// ignored.
    /// </summary>
    private bool _photoInProgress;
    private string _path;

    /// <summary>
    /// Every control is set with a WithoutNotify call so refreshing the panel does not call back
    /// into the setters and re-apply the values. The anti-aliasing dropdown index is the
    /// PostProcessLayer.Antialiasing enum value.
    /// </summary>
    public void SetUIValues()
    {
        _antiAliasingDropDown.SetValueWithoutNotify((int)postLayer.antialiasingMode);

        SetSliderUIValue(uiFocusDistance, _depthOfField.focusDistance.value);
        SetSliderUIValue(uiAperture, _depthOfField.aperture.value);
        SetSliderUIValue(uiFov, camera.fieldOfView);
        SetSliderUIValue(uiVignette, _vignette.intensity.value);
        SetSliderUIValue(uiChromAbr, _chromaAber.intensity.value);

        var reference = AtmosphereManager.GetCurrentReferenceData();

        // With no atmosphere reference, the atmosphere controls and the exposure slider keep
        // whatever they last showed.
        if (reference != null)
        {
            daytimeKnob.SetValueWithoutNotify(reference.TimeOfDay);
            sunDirKnob.SetValueWithoutNotify(reference.SunDirection);
            postEffectAmountKnob.SetValueWithoutNotify(reference.PostEffectAmount);
            fogMultiplerSlider.SetValueWithoutNotify(reference.FogMultiplier);

            SetSliderUIValue(uiExposure, reference.Exposure);

            if (reference.DayCycle != null)
            {
                skyCycleDropdown.SetValueBasedOnNGUIDWithoutNotify(reference.DayCycle.nGUID);
            }

            if (reference.Posteffect != null)
            {
                effectDropdown.SetValueBasedOnNGUIDWithoutNotify(reference.Posteffect.nGUID);
            }
        }

        cameraTypeSwitchButtonGroup.SetIndexWithoutNotify((int)photoMode.GetCameraControlStyle());
    }

    /// <summary>
    /// Updates the slider's child text label as well, since that label is not updated by
    /// SetValueWithoutNotify.
    /// </summary>
    private void SetSliderUIValue(Slider slider, float value)
    {
        slider.SetValueWithoutNotify(value);
        slider.GetComponentInChildren<UI_SliderText>().UpdateString(value);
    }

    #region - UI Calls -
    public void SetPostEffectWeight(float value) => AtmosphereManager.SetPostEffectWeight(value);
    public void SetFieldOfView(float value) => camera.fieldOfView = value;
    public float GetFieldOfView() => camera.fieldOfView;

    public void ToggleDepthOfField(bool value)
    {
        // Override also sets the parameter's override state, so the volume applies the value
        // instead of the profile default.
        _depthOfField.enabled.Override(value);
        _shouldHaveDepthOfField = value;
    }

    public float GetFocusDistance() => _depthOfField.focusDistance.value;

    public void SetFocusDistance(float distance) => _depthOfField.focusDistance.Override(distance);

    public void SetFogDensity(float value) => AtmosphereManager.SetFogMultiplier(value);

    public void SetAperture(float value) => _depthOfField.aperture.Override(value);
    
    public float GetAperture() => _depthOfField.aperture.value;
    
    public void SetChromaticAberration(float value) => _chromaAber.intensity.Override(value);
    
    public float GetChromaticAberration() => _chromaAber.intensity.value;
    
    public void SetVignette(float value) => _vignette.intensity.Override(value);
    
    public float GetVignette() => _vignette.intensity.value;

    public void SetExposure(float value) => AtmosphereManager.SetExposure(value);

    public void ClosePhotoMode() => BoardToolManager.CurrentTool.SwitchToOwnDefaultTool();

    public void SetDayTime(float value) => AtmosphereManager.SetTimeOfDay(value);

    public void SetSunDirection(float value) => AtmosphereManager.SetSunDirection(value);

    public void ToggleFog(bool value)
    {
        RenderSettings.fog = value;
        postLayer.fog.enabled = value;
        _shouldFogBeEnabled = value;
    }

    /// <summary>
    /// Changes fog without recording the preference, so leaving the ortho camera can put back the
    /// value stored by ToggleFog.
    /// </summary>
    public void ToggleTempFog(bool value)
    {
        RenderSettings.fog = value;
        postLayer.fog.enabled = value;
    }

    public void ResetToBoardAtmosphere() => AtmosphereManager.RevertToCurrentBoardSessionAtmosphere();

    public void SetAntiAliasingMode(int settingIndex) => postLayer.antialiasingMode = (PostProcessLayer.Antialiasing)settingIndex;

    public void SetPhotoScale(int value) => _photoScaleIndex = value;

    /// <summary>
    /// Flow: hide the interface, build the file path, then capture after 0.2 s. The 2 s callback
    /// clears the busy flag and shows the interface again. The capture runs in a delayed call so it
    /// happens on a later frame, after the hidden canvas has taken effect.
    /// </summary>
    public void TakePhoto()
    {
        if (_photoInProgress)
            return;

        ShowGUI(false);

        Canvas.ForceUpdateCanvases();

        string myPhotos = FileB.EnsureDir(Path.Combine(UnityEngine.Application.dataPath, "Photos"));
        // The name is TS_ followed by the current Unix time in seconds. The two-second busy window
        // keeps one instance from producing two photos in the same second.
        _path = Path.Combine(myPhotos, $"TS_{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}.png");

        _photoInProgress = true;

        Tweening.Tween.delayedCall(0.2f, () =>
        {
            // An out-of-range _photoScaleIndex throws here inside the delayed call. By then the
            // busy flag is already set, and the second callback still restores the interface.
            ScreenCapture.CaptureScreenshot(_path, _photoScaleArray[_photoScaleIndex]);
            GUIUtility.systemCopyBuffer = _path;
            SystemMessage.DisplayInfoText($"<b>Path was copied into the Clipboard</b>\n {_path}", 3);
        });

        Tweening.Tween.delayedCall(2, () =>
        {
            _photoInProgress = false;
            ShowGUI(true);
        });
    }

    /// <summary>
    /// Also hides the grid camera indicator and the system message object, so neither appears in a
    /// captured photo.
    /// </summary>
    public void ShowGUI(bool value)
    {
        canvas.enabled              = value;
        graphicsRayCaster.enabled   = value;
        _gridCamCircleIndicatorRenderer.enabled = value;

        if (SystemMessage.HasInstance)
        {
            SystemMessage.Instance.gameObject.SetActive(value);
        }
    }

    public void ToggleUI() => ShowGUI(!canvas.enabled);

    #endregion

    private void Awake()
    {
        _depthOfField = volume.profile.GetSetting<DepthOfField>();
        _chromaAber = volume.profile.GetSetting<ChromaticAberration>();
        _vignette = volume.profile.GetSetting<Vignette>();
    }

    private void OnEnable()
    {
        // Removing the handler before adding it keeps repeated enables from subscribing twice.
        PhotoMode.OnPhotoModeChangeFromTo -= PhotoModeOnOnPhotoModeChangeFromTo;
        PhotoMode.OnPhotoModeChangeFromTo += PhotoModeOnOnPhotoModeChangeFromTo;

        var anchoredPosition = settingsRectTransform.anchoredPosition;
        // Resets the settings panel to its top position each time the panel opens.
        anchoredPosition.y             = 0;
        settingsRectTransform.anchoredPosition = anchoredPosition;

        SetUIValues();

        UIScaleChange(GameSettings.UIScale);

        GameSettings.OnUIScaleChange -= UIScaleChange;
        GameSettings.OnUIScaleChange += UIScaleChange;
    }

    private void UIScaleChange(float scale)
    {
        GetComponent<UnityEngine.UI.CanvasScaler>().scaleFactor = scale;
    }

    private void OnDisable()
    {
        PhotoMode.OnPhotoModeChangeFromTo -= PhotoModeOnOnPhotoModeChangeFromTo;
        GameSettings.OnUIScaleChange -= UIScaleChange;
        // Ensures the interface is visible again if the panel is disabled mid-capture.
        ShowGUI(true);
    }

    /// <summary>
    /// Undoes the effects of the style being left, then applies the effects of the new one, then
    /// refreshes the controls. Leaving OrthoCam restores depth of field and fog from the saved
    /// preferences. Entering OrthoCam disables both without touching those preferences and covers
    /// the depth-of-field and field-of-view controls with occluders.
    /// </summary>
    private void PhotoModeOnOnPhotoModeChangeFromTo(PhotoMode.CameraControlStyle from, PhotoMode.CameraControlStyle to)
    {
        switch (from)
        {
            case PhotoMode.CameraControlStyle.FreeCam:
                fovUIOccluder.SetActive(false);
                break;

            case PhotoMode.CameraControlStyle.OrthoCam:
                ToggleDepthOfField(_shouldHaveDepthOfField);
                ToggleFog(_shouldFogBeEnabled);
                dofUIOccluder.gameObject.SetActive(false);
                fovUIOccluder.SetActive(false);
                break;
        }

        switch (to)
        {
            case PhotoMode.CameraControlStyle.FreeCam:
                fovUIOccluder.SetActive(true);
                break;
            
            case PhotoMode.CameraControlStyle.OrthoCam:
                _depthOfField.enabled.Override(false);
                dofUIOccluder.gameObject.SetActive(true);
                fovUIOccluder.SetActive(true);
                ToggleTempFog(false);
                break;
        }

        SetUIValues();
    }

    /// <summary>
    /// Activates only the child at index and deactivates every other child; an index outside the
    /// range leaves all tabs hidden.
    /// </summary>
    public void SwitchTab(int index)
    {
        for (int i = 0; i < tabsParent.childCount; i++)
        {
            if (i == index)
            {
                tabsParent.GetChild(i).gameObject.SetActive(true);
                continue;
            }

            tabsParent.GetChild(i).gameObject.SetActive(false);
        }
    }
}
