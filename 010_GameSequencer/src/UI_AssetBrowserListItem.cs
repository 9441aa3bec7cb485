/*
 * A folder list entry that shows a group's name and holds the group until it returns to its
 * factory, when the reference is cleared.
 */
using TMPro;
using UnityEngine;

public class UI_AssetBrowserListItem : FactoryItemBehaviour {
	[SerializeField] private TextMeshProUGUI text;
	private AssetDb.DbGroup _group;
	public AssetDb.DbGroup Group => _group;

	public void Setup(AssetDb.DbGroup group) {
		text.SetText(group.Name);
		_group = group;
	}

	protected override void OnReturnToFactory() {
		_group = null;
	}
}
