/*
 * Drives the asset library panel. After the asset loader exists and a fixed delay, it strips
 * deprecated entries and empty groups from the database groups, maps each asset id to its
 * category, folder and entry positions, and builds the folder buttons for a category. Folder
 * clicks, search results, favourites and history all end in BrowseFolder, which recycles grid
 * slots, sorts entries by group tag order and rebuilds the tag strip. Opening, closing and drag
 * resizing all change the panel height through SetBrowserHeight. Favourites are static state
 * shared by every instance and are stored as a JSON list of ids in player prefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bounce.Singletons;
using Bounce.Unmanaged;
using TMPro;
using Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class UI_AssetBrowser : MonoBehaviour, IHandleGUIDisplay {
	[SerializeField] private RectTransform openButton;
	[SerializeField] private RectTransform sampleButton;

	[SerializeField] private UI_List catagoryList;
	[SerializeField] private UI_GridList gridList;

	/// <summary>
	/// Invoked from SetBrowserHeight with each new panel height, both from the open and close
	/// tweens and from drag resizing.
	/// </summary>
	[SerializeField] OnFloathange OnDragChange;
	[SerializeField] private Transform listItemPool;
	[SerializeField] private Transform slotItemPool;
	[SerializeField] private RectTransform listItemParent;
	[SerializeField] private RectTransform slotItemParent;
	[SerializeField] private RectTransform folderScroll;
	[SerializeField] private RectTransform browseScroll;
	[SerializeField] private UIListItemClickEvents listItemPrefab;
	[SerializeField] private UI_AssetBrowserSlotItem gridItemPrefab;
	[SerializeField] private UIGroupTagStrip _tagStrip;
	[SerializeField] private RectTransform sideOptionRectTransform;
	[SerializeField] private RectTransform browserRect;
	[SerializeField] private AssetBrowserSearch _search;
	[SerializeField] private UIListItemClickEvents searchListItem;
	/// <summary>
	/// BrowseFolder turns this on exactly when the browsed group has no entries.
	/// </summary>
	[SerializeField] private GameObject noResultText;

	[Serializable]
	private class FavourtiesSaveList {
		public List<string> list = new List<string>();
	}

	/// <summary>
	/// Favourites are kept twice: as entries of this group, so they can be browsed like any folder,
	/// and in the dictionary below for lookup by id; SetFavorite keeps the two in step.
	/// </summary>
	private static readonly AssetDb.DbGroup _favouriteDbGroup = new AssetDb.DbGroup("Favourites");
	private static readonly Dictionary<NGuid, AssetDb.DbEntry> _favouriteDictionary = new Dictionary<NGuid, AssetDb.DbEntry>();

	private const string _GRIDSIZE_PREF_KEY = "LibraryGridSizeKey";
	private const string _LIBRARYHEIGHT_PREF_KEY = "LibraryHeightKey";
	/// <summary>
	/// The grid is re-arranged only when the height moves into a new band of this many units, e.g.
	/// heights 312 and 319 both fall in band 39 and cause no work, while 320 moves to band 40 and
	/// triggers ArrangeGridList.
	/// </summary>
	private const int _GRID_UPDATE_HEIGHT_INTERVAL = 8;



	public static bool CheckIfFavourite(NGuid id) {
		return _favouriteDictionary.ContainsKey(id);
	}

	/// <summary>
	/// Toggles favourite state. An id already present is removed from both the group and the
	/// dictionary; otherwise it is added only if AssetDb resolves it to an entry, so unknown ids
	/// are ignored without a message.
	/// </summary>
	public static void SetFavorite(NGuid id) {
		if (_favouriteDictionary.ContainsKey(id)) {
			_favouriteDbGroup.Entries.Remove(_favouriteDictionary[id]);
			_favouriteDictionary.Remove(id);
		}
		else {
			if (AssetDb.TryGetIndexData(id, out var entry)) {
				_favouriteDbGroup.Entries.Add(entry);
				_favouriteDictionary.Add(id, entry);
			}
		}
	}

	/// <summary>
	/// Writes the favourite ids as strings, in group order, into a JSON list under the favourites
	/// key and flushes prefs at once.
	/// </summary>
	private static void SaveFavouritesToPlayerPrefs() {
		FavourtiesSaveList favourtiesSaveList = new FavourtiesSaveList();
		for (int i = 0; i < _favouriteDbGroup.Entries.Count; i++) {
			favourtiesSaveList.list.Add(_favouriteDbGroup.Entries[i].Id.ToString());
		}

		Debug.Log(favourtiesSaveList);
		PlayerPrefs.SetString("LibraryFavourites", JsonUtility.ToJson(favourtiesSaveList));
		PlayerPrefs.Save();
	}

	private static bool _favouritesLoaded;
	/// <summary>
	/// Reads saved favourites into the static group and dictionary; once the flag is set, later
	/// calls return early until Awake clears it.
	/// </summary>
	private static void LoadFavouritesToPlayerPrefs() {
		if (!PlayerPrefs.HasKey("LibraryFavourites")) {
			PlayerPrefs.SetString("LibraryFavourites", "");
		}

		if (_favouritesLoaded) {
			return;
		}

		string jsonString = PlayerPrefs.GetString("LibraryFavourites");

		var list = JsonUtility.FromJson<FavourtiesSaveList>(jsonString);
		Debug.Log(jsonString);
		// A parse that yields no object leaves the flag unset, so the next Open tries again, and
		// OnDisable then saves only if the stored string is empty.
		if (list == null) {
			Debug.LogError("Failed to load favourites");
			return;
		}

		// Clearing first means SetFavorite finds no id present and adds each one; an id listed
		// twice in the saved data would be toggled back off by its second occurrence.
		_favouriteDictionary.Clear();
		_favouriteDbGroup.Entries.Clear();

		for (int i = 0; i < list.list.Count; i++) {
			if (NGuid.TryParse(list.list[i], out var guid)) {
				SetFavorite(guid);
			}
		}

		_favouritesLoaded = true;
	}

	public static bool ShouldUIShow => _uiIsShowing;

	/// <summary>
	/// Static, so hiding the GUI through one instance blocks Open and the sample tool switch for
	/// every instance.
	/// </summary>
	private static bool _uiIsShowing = true;

	public static void TryGoToSampleTool() {
		if (_uiIsShowing) {
			SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<LibrarySamplerBoardTool>(BoardToolManager.Type.Normal);
		}
	}

	public void GoToSampleTool() {
		TryGoToSampleTool();
	}

	/// <summary>
	/// Pushes the side options below the search tag area. A tag rect under 6 high counts as empty
	/// and gets a fixed -42 top offset; otherwise, e.g., a 30-high rect gives -30 - 54 = -84.
	/// </summary>
	public void OnSearchTagRectChange(Rect rect) {
		if (rect.height < 6) {
			sideOptionRectTransform.offsetMax = new Vector2(sideOptionRectTransform.offsetMax.x, -42f);
		}
		else {
			sideOptionRectTransform.offsetMax = new Vector2(sideOptionRectTransform.offsetMax.x, -rect.height - 54f);
		}
	}

	/// <summary>
	/// Unsubscribing before subscribing keeps each handler from being attached twice if OnEnable
	/// runs again without a matching OnDisable.
	/// </summary>
	private void OnEnable() {
		ControllerManager.ToolControls.BtnOpenAssetBrowser.OnButtonDown -= BtnOpenAssetBrowserOnOnButtonDown;
		ControllerManager.ToolControls.BtnOpenAssetBrowser.OnButtonDown += BtnOpenAssetBrowserOnOnButtonDown;
		BuildingBoardTool.OnBuildHistoryChange -= BuildingBoardToolOnOnBuildHistoryChange;
		BuildingBoardTool.OnBuildHistoryChange += BuildingBoardToolOnOnBuildHistoryChange;
		_currentUIScale = GameSettings.UIScale;
		GameSettings.OnUIScaleChange -= UIScaleChange;
		GameSettings.OnUIScaleChange += UIScaleChange;
	}

	/// <summary>
	/// A zero drag re-clamps the target height against the newly scaled screen size (only while
	/// open) before the grid is re-arranged.
	/// </summary>
	private void UIScaleChange(float newScale) {
		OnBrowserDragResize(Vector2.zero);
		ArrangeGridList();
	}

	private void Awake() {
		_favouritesLoaded = false;
	}

	/// <summary>
	/// Refreshes the grid when the changed group is the folder on screen; clearing _currentFolder
	/// first defeats BrowseFolder's same-group early return.
	/// </summary>
	void BuildingBoardToolOnOnBuildHistoryChange(AssetDb.DbGroup obj) {
		if (ReferenceEquals(_currentFolder, obj)) {
			_currentFolder = null;
			BrowseFolder(obj);
		}
	}

	private void BtnOpenAssetBrowserOnOnButtonDown(InputAction.CallbackContext obj) {
		ToggleOpen();
	}

	private void OnDisable() {
		ControllerManager.ToolControls.BtnOpenAssetBrowser.OnButtonDown -= BtnOpenAssetBrowserOnOnButtonDown;
		BuildingBoardTool.OnBuildHistoryChange -= BuildingBoardToolOnOnBuildHistoryChange;
		GameSettings.OnUIScaleChange -= UIScaleChange;

		// Favourites are written on disable, so changes made this session persist only once the
		// panel is disabled; stored favourites that were never loaded are not overwritten.
		if (_favouritesLoaded || string.IsNullOrEmpty(PlayerPrefs.GetString("LibraryFavourites"))) {
			SaveFavouritesToPlayerPrefs();
		}
	}

	/// <summary>
	/// _browserHeight is the target open height changed by dragging; _currentBrowserHeight further
	/// down is the height actually applied, which the tweens move toward it.
	/// </summary>
	private float _browserHeight = 310f;
	private int _gridTileSize = 100;
	private List<UIListItemClickEvents> _activeListItems = new();
	private List<CategoryInfo> _categoryList = new();
	/// <summary>
	/// Maps each asset id to its category, folder and entry positions; built once in
	/// SetupAssetIndex and read by FindAsset.
	/// </summary>
	private Dictionary<NGuid, AssetIndex> _assetDictionary = new();
	private DictionaryList<NGuid, UI_AssetBrowserSlotItem> _activeBrowserItemsDictionary = new DictionaryList<NGuid, UI_AssetBrowserSlotItem>();
	private float _currentUIScale = 1;
	/// <summary>
	/// Starts at -1 so the first UpdateGridHeightLayout call with a positive size always arranges
	/// the grid.
	/// </summary>
	private int _heightInterval = -1;

	private SpawnFactory<UIListItemClickEvents> _listItems;
	private SpawnFactory<UI_AssetBrowserSlotItem> _gridItems;
	private (AssetDb.DbEntry.EntryKind, List<AssetDb.DbGroup>)[] _searchGroup;
	private CategoryInfo _currentCategory;

	[Serializable]
	private class OnFloathange : UnityEvent<float> {

	}

	private struct AssetIndex {
		public int CategoryIndex;
		public int FolderIndex;
		public int EntryIndex;

		public AssetIndex(int categoryIndex, int folderIndex, int entryIndex) {
			CategoryIndex = categoryIndex;
			FolderIndex = folderIndex;
			EntryIndex = entryIndex;
		}
	}

	private class CategoryInfo {
		public AssetDb.DbEntry.EntryKind kind;
		public List<AssetDb.DbGroup> groupList;
		/// <summary>
		/// Index of the folder last opened in this category, reopened when the category is shown
		/// again.
		/// </summary>
		public int _currentActiveGroup;

		public CategoryInfo(AssetDb.DbEntry.EntryKind entryKind, List<AssetDb.DbGroup> list) {
			kind = entryKind;
			groupList = list;
		}

		/// <summary>
		/// Leaves the active group unchanged when no group has the given name.
		/// </summary>
		public void SetCurrentGroupToFolderName(string name) {
			var i = groupList.FindIndex((item) => { return item.Name == name; });
			if (i >= 0) {
				_currentActiveGroup = i;
			}
		}
	}

	/// <summary>
	/// Waits for the asset loader singleton and then 4 more seconds before building anything; until
	/// this finishes the factories and category list are empty or unset.
	/// </summary>
	IEnumerator Start() {
		yield return new WaitUntil(() => { return Bounce.Singletons.SimpleSingletonBehaviour<AssetLoadManager>.HasInstance; });
		yield return new WaitForSeconds(4f);
		_listItems = new SpawnFactory<UIListItemClickEvents>(listItemPrefab, listItemParent, 20, false, listItemPool);
		_gridItems = new SpawnFactory<UI_AssetBrowserSlotItem>(gridItemPrefab, slotItemParent, 20, false, slotItemPool);
		_searchGroup = AssetDb.GetAllGroups();
		for (int i = 0; i < _searchGroup.Length; i++) {
			for (int j = 0; j < _searchGroup[i].Item2.Count; j++) {
				var group = _searchGroup[i].Item2[j];
				for (int k = 0; k < group.Entries.Count; k++) {
					// Stepping back one index after each RemoveAt makes sure the entry shifted
					// into slot k is still checked.
					if (group.Entries[k].IsDeprecated) {
						group.Entries.RemoveAt(k);
						k--;
					}
				}

				// Groups left empty are dropped from their category in the same way, so no folder
				// button is made for them.
				if (group.Entries.Count == 0) {
					_searchGroup[i].Item2.RemoveAt(j);
					j--;
				}
			}
		}


		SetupAssetIndex(_searchGroup);

		SetupCategory(0);

		// SetTileSize stores the size and re-browses the folder SetupCategory just opened, so the
		// slots are rebuilt at the restored size (100 when nothing is saved).
		if (PlayerPrefs.HasKey("LibraryGridSizeKey")) {
			SetTileSize(PlayerPrefs.GetInt("LibraryGridSizeKey"));
		}
		else {
			SetTileSize(100);
		}
	}

	private void SetupCategory(int index) {
		_currentCategory = _categoryList[Mathf.Clamp(index, 0, _categoryList.Count - 1)];
		// Folder buttons from the previous category go back to their factory; one button is then
		// hired per group, using its position as the callback id.
		for (int i = 0; i < _activeListItems.Count; i++) {
			_activeListItems[i].SelectWithoutNotification(false);
			_activeListItems[i].ForceReturnToFactory();
		}

		_activeListItems.Clear();
		for (int i = 0; i < _currentCategory.groupList.Count; i++) {
			var item = _listItems.HireItem();
			_activeListItems.Add(item);
			item.SetupClick(i, ListClickCallback);
			item.SetTitle(_currentCategory.groupList[i].Name);
		}

		catagoryList.Arrange();
		// Reopens the folder remembered in _currentActiveGroup and scrolls the folder list to it
		// without calling Select.
		if (_activeListItems.Count > 0) {
			ListClickCallback(_activeListItems[_categoryList[index]._currentActiveGroup]);
			MoveToAndSelectFolderLocation(_categoryList[index]._currentActiveGroup, false);
		}
	}

	/// <summary>
	/// Shared by the folder buttons and the search item. It marks only the clicked item as
	/// selected, then shows the stored search results if the search item was clicked and results
	/// exist. Otherwise it opens the clicked folder and remembers it as the category's active
	/// group.
	/// </summary>
	public void ListClickCallback(UIListItemClickEvents obj) {
		if (obj == searchListItem) {
			searchListItem.SelectWithoutNotification(true);
		}
		else {
			searchListItem.SelectWithoutNotification(false);
		}

		for (int i = 0; i < _activeListItems.Count; i++) {
			if (_activeListItems[i] != obj) {
				_activeListItems[i].SelectWithoutNotification(false);
			}
			else {
				_activeListItems[i].SelectWithoutNotification(true);
			}
		}

		if (obj.Selected) {
			if (obj == searchListItem) {
				if (!(_searchFolder is null)) {
					BrowseSearchFolder(_searchFolder, true);
				}
			}
			else {
				_currentCategory._currentActiveGroup = obj.CallbackID;
				BrowseFolder(_currentCategory.groupList[obj.CallbackID]);
			}
		}
	}

	/// <summary>
	/// Runs the same highlight pass as ListClickCallback but without browsing; used when search
	/// results are shown directly.
	/// </summary>
	public void SelectListItemWithoutNotification(UIListItemClickEvents obj) {
		if (obj == searchListItem) {
			searchListItem.SelectWithoutNotification(true);
		}
		else {
			searchListItem.SelectWithoutNotification(false);
		}

		for (int i = 0; i < _activeListItems.Count; i++) {
			if (_activeListItems[i] != obj) {
				_activeListItems[i].SelectWithoutNotification(false);
			}
			else {
				_activeListItems[i].SelectWithoutNotification(true);
			}
		}
	}

	/// <summary>
	/// Saved immediately so the size survives restarts; RefreshFolder forces a rebuild because each
	/// slot takes the tile size when it is set up.
	/// </summary>
	public void SetTileSize(int tileSize) {
		PlayerPrefs.SetInt(_GRIDSIZE_PREF_KEY, tileSize);
		_gridTileSize = tileSize;
		RefreshFolder();
	}



	public void UpdateGridHeightLayout(float size) {
		if (size != 0f) {
			int heightInterval = Mathf.FloorToInt(size / _GRID_UPDATE_HEIGHT_INTERVAL);
			if (_heightInterval != heightInterval) {
				ArrangeGridList();
				_heightInterval = heightInterval;
			}
		}
	}

	/// <summary>
	/// Ignores calls made before Start has built the categories, and reselecting the category
	/// already shown does nothing; the search is switched to the new asset kind.
	/// </summary>
	public void SwitchCatagory(int index) {
		if (_categoryList == null || _categoryList.Count == 0) {
			return;
		}

		if (!ReferenceEquals(_categoryList[index], _currentCategory)) {
			_currentCategory = _categoryList[index];
			SetupCategory(index);
			_search.SwitchAssetKind(_currentCategory.kind);
		}
	}

	void RefreshFolder() {
		if (!(_currentFolder is null)) {
			BrowseFolder(_currentFolder, true);
		}
	}

	public void HighLightGroup(string groupTagName) {
		var items = _activeBrowserItemsDictionary.List;
		for (int i = 0; i < items.Count; i++) {
			if (items[i].GroupTagName == groupTagName) {
				items[i].Flash();
			}
		}
	}

	private AssetDb.DbGroup _currentFolder;
	private AssetDb.DbGroup _searchFolder;

	/// <summary>
	/// With filtered true, the group is shown and remembered as the search results, and the search
	/// item is highlighted. Otherwise the results are dropped and the category's active folder is
	/// shown again.
	/// </summary>
	public void BrowseSearchFolder(AssetDb.DbGroup group, bool filtered) {
		if (filtered) {
			_searchFolder = group;
			BrowseFolder(group);
			SelectListItemWithoutNotification(searchListItem);
		}
		else {
			if (_currentCategory == null) {
				return;
			}

			_searchFolder = null;
			BrowseFolder(_currentCategory.groupList[_currentCategory._currentActiveGroup]);
		}
	}

	/// <summary>
	/// Returns early when the same group is already shown, unless forced. Every slot goes back to
	/// the pool; entries that are not deprecated are sorted by GroupTagOrder, and the tag strip
	/// gets one tag per distinct GroupTagName, placed at the first slot hired with that name.
	/// </summary>
	private void BrowseFolder(AssetDb.DbGroup group, bool force = false) {
		if (ReferenceEquals(_currentFolder, group) && !force) {
			return;
		}

		var items = _activeBrowserItemsDictionary.List;
		if (group.Entries.Count > 0) {
			noResultText.SetActive(false);
		}
		else {
			noResultText.SetActive(true);
		}

		for (int i = 0; i < items.Count; i++) {
			items[i].ForceReturnToFactory();
		}

		_activeBrowserItemsDictionary.Clear();


		var boardEntries = group.Entries;

		_sortFolderList.Clear();
		_loadedGroupStrings.Clear();
		for (int k = 0; k < boardEntries.Count; k++) {
			var asset = boardEntries[k];
			if (!asset.IsDeprecated) {
				_sortFolderList.Add(asset);
			}
		}

		// List.Sort is not stable, so entries with equal GroupTagOrder may change their relative
		// order from one rebuild to the next.
		_sortFolderList.Sort((asset, boardAsset) => {
			return asset.GroupTagOrder < boardAsset.GroupTagOrder ? -1 : asset.GroupTagOrder == boardAsset.GroupTagOrder ? 0 : 1;
		});


		_tagStrip.Clear();
		for (int k = 0; k < _sortFolderList.Count; k++) {
			var asset = _sortFolderList[k];
			var slotItem = _gridItems.HireItem();
			slotItem.Setup(asset, _gridTileSize);
			if (!_loadedGroupStrings.Contains(asset.GroupTagName)) {
				_loadedGroupStrings.Add(asset.GroupTagName);
				_tagStrip.AddTag(asset.GroupTagName, slotItem.Rect);
			}

			_activeBrowserItemsDictionary.Add(asset.Id, slotItem);
		}

		ArrangeGridList();

		// Set last, so the early return above compares against the folder actually on display.
		_currentFolder = group;
	}

	public void BrowseFavourites() {
		BrowseFolder(_favouriteDbGroup);
	}

	public void BrowseHistory() {
		BrowseFolder(BuildingBoardTool.GetBuildHistory());
	}

	/// <summary>
	/// Records the user's choice so that GUIShow reopens the panel only if it was left open here.
	/// </summary>
	public void ToggleOpen() {
		Open(!_isOpen);
		_shouldStayOpen = _isOpen;
	}

	private bool _shouldStayOpen;
	private readonly List<AssetDb.DbEntry> _sortFolderList = new List<AssetDb.DbEntry>();
	private readonly List<string> _loadedGroupStrings = new List<string>();
	private Tweening.Tween _openTween;
	private bool _isOpen;

	/// <summary>
	/// Does nothing while the GUI is hidden or when the panel is already in the requested state.
	/// Any running tween is destroyed and a 0.2 s tween starts from the current height: up to
	/// _browserHeight when opening, or down to 60 when closing. Only the opening tween re-arranges
	/// the grid when it ends, and favourites are loaded on opening.
	/// </summary>
	public void Open(bool value = true) {
		if (!_uiIsShowing) {
			return;
		}

		if (_isOpen == value) {
			return;
		}

		_openTween?.Destroy();
		if (value) {
			LoadFavouritesToPlayerPrefs();
			_openTween = Tween.to(_currentBrowserHeight, _browserHeight, 0.2f, Tween.EaseType.easeInOutCubic, tween => { SetBrowserHeight((float)tween.Value); }, tween => { ArrangeGridList(); });
		}
		else {
			_openTween = Tween.to(_currentBrowserHeight, 60f, 0.2f, Tween.EaseType.easeInOutCubic, tween => { SetBrowserHeight((float)tween.Value); });
		}

		_isOpen = value;
		// Resets the grid scroll to the top.
		browseScroll.anchoredPosition = new Vector2(browseScroll.anchoredPosition.x, 0);
		UpdateGridHeightLayout(_browserHeight);
	}

	private void ArrangeGridList() {
		// Passes the panel rect height plus 30% of a tile, and the tile size plus 6; e.g.
		// 100-pixel tiles in a 310-high rect pass 340 and 106.
		gridList.Arrange(0, browserRect.GetHeight() + _gridTileSize * 0.3f, _gridTileSize + 6);
	}

	private float _currentBrowserHeight = 60f;

	private void SetBrowserHeight(float height) {
		_currentBrowserHeight = height;
		OnDragChange?.Invoke(_currentBrowserHeight);
	}

	/// <summary>
	/// Acts only while open. The drag is divided by the UI scale to get canvas units. The applied
	/// height is clamped between tile size plus 80 and the old target, and the target is clamped
	/// between tile size plus 80 and 40% of the scaled screen height. E.g. tiles 100, target and
	/// current 310, drag 20 at scale 1: the applied height stays 310 and the target becomes 330 if
	/// the screen allows it.
	/// </summary>
	public void OnBrowserDragResize(Vector2 drag) {
		if (_isOpen) {
			drag.y = drag.y == 0 ? 0 : drag.y / GameSettings.UIScale;
			SetBrowserHeight(Mathf.Clamp(_currentBrowserHeight + drag.y, _gridTileSize + 80, _browserHeight));
			_browserHeight += drag.y;
			_browserHeight = Mathf.Clamp(_browserHeight, _gridTileSize + 80, GetUIScaledScreenSize().y * 0.4f);
			UpdateGridHeightLayout(_browserHeight);
		}
	}

	private Vector2 GetUIScaledScreenSize() {
		var rect = GUIManager.GetCanvasScaledRect();
		return new Vector2(rect.width, rect.height);
	}

	/// <summary>
	/// After saving the target height, the grid layout is re-checked against the applied height
	/// rather than the target.
	/// </summary>
	public void OnBrowserDragResizeEnd() {
		PlayerPrefs.SetFloat(_LIBRARYHEIGHT_PREF_KEY, _browserHeight);
		UpdateGridHeightLayout(_currentBrowserHeight);
	}

	/// <summary>
	/// Builds one CategoryInfo per kind and presets its active folder from
	/// defaultFoldersInCategories, reusing the last name when there are more categories than names.
	/// It then maps every entry id to its indices; Dictionary.Add throws if one id appears in two
	/// groups.
	/// </summary>
	private void SetupAssetIndex((AssetDb.DbEntry.EntryKind, List<AssetDb.DbGroup>)[] all) {
		for (int i = 0; i < all.Length; i++) {
			var catagoryEntry = new CategoryInfo(all[i].Item1, all[i].Item2);
			catagoryEntry.SetCurrentGroupToFolderName(defaultFoldersInCategories[Mathf.Clamp(i, 0, defaultFoldersInCategories.Length - 1)]);
			_categoryList.Add(catagoryEntry);
			var dbGroups = all[i].Item2;
			for (int j = 0; j < dbGroups.Count; j++) {
				var group = dbGroups[j];
				for (int k = 0; k < group.Entries.Count; k++) {
					var entry = group.Entries[k];
					_assetDictionary.Add(entry.Id, new AssetIndex(i, j, k));
				}
			}
		}
	}

	[SerializeField] private string[] defaultFoldersInCategories;

	/// <summary>
	/// Ids not indexed at Start only log a warning. Otherwise it opens the panel, switches to the
	/// asset's category, selects its folder and scrolls to it, then flashes the asset's slot and
	/// moves the tag strip to that slot's x position.
	/// </summary>
	public void FindAsset(NGuid id) {
		if (!_assetDictionary.ContainsKey(id)) {
			Debug.LogWarning("Could not find Asset");
			return;
		}

		Open(true);

		var index = _assetDictionary[id];
		SwitchCatagory(index.CategoryIndex);
		MoveToAndSelectFolderLocation(index.FolderIndex);

		var item = _activeBrowserItemsDictionary[id];
		item.Flash();
		_tagStrip.GoToLocation(item.Rect.anchoredPosition.x);
	}

	/// <summary>
	/// The target scroll y is the item's negated y minus half the viewport height, e.g. an item at
	/// y -200 in a 300-high viewport gives 200 - 150 = 50; any running scroll tween is replaced.
	/// </summary>
	private void MoveToAndSelectFolderLocation(int folderIndex, bool select = true) {
		var item = _activeListItems[folderIndex];
		if (select) {
			item.Select(true);
		}

		var folderScrollHeight = folderScroll.transform.parent.GetComponent<RectTransform>().GetHeight() * 0.5f;
		var p = folderScroll.anchoredPosition;
		var diff = -item.GetComponent<RectTransform>().anchoredPosition.y - folderScrollHeight;
		_tweenToFolderListScrollPosition?.Destroy();
		_tweenToFolderListScrollPosition = Tween.to(p.y, diff, 0.5f, Tween.EaseType.easeOutCubic, tween => {
			var pos = folderScroll.anchoredPosition;
			pos.y = (float) tween.Value;
			folderScroll.anchoredPosition = pos;
		});
	}

	private Tween _tweenToBrowseScrollPosition;
	private Tween _tweenToFolderListScrollPosition;
	private Tween _buttonTween;

	/// <summary>
	/// Reopens the panel only if the user had left it open through ToggleOpen.
	/// </summary>
	public void GUIShow() {
		_uiIsShowing = true;

		openButton.gameObject.SetActive(true);
		sampleButton.gameObject.SetActive(true);

		if (_shouldStayOpen) {
			Open(true);
		}
	}

	/// <summary>
	/// Closing must happen before the flag is cleared, because Open refuses to act once
	/// _uiIsShowing is false.
	/// </summary>
	public void GUIHide() {
		Open(false);
		_uiIsShowing = false;

		openButton.gameObject.SetActive(false);
		sampleButton.gameObject.SetActive(false);
	}

	public bool IsShowing() {
		return _uiIsShowing;
	}
}
