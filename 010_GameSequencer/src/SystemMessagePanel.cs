/*
 * Base for dialog panels. Subclasses store onAccept and onCancel, and Update maps Enter to
 * OnAccept and Escape to OnCancel only while the matching callback is set. Close clears both
 * callbacks, hides the panel and tells SystemMessage to release input.
 */
using System;
using UnityEngine;

public abstract class SystemMessagePanel : MonoBehaviour
{
	[SerializeField] private SystemMessage _systemMessage;

	protected Action onAccept;
	protected Action onCancel;
	protected Action onClose;

	public virtual void Open()
	{
		gameObject.SetActive(true);
	}

	public virtual void Close()
	{
		onAccept = null;
		onCancel = null;
		gameObject.SetActive(false);
		_systemMessage.Close();
		onClose?.Invoke();
	}

	public virtual void OnAccept()
	{
	}

	public virtual void OnCancel()
	{
	}

	public virtual void Update()
	{
		if (Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Return))
		{
			if (onAccept != null)
			{
				OnAccept();
			}
		}

		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (onCancel != null)
			{
				OnCancel();
			}
		}
	}
}
