/*
 * Factory-managed layer object whose Open and Close only show or hide its GameObject.
 */
using Bounce.TaleSpire.AssetManagement;
using UnityEngine;

public class SystemMessageLayer : FactoryItemBehaviour
{
	[SerializeField] private SystemMessageNormal _normalMessage;
	[SerializeField] private SystemMessageTextField _textFieldMessage;
	[SerializeField] private SystemMessagePending _pendingMessage;

	public void Close()
	{
		gameObject.SetActive(false);
	}

	public void Open()
	{
		gameObject.SetActive(true);
	}
}
