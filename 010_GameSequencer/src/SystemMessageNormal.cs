/*
 * Plain message dialog with a title, a body, an accept button and an optional cancel button. It
 * relies on SystemMessagePanel for Enter and Escape handling and for closing. The string overload
 * writes the texts directly. The LocalizedString overload requests each text and fills its label
 * when the lookup completes, so a label can still show its previous text for a moment. The cancel
 * button is shown only when cancel text is given, and only then is onCancel stored.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

public class SystemMessageNormal : SystemMessagePanel
{
	[SerializeField] private TextMeshProUGUI _titleLabel;
	[SerializeField] private TextMeshProUGUI _messageText;
	[SerializeField] private TextMeshProUGUI _acceptText;
	[SerializeField] private TextMeshProUGUI _cancelText;
	[SerializeField] private GameObject _cancelGameObject;

	public void SetupMessage(string title, string message, string acceptBtnText, Action onAccept, string cancelBtnText = "", Action onCancel = null)
	{
		gameObject.SetActive(true);
		// Moving the panel to the last sibling draws it above the other dialogs under the same
		// parent.
		transform.SetAsLastSibling();

		this.onAccept = onAccept;
		_acceptText.text = acceptBtnText;
		_messageText.text = message;
		_titleLabel.text = title;

		// With empty cancel text the button is hidden and onCancel is not set, which keeps Escape
		// inert, because the base Close resets it to null.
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
	}

	public void SetupMessage(LocalizedString title, LocalizedString message, LocalizedString acceptBtnText, Action onAccept, LocalizedString cancelBtnText = null, Action onCancel = null)
	{
		gameObject.SetActive(true);
		transform.SetAsLastSibling();

		this.onAccept = onAccept;
		message.GetLocalizedString().Completed += handle => { _messageText.SetText(handle.Result); };
		acceptBtnText.GetLocalizedString().Completed += handle => { _acceptText.SetText(handle.Result); };
		message.GetLocalizedString().Completed += handle => { _messageText.SetText(handle.Result); };
		title.GetLocalizedString().Completed += handle => { _titleLabel.SetText(handle.Result); };

		if (cancelBtnText != null)
		{
			this.onCancel = onCancel;
			cancelBtnText.GetLocalizedString().Completed += handle => { _cancelText.SetText(handle.Result); };
			_cancelGameObject.SetActive(true);
		}
		else
		{
			_cancelGameObject.SetActive(false);
		}

		gameObject.SetActive(true);
	}

	public void UpdateMessageText(string text)
	{
		_messageText.SetText(text);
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
		onAccept?.Invoke();
		Close();
	}

	public void PressCancelBtn()
	{
		onCancel?.Invoke();
		Close();
	}
}
