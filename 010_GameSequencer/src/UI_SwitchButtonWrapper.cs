/*
 * Passes a Button's click on as an event that carries the button itself, so one
 * UI_SwitchButtonGroup handler can tell which button was pressed.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_SwitchButtonWrapper : MonoBehaviour
{
	private void Awake()
	{
		this._button = base.GetComponent<Button>();
		if (this._button != null)
		{
			this._button.onClick.AddListener(new UnityAction(this.OnClick));
		}
	}

	private void OnClick()
	{
		UI_SwitchButtonWrapper.OnButtonClickEvent onClickEvent = this.onClick;
		if (onClickEvent == null)
		{
			return;
		}
		onClickEvent.Invoke(this._button);
	}

	private Button _button;

	/// <summary>
	/// Created with the component, so a listener can be added right after AddComponent.
	/// </summary>
	public UI_SwitchButtonWrapper.OnButtonClickEvent onClick = new UI_SwitchButtonWrapper.OnButtonClickEvent();

	[Serializable]
	public class OnButtonClickEvent : UnityEvent<Button>
	{
	}
}
