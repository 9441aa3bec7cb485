/*
 * Singleton front end for modal dialogs: each Send or Ask entry point first calls Open, which
 * shows the input-blocking object and disables board tools, then passes its arguments to one of
 * the serialized panels (plain, text input, delete confirmation or pending). The panels derive
 * from SystemMessagePanel, whose Close calls back into this object's Close to hide the blocker and
 * re-enable tools, so opening and closing are paired across the two classes. DisplayInfoText and
 * ClosePendingMessage skip Open and go straight to their panel. While enabled, the canvas scale
 * follows the game's UI scale setting.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;

using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;



[SingletonResource( "_SystemMessage" )]
public class SystemMessage : SingletonBehaviour<SystemMessage>
{
	[SerializeField] private SystemMessageNormal _normalMessage = null;
	[SerializeField] private SystemMessageTextField _textFieldMessage = null;
	[SerializeField] private SystemMessageConfirmDeleteField _confirmDeleteField = null;
	[SerializeField] private SystemMessagePending _pendingMessage = null;
	[SerializeField] private OnScreenMessage _onscreenMessage = null;

	[SerializeField] private GameObject _stopAllInputObject;

	/// <summary>
	/// True only while an instance exists and its input blocker is shown, that is, between Open and
	/// the next Close.
	/// </summary>
	public bool IsOpen => HasInstance && Instance._stopAllInputObject.activeSelf;

	public static SystemMessageNormal SendSystemMessage(string title, string message, string acceptBtnText = "OK", Action onAccept = null, string cancelBtnText = "", Action onCancel = null)
	{
		Instance.Open();

		Instance._normalMessage.SetupMessage(title, message, acceptBtnText, onAccept, cancelBtnText, onCancel);
		return Instance._normalMessage;
	}

	public static SystemMessageNormal SendSystemMessage(LocalizedString title, LocalizedString message, LocalizedString acceptBtnText, Action onAccept, LocalizedString cancelBtnText = null, Action onCancel = null)
	{
		Instance.Open();

		Instance._normalMessage.SetupMessage(title, message, acceptBtnText, onAccept, cancelBtnText, onCancel);
		return Instance._normalMessage;
	}

	public static void AskForTextInput(string title, string message, string acceptBtnText, Action<string> onSubmit, Action onAccept, string cancelBtnText = "", Action onCancel = null, string inputString = "")
	{
		Instance.Open();

		Instance._textFieldMessage.SetupMessage(title, message, acceptBtnText, onSubmit, onAccept, cancelBtnText, onCancel, inputString: inputString);
	}

	public static void AskForTextInput(string title, string message, int minimumStringLength, string acceptBtnText, Action<string> onSubmit, Action onAccept, string cancelBtnText = "", Action onCancel = null, string inputString = "")
	{
		Instance.Open();

		Instance._textFieldMessage.SetupMessage(title, message, acceptBtnText, onSubmit, onAccept, cancelBtnText, onCancel, inputString: inputString, minimumStringLength: minimumStringLength);
	}

	public static void AskToConfirmDelete(string title, string message, string acceptBtnText, string confirmationText, bool caseSensitive, Action<bool> onSubmit, Action onAccept, string cancelBtnText = "", Action onCancel = null, string inputString = "")
	{
		Instance.Open();

		Instance._confirmDeleteField.SetupMessage(title, message, acceptBtnText, confirmationText, caseSensitive, onSubmit, onAccept, cancelBtnText, onCancel, inputString: inputString);
	}

	/// <summary>
	/// A runTime of 0 leaves the pending panel's timer already expired, so onTimerRunoutCallback
	/// fires on that panel's next Update.
	/// </summary>
	public static void OpenPendingMessage(string title, string message, float runTime = 0, Action onTimerRunoutCallback = null)
	{
		Instance.Open();

		Instance._pendingMessage.Setup(title, message, runTime, onTimerRunoutCallback);
	}

	/// <summary>
	/// Closing goes through the panel, whose base Close also hides the blocker through this
	/// object's Close.
	/// </summary>
	public static void ClosePendingMessage()
	{
		Instance._pendingMessage.Close();
	}

	/// <summary>
	/// Open is not called, so info text neither blocks input nor disables board tools.
	/// </summary>
	public static void DisplayInfoText(string text, float timeOnScreen = 2.5f)
	{
		Instance._onscreenMessage.SetText(text, timeOnScreen);
	}

	protected override void Awake()
	{
		base.Awake();
		// Starts hidden, so no dialog blocks input until a Send or Ask method calls Open.
		_stopAllInputObject.SetActive(false);
	}

	public void Close()
	{
		_stopAllInputObject.SetActive(false);

		BoardToolManager.EnableTools(true);
	}

	public void Open()
	{
		_stopAllInputObject.SetActive(true);
		BoardToolManager.EnableTools(false);
	}

	private void OnEnable()
	{
		// Removing the handler before adding it keeps a single subscription if OnEnable runs more
		// than once. The direct call applies the current scale without waiting for a change event.
		GameSettings.OnUIScaleChange -= UIScaleChange;
		GameSettings.OnUIScaleChange += UIScaleChange;
		UIScaleChange(GameSettings.UIScale);
	}

	private void OnDisable()
	{
		GameSettings.OnUIScaleChange -= UIScaleChange;
	}

	private void UIScaleChange(float scale)
	{
		GetComponent<CanvasScaler>().scaleFactor = scale;
	}
}
