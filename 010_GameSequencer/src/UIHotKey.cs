/*
 * Binds a named input action from an action map to a UnityEvent and shows the action's current
 * binding text on a label. The Start coroutine waits until the controller manager and its game
 * input exist, then finds the action, subscribes to it and refreshes the label whenever a rebind
 * happens. After that, OnEnable and OnDisable add and remove the subscriptions; on the first
 * enable, before Start has run, nothing is hooked. Presses are ignored while an input field is
 * active.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Localization;

using Bounce.Singletons;

public class UIHotKey : MonoBehaviour
{
	[SerializeField]
	private UnityEvent OnHotkeyPressed = null;

	[SerializeField]
	private TextMeshProUGUI text = null;

	[SerializeField]
	public string actionName = "";

	[SerializeField]
	public string inputMap = "InGameMap";

	private bool _initialEnable = true;

	private InputAction _inputAction;

	private void OnEnable()
	{
		// If the object is enabled again before setup has found an action, the wait restarts,
		// because Unity stops coroutines when an object is disabled.
		if (!_initialEnable && _inputAction == null)
		{
			StartCoroutine(Start());
			return;
		}
		_initialEnable = false;
		
		if(_inputAction == null)
		{
			return;
		}
		
		_inputAction.performed -= InputActionOnperformed;
		_inputAction.performed += InputActionOnperformed;
		
		ControllerManager.OnInputRebind -= OnInputRebind;
		ControllerManager.OnInputRebind += OnInputRebind;

		text.SetText(_inputAction.GetBindingDisplayString(InputBinding.DisplayStringOptions.DontIncludeInteractions));
	}

	private void OnInputRebind(InputAction obj)
	{
		text.SetText(_inputAction.GetBindingDisplayString(InputBinding.DisplayStringOptions.DontIncludeInteractions));
	}

	private IEnumerator Start()
	{
		yield return new WaitUntil(() => ControllerManager.HasInstance && ControllerManager.GameInput != null);
		InputSetup();
	}

	private void InputActionOnperformed(InputAction.CallbackContext obj)
	{
		if (obj.phase == InputActionPhase.Performed && !MouseManager.IsInputFieldActive())
		{
			OnHotkeyPressed?.Invoke();
		}
	}

	private void OnDisable()
	{
		if (_inputAction == null)
		{
			return;
		}

		_inputAction.performed -= InputActionOnperformed;
		ControllerManager.OnInputRebind -= OnInputRebind;
	}

	private void InputSetup()
	{
		if (string.IsNullOrEmpty(inputMap))
		{
			inputMap = "InGameMap";
		}

		// An empty inputMap falls back to "InGameMap". An action name that is not found leaves
		// _inputAction null, and nothing is subscribed.
		_inputAction = ControllerManager.GameInput.asset.FindActionMap(inputMap).FindAction(actionName);
		
		if(_inputAction == null)
		{
			return;
		}
		
		_inputAction.performed -= InputActionOnperformed;
		_inputAction.performed += InputActionOnperformed;
		
		ControllerManager.OnInputRebind -= OnInputRebind;
		ControllerManager.OnInputRebind += OnInputRebind;

		text.SetText(_inputAction.GetBindingDisplayString(InputBinding.DisplayStringOptions.DontIncludeInteractions));
	}
}
