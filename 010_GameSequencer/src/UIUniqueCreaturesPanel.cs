/*
 * Shows the campaign's unique creatures as a list of icon items, rebuilt whenever the campaign
 * reports a change or the panel is opened.
 */
using UnityEngine;

public class UIUniqueCreaturesPanel : MonoBehaviour, UIContainerContent.IOnOpen
{
	public void OnOpen()
	{
		this.UniqueCreatures_OnCampaignUniquesChanged();
	}

	private void Start()
	{
		// Removing before adding keeps the handler subscribed only once.
		CampaignSessionManager.OnCampaignUniquesChanged -= this.UniqueCreatures_OnCampaignUniquesChanged;
		CampaignSessionManager.OnCampaignUniquesChanged += this.UniqueCreatures_OnCampaignUniquesChanged;
	}

	private void OnDestroy()
	{
		CampaignSessionManager.OnCampaignUniquesChanged -= this.UniqueCreatures_OnCampaignUniquesChanged;
	}

	private void UniqueCreatures_OnCampaignUniquesChanged()
	{
		// Both the event and OnOpen come here. It reads the static info only when a session
		// manager instance exists.
		if (SingletonStateMBehaviour<CampaignSessionManager, PhotonSimpleSingletonStateMBehaviour<CampaignSessionManager>.State>.HasInstance)
		{
			this.RefreshList(CampaignSessionManager.UniqueCreaturesInfo);
		}
	}

	private void RefreshList(global::System.Collections.Generic.List<UniqueCreatureInfo> uniques)
	{
		// The list is rebuilt from scratch. Each unique adds one UI_ListIconItem, with its title
		// from the alias or asset name.
		this._list.ClearList();
		for (int i = 0; i < uniques.Count; i++)
		{
			UniqueCreatureInfo uniqueCreatureInfo = uniques[i];
			UI_ListIconItem ui_ListIconItem = this._list.AddToList() as UI_ListIconItem;
			ui_ListIconItem.SetData(uniqueCreatureInfo.Data);
			ui_ListIconItem.SetTitle(CreatureManager.AliasOrAssetName(uniqueCreatureInfo.Data));
			PlayerGuid[] owners = uniqueCreatureInfo.Owners;
			ui_ListIconItem.SetDescription("");
		}
	}

	[SerializeField]
	private UIList _list;
}
