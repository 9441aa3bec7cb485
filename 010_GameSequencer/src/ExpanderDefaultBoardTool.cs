/*
 * Default tool that listens for the expand-menu button while it is active. It subscribes in Begin
 * and unsubscribes in End and OnDisable. A press marks the space hint as used and switches to the
 * expanded UI tool.
 */
using UnityEngine.InputSystem;

public class ExpanderDefaultBoardTool : BoardTool
{
	public override void Begin()
	{
		SubscribeButton(ControllerManager.Modifiers.BtnExpandMenu, ExpandButtonClick);
	}

	public override void End()
	{
		SubscribeButton(ControllerManager.Modifiers.BtnExpandMenu, ExpandButtonClick, unsubscribe: true);
	}

	private void ExpandButtonClick(InputAction.CallbackContext arg1, ControllerManager.Button.ButtonInputState arg2)
	{
		// Only the Down state acts; other input states for the button are ignored.
		if (arg2 == ControllerManager.Button.ButtonInputState.Down)
		{
			UI_HitSpaceToOpen._hasBeenPressed = true;
			SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<ExpandedUIBoardTool>(BoardToolManager.Type.Expander);
		}
	}

	private void OnDisable()
	{
		// Unsubscribing here as well keeps the handler from staying attached when the component is
		// disabled without End running.
		SubscribeButton(ControllerManager.Modifiers.BtnExpandMenu, ExpandButtonClick, unsubscribe: true);
	}
}
