/*
 * Shows a slider value as text in the invariant culture, using an N pattern with decimalPlaces
 * clamped to 0–5 and wrapped by the format string.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_SliderText : MonoBehaviour
{
	private readonly IFormatProvider culture = System.Globalization.CultureInfo.InvariantCulture;

	private readonly string[] _decimalPlacesArray = new string[] { "N0", "N1", "N2", "N3", "N4", "N5" };

	[SerializeField]
	private TextMeshProUGUI text;

	[SerializeField]
	private int decimalPlaces = 1;

	[SerializeField]
	private string format = "{0}";

	[SerializeField]
	private Slider _slider;

	public void UpdateString(float value)
	{
		// For example, decimalPlaces 1, format "{0}%" and the value 12.345 give "12.3%". A
		// decimalPlaces of 9 is clamped to 5.
		decimalPlaces = Mathf.Clamp(decimalPlaces, 0, _decimalPlacesArray.Length - 1);
		text.SetText( string.Format(format, value.ToString(_decimalPlacesArray[decimalPlaces], culture)) );
	}

	public void SetValueWithoutNotify(float value)
	{
		if (_slider != null)
		{
			_slider.SetValueWithoutNotify(value);
			UpdateString(value);
		}
	}

	public float Value
	{
		get { return _slider.value; }
	}
}
