/*
 * Pooled list row for one invite code. Init shows the time left and the code masked as a password,
 * the toggle switches the masking, and returning the row to the factory clears it. Invalidate asks
 * the enclosing UIInviteCodes list to invalidate this row's code.
 */
using TMPro;
using UnityEngine;

public class UIInviteCodeListItem : FactoryItemBehaviour
{
	[SerializeField] private TextMeshProUGUI _time;
	[SerializeField] private TMP_InputField _input;

	private UIInviteCodes.InviteItem _inviteItem;

	public void Init(UIInviteCodes.InviteItem inviteItem)
	{
		_inviteItem = inviteItem;
		_time.text = inviteItem.TimeLeftStr;
		_input.text = inviteItem.Code;
		_input.contentType = TMP_InputField.ContentType.Password;
	}

	protected override void OnReturnToFactory()
	{
		_inviteItem = null;
		_time.text = "";
		_input.text = "";
		base.OnReturnToFactory();
	}

	public void Invalidate()
	{
		var list = GetComponentInParent<UIInviteCodes>();
		list?.InvalidateKey(_inviteItem.Code);
	}

	public void OnToggleCodeHide()
	{
		_input.contentType = _input.contentType == TMP_InputField.ContentType.Password ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
		_input.ForceLabelUpdate();
	}
}
