/*
 * Forwards SetText to a serialized label, so other objects can set it through this reference.
 */
using TMPro;
using UnityEngine;

public class UI_LabelReference : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI label;

	public void SetText(string value)
	{
		label.SetText(value);
	}
}
