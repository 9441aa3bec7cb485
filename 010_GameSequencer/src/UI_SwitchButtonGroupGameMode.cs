/*
 * Keeps a switch group's selection matching the play mode. When PlayMode changes state, the button
 * at that state's ID is selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SwitchButtonGroupGameMode : MonoBehaviour
{
	private void Start()
	{
		this._group = base.GetComponent<UI_SwitchButtonGroup>();
		PlayMode.OnStateChange -= this.OnAction;
		PlayMode.OnStateChange += this.OnAction;
	}

	private void OnDestroy()
	{
		PlayMode.OnStateChange -= this.OnAction;
	}

	private void OnAction(PlayMode.State state)
	{
		Button[] componentsInChildren = base.GetComponentsInChildren<Button>();
		// Uses the setter, so the buttons are recolored but the group's switch events are not
		// raised. State IDs index the child buttons in GetComponentsInChildren order.
		this._group.SelectedButton = componentsInChildren[state.ID];
	}

	private UI_SwitchButtonGroup _group;
}
