/*
 * Wraps the search results entry in the folder list: clicks go to the browser's shared
 * ListClickCallback, and its visibility and height follow the search area's rect.
 */
using UnityEngine;

public class UI_AssetBrowserSearchListItem : UIMonoBehaviour {
	[SerializeField] private UIListItemClickEvents _clickItem;
	[SerializeField] private AssetBrowserSearch _search;
	[SerializeField] private UI_AssetBrowser _browser;
	[SerializeField] private UI_List _list;

	void Awake() {
		_clickItem.SetupClick(0, Callback);
		_clickItem.SetTitle("");
	}

	void Callback(UIListItemClickEvents obj) {
		_browser.ListClickCallback(obj);
	}

	void SetHeight(float height) {
		var size = Rect.sizeDelta;
		size.y = height;
		Rect.sizeDelta = size;
	}

	/// <summary>
	/// A rect under 6 high hides the item at zero height; otherwise 12 is added, e.g. 30 becomes
	/// 42. The list is then re-arranged so that the items below move to fit.
	/// </summary>
	public void OnInternalRectChange(Rect rect) {
		if (rect.height < 6) {
			gameObject.SetActive(false);
			SetHeight(0);
		}
		else {
			gameObject.SetActive(true);
			SetHeight(rect.height + 12);
		}

		_list.Arrange();
	}
}
