/*
 * Flips the Toggle on the same object; setting isOn raises its onValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIToggleBtnToggler : MonoBehaviour
{
	private Toggle _toggle;
	private void Awake()
	{
		_toggle = GetComponent<Toggle>();
	}

	public void Toggle()
	{
		_toggle.isOn = !_toggle.isOn;
	}
}
