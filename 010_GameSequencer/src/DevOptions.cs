/*
 * Asset holding two developer toggles, both on, created from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DevOptions", menuName = "DevOptions")]
public class DevOptions : ScriptableObject
{
	public bool NoisyStateMachines = true;
	public bool DefaultBoardWorksInEditor = true;
}
