/*
 * Text input dialog. Accept is refused until the input reaches the minimum length; after that,
 * onAccept runs before onSubmit receives the typed text, the field is cleared and the base Close
 * releases the dialog. Cancel runs onCancel, clears the field and closes.
 */
using System;
using TMPro;
using UnityEngine;

public class SystemMessageTextField : SystemMessagePanel
{
	[SerializeField] private TextMeshProUGUI _titleLabel;
	[SerializeField] private TextMeshProUGUI _messageText;
	[SerializeField] private TextMeshProUGUI _acceptText;
	[SerializeField] private TextMeshProUGUI _cancelText;
	[SerializeField] private GameObject _cancelGameObject;

	[SerializeField] private TMP_InputField _input;
	private int _minimumStringLength = 3;
	private Action<string> onSubmit;

	public void SetupMessage(string title, string message, string acceptBtnText, Action<string> onSubmit, Action onAccept, string cancelBtnText = "", Action onCancel = null, string inputString = "", int minimumStringLength = 3)
	{
		gameObject.SetActive(true);
		transform.SetAsLastSibling();

		this.onAccept = onAccept;
		this.onSubmit = onSubmit;
		_acceptText.text = acceptBtnText;
		_messageText.text = message;
		_titleLabel.text = title;
		_input.text = inputString;
		// Negative minimums clamp to 0, which lets empty input through. With the default of 3,
		// "ab" is refused and "abc" is accepted.
		_minimumStringLength = Mathf.Max(0, minimumStringLength);
		if (!string.IsNullOrEmpty(cancelBtnText))
		{
			this.onCancel = onCancel;
			_cancelText.text = cancelBtnText;
			_cancelGameObject.SetActive(true);
		}
		else
		{
			_cancelGameObject.SetActive(false);
		}

		gameObject.SetActive(true);

		// Selecting and activating the field puts the caret in it, so the user can type without
		// clicking first.
		_input.Select();
		_input.ActivateInputField();
	}

	public override void OnAccept()
	{
		PressAcceptBtn();
	}

	public override void OnCancel()
	{
		PressCancelBtn();
	}

	public void PressAcceptBtn()
	{
		if (_input.text.Length < _minimumStringLength)
		{
			return;
		}

		if (onAccept != null)
		{
			onAccept();
		}

		if (onSubmit != null)
		{
			onSubmit(_input.text);
		}

		_input.text = "";
		Close();
	}

	public void PressCancelBtn()
	{
		if (onCancel != null)
		{
			onCancel();
		}

		_input.text = "";
		Close();
	}
}
