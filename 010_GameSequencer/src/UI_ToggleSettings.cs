/*
 * Lets a UI event open or close the settings panel.
 */
using UnityEngine;

public class UI_ToggleSettings : MonoBehaviour
{
	public void ToggleSettings(){
		GameSettings.ToggleOpen();
	}
}
