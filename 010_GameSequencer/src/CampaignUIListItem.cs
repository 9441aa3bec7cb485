/*
 * A list row that shows a campaign's alias and an arrow while it is selected, and keeps the
 * CampaignInfo for GetCampaignData; null data is ignored and leaves the previous campaign and text
 * in place.
 */
using TMPro;
using UnityEngine;


public class CampaignUIListItem : UIListItem
{
	[SerializeField] private TextMeshProUGUI _text;
	[SerializeField] private GameObject _arrowImage;
	private CampaignInfo _campaignInfo;

	private void Awake()
	{
		_arrowImage.SetActive(false);
	}

	public void SetData(CampaignInfo campaignInfo)
	{
		if (campaignInfo == null)
		{
			return;
		}
		_campaignInfo = campaignInfo;
		_text.text = campaignInfo.Alias;
	}

	public CampaignInfo GetCampaignData()
	{
		return _campaignInfo;
	}

	public override void Select()
	{
		base.Select();
		_arrowImage.SetActive(true);
	}

	public override void Deselect()
	{
		base.Deselect();
		_arrowImage.SetActive(false);
	}
}
