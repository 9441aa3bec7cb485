/*
 * Delete-confirmation dialog in which the user must type a confirmation phrase. The accept button
 * is interactable only while the typed text matches that phrase. When matching is not case
 * sensitive, the stored phrase is lowered once at setup and the typed text is lowered on each
 * comparison in Satisfies. Accepting runs onAccept, then passes onSubmit whether the text matched,
 * clears the field and closes through the base panel.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class SystemMessageConfirmDeleteField : SystemMessagePanel
{
	[SerializeField] private TextMeshProUGUI _titleLabel;
	[SerializeField] private TextMeshProUGUI _messageText;
	[SerializeField] private TextMeshProUGUI _acceptText;
	[SerializeField] private TextMeshProUGUI _cancelText;
	[SerializeField] private GameObject _cancelGameObject;


	[SerializeField] private TMP_InputField _input;
	[SerializeField] private GameObject _acceptButton;
	private Action<bool> onSubmit;

	private string _confirmationText;
	private bool _caseSensitive;

	public void SetupMessage(string title, string message, string acceptBtnText, string confirmationText, bool caseSensitive, Action<bool> onSubmit, Action onAccept, string cancelBtnText = "", Action onCancel = null, string inputString = "")
	{
		gameObject.SetActive(true);
		transform.SetAsLastSibling();

		this.onAccept = onAccept;
		this.onSubmit = onSubmit;
		_acceptText.text = acceptBtnText;
		_messageText.text = message;
		_titleLabel.text = title;
		_input.text = inputString;
		_caseSensitive = caseSensitive;
		// Lowered here so Satisfies only has to lower the typed text. For example, "Delete" with
		// caseSensitive false is stored as "delete", and typing "DELETE" matches.
		_confirmationText = caseSensitive ? confirmationText : confirmationText.ToLower();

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

		_input.Select();
		_input.ActivateInputField();
	}

	public void OnTextChanged(string newText)
	{
		Button acceptBtn = _acceptButton.GetComponent<Button>();
		if (acceptBtn != null)
		{
			acceptBtn.interactable = Satisfies(newText);
		}
	}

	public override void OnAccept()
	{
		PressAcceptBtn();
	}

	public override void OnCancel()
	{
		PressCancelBtn();
	}

	/// <summary>
	/// Enter or the button does nothing until at least three characters are typed. Past that point,
	/// non-matching text still submits, and onSubmit receives false.
	/// </summary>
	public void PressAcceptBtn()
	{
		if (_input.text.Length < 3)
		{
			return;
		}
		onAccept?.Invoke();
		onSubmit?.Invoke(Satisfies(_input.text));
		_input.text = "";
		Close();
	}

	public bool Satisfies(string text)
	{
		return (_caseSensitive ? text : text.ToLower()) == _confirmationText;
	}

	public void PressCancelBtn()
	{
		onCancel?.Invoke();
		_input.text = "";
		Close();
	}

}
