/*
 * Manages campaign invite codes: generating a code, listing current codes and revoking one through
 * Api3 calls. Fetched invites are parsed into InviteItem records in inviteItems, and PopulateList
 * rebuilds the pooled rows from that list. The loading icon, empty text and generate button are
 * toggled around each request. OnFail re-enables the button and redraws the rows from the last
 * fetched list. OnOpen reloads at once when the object is active; otherwise it sets queueReload so
 * that OnEnable reloads later.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GarteTro;
using UnityEngine;
using UnityEngine.UI;

public class UIInviteCodes : MonoBehaviour, UIContainerContent.IOnOpen
{
	[Header("Code Generation")]
	[SerializeField] private Button _btnGenerate;

	[Header("List Loading")]
	[SerializeField] private GameObject _loadingIcon;
	[SerializeField] private GameObject _emptyText;

	[Header("List Content")]
	[SerializeField] private UIInviteCodeListItem _inviteCodeItemPrefab;
	[SerializeField] private Transform _poolParent;
	[SerializeField] private Transform _contentParent;
	[SerializeField] private UI_List _list;
	
	private SpawnFactory<UIInviteCodeListItem> _spawnFactory;
	
	public class InviteItem
	{
		public readonly string Code;
		public readonly DateTime ExpiryDateTime;
		/// <summary>
		/// Measured against UtcNow to match the expiry, which is parsed as UTC; the value goes
		/// negative once the code has expired.
		/// </summary>
		public TimeSpan TimeLeft => ExpiryDateTime.Subtract(DateTime.UtcNow);
		/// <summary>
		/// For example, 26 hours 5 minutes left gives TotalHours 26.08, so the text is "26h 5m".
		/// Minutes is only the minute component, from 0 to 59.
		/// </summary>
		public string TimeLeftStr => $"{(int) TimeLeft.TotalHours}h {TimeLeft.Minutes}m";

		public static bool TryCreate(string code, string expiryDateStr, out InviteItem inviteItem)
		{
			// A string with no zone is treated as UTC, and a string with an offset is converted to
			// UTC, so the subtraction in TimeLeft is consistent.
			var styles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
			// A null provider means the current culture's date formats are used for parsing.
			if (DateTime.TryParse(expiryDateStr, null, styles, out DateTime expiryDateTime))
			{
				inviteItem = new InviteItem(code, expiryDateTime);
				return true;
			}

			Debug.LogWarning("Unable to get date from Invite string");
			inviteItem = null;
			return false;
		}
		
		private InviteItem(string code, DateTime expiryDateTime)
		{
			ExpiryDateTime = expiryDateTime;
			Code = code;
		}
	}
	private readonly List<InviteItem> inviteItems = new List<InviteItem>();
	
	public void OnEnable()
	{
		if (queueReload)
		{
			UpdateList();
		}
	}
	
	public void Awake()
	{
		_spawnFactory = new SpawnFactory<UIInviteCodeListItem>(_inviteCodeItemPrefab, _poolParent, 10); 
		_emptyText.SetActive(true);
		_loadingIcon.SetActive(false);
		_btnGenerate.interactable = true;
	}

	public void GenerateInviteCode()
	{
		_emptyText.SetActive(false);
		_loadingIcon.SetActive(true);
		_btnGenerate.interactable = false;
		// The failure callback is empty because GenInvite itself calls OnFail on its error paths.
		GenInvite((successString) =>
		  {
			  UpdateList();
		  }, 
		  (failString) =>
		  {

		  });
	}

	private bool queueReload = false;
	private void UpdateList()
	{
		PopulateCodes(
			() =>
			{
				PopulateList();
			}, 
			(fails) =>
				{
					GUIManager.DisplayInfoText(fails, 4f);
					Debug.LogError(fails);
				}
		);
		// The flag is cleared as soon as the request starts, not when it completes.
		queueReload = false;
	}

	public void GenInvite(Action<string> onSuccess, Action<string> onFailed)
	{
		// Each lambda captures its own counter. The retry predicate returns true for its first
		// three calls (the counter reads 2, 1, 0) and false from the fourth call on (-1).
		int retries = 3;
		Api3.CampaignCreateInvite(CampaignSessionManager.Id.Value, BackendManager.SessionId, 
			(x) =>
			{
				switch (x.ResCode)
				{
					case 0:
						// onSuccess starts the list reload before the code is copied to the
						// clipboard.
						onSuccess(x.Invite);
						UITextUtility.CopyToClipboard(x.Invite);
						GUIManager.DisplayInfoText($"Invite code has been copied to your clipboard", 4f);
						break;
					case 1:
						onFailed("Session Id invalid");
						OnFail();
						break;
					case 2:
						onFailed("Bug: You have been rate limited");
						OnFail();
						break;
				}
			}, (e) =>
			{
				WebLink.OnException(e);
				onFailed(e.Message);
				OnFail();
			}, (we) => --retries >= 0);
	}
	
	public void PopulateCodes(Action onSuccess, Action<string> onFailure)
	{
		int retries = 3;
		Api3.CampaignListInvites2(CampaignSessionManager.Id.Value,
			(x) =>
				{
					if (x.ResCode == 0)
					{
						// The list is cleared only on success, so after a failure OnFail redraws
						// the previous data.
						inviteItems.Clear();
						foreach (var item in x.Invites)
						{
							// Invites whose expiry cannot be parsed are dropped from the list.
							if (InviteItem.TryCreate(item.Code, item.ExpiryDatetime, out InviteItem inviteItem))
							{
								inviteItems.Add(inviteItem);
							}
						}
						onSuccess();
					}
					else
					{
						onFailure("it failed");
						OnFail();
					}
				},
			(e) =>
				{
					onFailure(e.Message);
					OnFail();
				},
			(we) => --retries >= 0);
	}

	private void OnFail()
	{
		_btnGenerate.interactable = true;
		PopulateList();
	}

	private void PopulateList()
	{
		// Returns every current row to the pool before hiring new ones, also while a revoke hides the
		// list. This stops rows from the previous fetch being duplicated.
		var allItems = _contentParent.GetComponentsInChildren<UIInviteCodeListItem>(true);
		foreach (var item in allItems)
		{
			item.ForceReturnToFactory();
		}
		
		for (int i = 0; i < inviteItems.Count; i++)
		{
			var item = _spawnFactory.HireItem();
			item.Init(inviteItems[i]);
			// Passing false keeps the row's local layout values instead of its world position.
			item.transform.SetParent(_contentParent, false);
			item.gameObject.SetActive(true);
		}
		
		_list.Arrange();
		// This reshows the content that InvalidateKey hid.
		_contentParent.gameObject.SetActive(true);
		_loadingIcon.SetActive(false);
		_btnGenerate.interactable = true;
		if (inviteItems.Count == 0)
		{
			_emptyText.SetActive(true);
			return;
		}
		
		_emptyText.SetActive(false);
	}

	public void InvalidateKey(string code)
	{
		// The list is hidden while the revoke runs. Every outcome leads to PopulateList, either
		// through UpdateList or OnFail, and that call shows the list again.
		_contentParent.gameObject.SetActive(false);
		_emptyText.SetActive(false);
		_loadingIcon.SetActive(true);
		int retries = 3;
		Api3.CampaignRevokeInvite(code, BackendManager.SessionId, 
			(x) =>
				{
					switch (x.ResCode)
					{
						case 0:
							UpdateList();
							break;
						case 1:
						// Both result codes get the same message and recovery.
						case 2:
							GUIManager.DisplayInfoText($"Unable to remove code : {code}", 4f);
							OnFail();
							break;
					}
				}, 
			(e) =>
				{
					GUIManager.DisplayInfoText(e.Message, 2.5f);
					OnFail();
				}, (webException) => --retries >= 0);
	}

	public void OnOpen()
	{
		// While the object is inactive, the reload is deferred to OnEnable.
		if (!gameObject.activeInHierarchy)
		{
			queueReload = true;
			return;
		}
		
		UpdateList();
	}
}
