/*
 * Single-choice button group: one button at a time is tinted _selectedColor and the rest
 * _normalColor. A change of choice raises onSwitch with the button and onSwitchIndex with its
 * position. Clicks reach OnClick through a UI_SwitchButtonWrapper that Setup adds to each button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_SwitchButtonGroup : MonoBehaviour
{
	public Button SelectedButton
	{
		get
		{
			return this._selectedButton;
		}
		set
		{
			this._selectedButton = value;
			if (this._selectedButton == null)
			{
				this.ColorNthAsSelected(-1);
				return;
			}
			// IndexOf gives -1 for a button outside the list, which tints every button normal.
			this.ColorNthAsSelected(this._buttons.IndexOf(this._selectedButton));
		}
	}

	private void Start()
	{
		this.Setup(false);
	}

	private void OnClick(Button button)
	{
		// The events fire only when the selection actually changes.
		if (this.SelectedButton != button)
		{
			this.SelectedButton = button;
			UI_SwitchButtonGroup.ButtonPressEvent onSwitch = this.onSwitch;
			if (onSwitch != null)
			{
				onSwitch.Invoke(this.SelectedButton);
			}
			UI_SwitchButtonGroup.OnButtonClickIndexEvent onSwitchIndex = this.onSwitchIndex;
			if (onSwitchIndex == null)
			{
				return;
			}
			onSwitchIndex.Invoke(this._buttons.IndexOf(this.SelectedButton));
		}
	}

	public void Click(int index)
	{
		if (index < this._buttons.Count)
		{
			this.OnClick(this._buttons[index]);
		}
	}

	public void SetIndexWithoutNotify(int index)
	{
		// Before Setup runs, the index is saved and Setup applies it through OnClick, which raises
		// the events. After that, it selects silently.
		if (!this._started)
		{
			this._preStartSelectedIndex = index;
			return;
		}
		if (index < this._buttons.Count)
		{
			this.SelectedButton = this._buttons[index];
			this.ColorNthAsSelected(index);
		}
	}

	private void ColorNthAsSelected(int index)
	{
		for (int i = 0; i < this._buttons.Count; i++)
		{
			if (i == index)
			{
				this._buttons[i].image.color = this._selectedColor;
			}
			else
			{
				this._buttons[i].image.color = this._normalColor;
			}
		}
	}

	public void Setup(bool clearButtons = false)
	{
		if (clearButtons)
		{
			this._buttons.Clear();
		}
		this._started = true;
		if (this._buttons.Count == 0)
		{
			Button[] componentsInChildren = base.GetComponentsInChildren<Button>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				this._buttons.Add(componentsInChildren[i]);
			}
		}
		// A wrapper is added only where none exists, so calling Setup again does not register
		// OnClick twice.
		for (int j = 0; j < this._buttons.Count; j++)
		{
			if (this._buttons[j].gameObject.GetComponent<UI_SwitchButtonWrapper>() == null)
			{
				this._buttons[j].gameObject.AddComponent<UI_SwitchButtonWrapper>().onClick.AddListener(new UnityAction<Button>(this.OnClick));
			}
		}
		// A saved in-range pre-start index beats _defaultSelection. The result is clamped, so with
		// a default of 5 and three buttons, button 2 is chosen.
		int initialIndex = this._defaultSelection;
		if (this._preStartSelectedIndex >= 0 && this._preStartSelectedIndex < this._buttons.Count)
		{
			initialIndex = this._preStartSelectedIndex;
		}
		if (this._buttons.Count > 0)
		{
			this.OnClick(this._buttons[Mathf.Clamp(initialIndex, 0, this._buttons.Count - 1)]);
		}
	}

	[SerializeField]
	private List<Button> _buttons = new List<Button>();

	[SerializeField]
	private UI_SwitchButtonGroup.ButtonPressEvent onSwitch;

	[SerializeField]
	private UI_SwitchButtonGroup.OnButtonClickIndexEvent onSwitchIndex;

	[SerializeField]
	private Color _selectedColor;

	[SerializeField]
	private Color _normalColor;

	[SerializeField]
	private int _defaultSelection;

	/// <summary>
	/// -1 means no index was requested before Setup.
	/// </summary>
	private int _preStartSelectedIndex = -1;

	private bool _started;

	private Button _selectedButton;

	[Serializable]
	public class ButtonPressEvent : UnityEvent<Button>
	{
	}

	[Serializable]
	public class OnButtonClickIndexEvent : UnityEvent<int>
	{
	}
}
