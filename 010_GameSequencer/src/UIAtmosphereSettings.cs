/*
 * Atmosphere settings panel. While enabled, it copies the atmosphere manager's current data into
 * its sliders, knobs and dropdowns, and it forwards user changes back as static AtmosphereManager
 * calls. Controls are updated with SetValueWithoutNotify, so refreshing them from manager data
 * does not fire their change handlers and send the values back. Edit-state changes are
 * re-broadcast through two UnityEvents, one carrying the value and one its inverse, so objects
 * wired in the inspector can show or hide. Disabling the panel unsubscribes and ends editing
 * through CancelEdits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Bounce.Singletons;
using GameChat;

public class UIAtmosphereSettings : MonoBehaviour
{
	/// <summary>
	/// Serializable so that a bool UnityEvent can be wired in the inspector.
	/// </summary>
	[Serializable]
	public class OnBoolChanged : UnityEvent<bool>
	{
	}

	[SerializeField, Header("Audio")]
	private Slider _musicVolumeSlider = null;
	[SerializeField]
	private Slider _ambientMusicVolumeSlider = null;
	[SerializeField]
	private UI_MusicSelectionDropdown _musicDropDown = null;
	[SerializeField]
	private UI_MusicSelectionDropdown _ambientMusicDropDown = null;

	[SerializeField, Header("Atmoshpere")]
	private UI_DailKnob _daytimeKnob = null;
	[SerializeField]
	private UI_DailKnob _sunDirKnob = null;
	[SerializeField]
	private UI_AtmosphereSkyDropdown _skyCycleDropdown = null;
	[SerializeField]
	private Slider _fogMultiplerSlider = null;
	[SerializeField]
	private UI_SliderText _exposureSlider = null;

	[SerializeField, Header("PostEffect")]
	private Slider _postEffectAmountKnob = null;

	[SerializeField]
	private UI_AtmosphereEffectDropdown _effectDropdown = null;

	[SerializeField, Header("OnEditing")]
	private OnBoolChanged OnEditChange = null;

	[SerializeField]
	private OnBoolChanged OnEditChangeInverted = null;

	private void OnEnable()
	{
		// Unsubscribing first avoids duplicate handlers if OnEnable repeats. The panel then syncs
		// to the current data and edit state instead of waiting for the next event.
		AtmosphereManager.OnAtmosphereDataChanged -= AtmosphereManager_OnAtmosphereDataChanged;
		AtmosphereManager.OnAtmosphereDataChanged += AtmosphereManager_OnAtmosphereDataChanged;
		AtmosphereManager.OnEditStatusChanged -= AtmosphereManager_OnEditStatusChanged;
		AtmosphereManager.OnEditStatusChanged += AtmosphereManager_OnEditStatusChanged;
		ApplyChangesToNobs(AtmosphereManager.GetCurrentReferenceData());
		OnEditChange?.Invoke(AtmosphereManager.IsEditing);
		OnEditChangeInverted?.Invoke(!AtmosphereManager.IsEditing);
	}

	private void AtmosphereManager_OnEditStatusChanged(bool value)
	{
		OnEditChange?.Invoke(value);
		OnEditChangeInverted?.Invoke(!value);
	}

	private void AtmosphereManager_OnAtmosphereDataChanged(TaleSpire.Atmosphere.AtmosphereReferenceData obj)
	{
		ApplyChangesToNobs(obj);
	}

	/// <summary>
	/// Pushes every stored value into the UI. The day cycle and post effect dropdowns keep their
	/// selection when the data has no entry for them.
	/// </summary>
	private void ApplyChangesToNobs(TaleSpire.Atmosphere.AtmosphereReferenceData obj)
	{
		_ambientMusicVolumeSlider.SetValueWithoutNotify(obj.AmbientVolume);
		_musicVolumeSlider.SetValueWithoutNotify(obj.MusicVolume);
		_daytimeKnob.SetValueWithoutNotify(obj.TimeOfDay);
		_sunDirKnob.SetValueWithoutNotify(obj.SunDirection);
		_postEffectAmountKnob.SetValueWithoutNotify(obj.PostEffectAmount);
		_fogMultiplerSlider.SetValueWithoutNotify(obj.FogMultiplier);
		_exposureSlider.SetValueWithoutNotify(obj.Exposure);

		_musicDropDown.SetValueBasedOnNGUIDWithoutNotify(obj.Music);
		_ambientMusicDropDown.SetValueBasedOnNGUIDWithoutNotify(obj.AmbientMusic);

		if (obj.DayCycle != null)
		{
			_skyCycleDropdown.SetValueBasedOnNGUIDWithoutNotify(obj.DayCycle.nGUID);
		}
		
		if (obj.Posteffect != null)
		{
			_effectDropdown.SetValueBasedOnNGUIDWithoutNotify(obj.Posteffect.nGUID);
		}
	}

	private void OnDisable()
	{
		AtmosphereManager.OnAtmosphereDataChanged -= AtmosphereManager_OnAtmosphereDataChanged;
		AtmosphereManager.OnEditStatusChanged -= AtmosphereManager_OnEditStatusChanged;
		// Closing the panel ends editing the same way as the cancel button does.
		CancelEdits();
	}

	public void SetVolume(float value)
	{
		AtmosphereManager.SetMaxVolume(value);
	}

	public void SetAmbientVolume(float value)
	{
		AtmosphereManager.SetMaxAmbientVolume(value);
	}

	public void SetEffectVolume(float value)
	{
		AtmosphereManager.SetMaxEffectVolume(value);
	}

	public void ResetToDefault()
	{
		// Calls the singleton instance, unlike the setters, which use static AtmosphereManager
		// methods.
		SimpleSingletonBehaviour<AtmosphereManager>.Instance.ApplyDefaultAtmosphere();
	}

	public void SetDayTime(float value)
	{
		AtmosphereManager.SetTimeOfDay(value);
	}

	public void SetSunDirection(float value)
	{
		AtmosphereManager.SetSunDirection(value);
	}

	public void SetPostEffectWeight(float value)
	{
		AtmosphereManager.SetPostEffectWeight(value);
	}

	public void SetFogMultiplier(float value)
	{
		AtmosphereManager.SetFogMultiplier(value);
	}

	public void SetExposure(float value)
	{
		AtmosphereManager.SetExposure(value);
	}

	public void CreateBlockFromAtmosphere()
	{
		// Switches the board tool manager to the GM block placer tool in normal mode.
		SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<GMBlockPlacerBoardTool>(BoardToolManager.Type.Normal);
	}

	public void ForceNetworkUpdate()
	{
		AtmosphereManager.ForceUpdateOverNetwork();
	}

	/// <summary>
	/// ApplyEdits and CancelEdits differ only in the flag they pass to EndEditAtmosphere: false
	/// here and true there.
	/// </summary>
	public void ApplyEdits()
	{
		SimpleSingletonBehaviour<AtmosphereManager>.Instance.EndEditAtmosphere(false);
	}

	public void CancelEdits()
	{
		SimpleSingletonBehaviour<AtmosphereManager>.Instance.EndEditAtmosphere(true);
	}

	public void GoToGMBlock()
	{
		SimpleSingletonBehaviour<AtmosphereManager>.Instance.GoToBlock();
	}

	/// <summary>
	/// Modulo that stays non-negative for a negative a and a positive b. For example, Mod(-30, 360)
	/// is (-30 + 360) % 360 = 330.
	/// </summary>
	private float Mod(float a, float b)
	{
		return (a % b + b) % b;
	}
}
