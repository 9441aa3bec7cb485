/*
 * Keeps a static list of the open board's markers in step with the campaign's marker list and
 * forwards marker edits to the backend, reporting failed calls as info text. When the campaign's
 * markers change and a board is loaded, ApplyFromBackendForBoard compares both lists and tells
 * GmBlockManager what was removed, added or changed, while a static flag keeps those removals from
 * being sent back as deletes. Name labels take two calls in order: BeginIndicatorUpdate with a
 * camera, then CompleteIndicatorUpdate, which retires labels of bookmarks out of view and hires or
 * moves the rest. A hint object is kept alive from Update until EndMarkerHint drops it.
 */
using System.Collections.Generic;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using GarteTro;
using UnityEngine;

/// <summary>
/// The markers (bookmarks) of the board open now: sends the changes to the backend, shows the
/// campaign's markers of this board as GM blocks, draws the bookmarks' names and the hover hint.
/// </summary>
public class MarkerManager : SimpleSingletonBehaviour<MarkerManager>
{
    private const int MAX_INDICATOR_NAME_LENGTH = 32;

    [SerializeField] private MarkerHintBase _hintPrefab;
    [SerializeField] private float _hintSpinSpeed = 360f;

    /// <summary>
    /// The markers of the current board, as last applied from the campaign's list.
    /// </summary>
    public static readonly BList<Marker> MarkerList = new BList<Marker>(100);

    /// <summary>
    /// Default while no hint is shown; EndMarkerHint compares against it so that ending an older
    /// hint leaves the current one alone.
    /// </summary>
    public static MarkerGuid ActiveHintedMarkerId { get; private set; }
    /// <summary>
    /// Reset to 0 by SetMarkerHint and raised by _hintSpinSpeed per second in Update, with no
    /// wrapping here; at 360 it gains 360 each second.
    /// </summary>
    public static float HintAngle { get; private set; }

    private MarkerHintBase _hint;

    /// <summary>
    /// Set by BeginIndicatorUpdate and cleared by CompleteIndicatorUpdate, so a Complete with no
    /// Begin before it returns at once.
    /// </summary>
    private static Camera _indicatorCamera;
    /// <summary>
    /// One label per visible bookmark, kept across updates so that a label is retitled and moved
    /// rather than hired again.
    /// </summary>
    private static readonly Dictionary<MarkerGuid, UIInGameText.HiredText> _nameIndicators = new Dictionary<MarkerGuid, UIInGameText.HiredText>();
    private static readonly HashSet<MarkerGuid> _visibleBookmarks = new HashSet<MarkerGuid>();
    /// <summary>
    /// Ids to retire are gathered first because removing from _nameIndicators while enumerating it
    /// would throw.
    /// </summary>
    private static readonly List<MarkerGuid> _retiring = new List<MarkerGuid>();
    /// <summary>
    /// True only around the OnGmBlockRemoved call in ApplyFromBackendForBoard; RemoveMarker checks
    /// it.
    /// </summary>
    private static bool _applyingRemoval;

    protected override void OnInstanceSetup()
    {
        CampaignSessionManager.OnCampaignMarkersChanged += OnCampaignMarkersChanged;
    }

    protected override void OnInstanceDestroy()
    {
        CampaignSessionManager.OnCampaignMarkersChanged -= OnCampaignMarkersChanged;
    }

    private static void OnCampaignMarkersChanged()
    {
        // ApplyFromBackendForBoard reads CurrentBoardInfo, so changes arriving with no board
        // loaded are skipped.
        if (BoardSessionManager.Board != null)
            ApplyFromBackendForBoard(CampaignSessionManager.Markers);
    }

    #region Backend
    public static void AddMarker(MarkerBlock marker)
    {
        var bookmark = new Api5Bookmark
        {
            Id = marker.Id.Value,
            BoardId = BoardSessionManager.CurrentBoardInfo.Id.Value,
            Position = marker.Position,
            Height = marker.Height,
            Alias = marker.Name,
            Link = marker.Link,
        };
        // MarkerList is not touched here; a non-zero result code shows the message and an
        // exception is logged.
        Api5.BookmarkSet(bookmark, resp => ReportFailure(resp.ResCode, "Could not place the marker"), Debug.LogException);
    }

    /// <summary>
    /// Not sent while ApplyFromBackendForBoard removes the GM block of a marker the backend no longer has
    /// here: the block's removal calls back here.
    /// </summary>
    public static void RemoveMarker(MarkerGuid id)
    {
        if (_applyingRemoval)
            return;
        Api3.BookmarkDelete(id.Value, resp => ReportFailure(resp.ResCode, "Could not remove the marker"), Debug.LogException);
    }

    public static void SetLink(MarkerGuid id, string link)
    {
        Api5.BookmarkUpdateLink(id.Value, link, resp => ReportFailure(resp.ResCode, "Could not set the marker's link"), Debug.LogException);
    }

    public static void SetMarkerName(MarkerGuid id, string name)
    {
        Api5.BookmarkUpdateName(id.Value, name, resp => ReportFailure(resp.ResCode, "Could not rename the marker"), Debug.LogException);
    }

    private static void ReportFailure(int resCode, string text)
    {
        if (resCode != 0)
            SystemMessage.DisplayInfoText(text);
    }

    /// <summary>
    /// Takes the markers of the current board out of the campaign's list: the ones that are new,
    /// changed or gone are added, updated or removed in the GM blocks.
    /// </summary>
    public static void ApplyFromBackendForBoard(BList<CampaignMarker> markers)
    {
        var boardId = BoardSessionManager.CurrentBoardInfo.Id;
        var gmBlocks = GmBlockManager.InstanceOrNull;

        // Walks backwards because RemoveAtSwapBack moves the last entry into slot i: with three
        // markers, removing index 1 moves index 2, already checked, into it.
        for (int i = MarkerList.Length - 1; i >= 0; --i)
        {
            var id = MarkerList[i].Id;
            int index = markers.FindIndex(m => m.Id == id);
            // A marker goes when the campaign no longer lists it or lists it on another board.
            if (index == -1 || markers[index].BoardId != boardId)
            {
                MarkerList.RemoveAtSwapBack(i);
                _applyingRemoval = true;
                // With no GmBlockManager the marker still leaves MarkerList; the flag is cleared
                // right after so later user removals are sent.
                gmBlocks?.OnGmBlockRemoved(id.Value);
                _applyingRemoval = false;
            }
        }

        var buffer = markers.GetBufferUnsafe(out var count);
        for (int i = 0; i < count; ++i)
        {
            if (buffer[i].BoardId != boardId)
                continue;

            // Entries of other boards were skipped above, so MarkerList only gets this board's
            // markers.
            var marker = (Marker)buffer[i];
            int index = MarkerList.FindIndex(m => m.Id == marker.Id);
            if (index == -1)
            {
                MarkerList.Add(marker);
                gmBlocks?.OnGmBlockAdded(marker);
            }
            else if (!MarkerList[index].Equals(marker))
            {
                MarkerList[index] = marker;
                gmBlocks?.OnGmBlockStateChanged(marker);
            }
        }
    }
    #endregion

    #region Goto
    /// <summary>
    /// Goes to a bookmark from a link: in this campaign, or joining the campaign that holds it.
    /// </summary>
    public static void ProcessGotoBookmarkData(MarkerGuid id)
    {
        Api5.BookmarkGet(id.Value, resp =>
        {
            if (resp.ResCode != 0)
            {
                SystemMessage.DisplayInfoText("Could not find that bookmark");
                return;
            }

            var marker = CampaignMarker.ToCampaignMarker(resp.Bookmark);
            var campaign = new CampaignInfo(resp.CampaignInfo);
            // Same campaign jumps directly; otherwise the marker is handed to the join request as
            // where to land.
            if (campaign.CampaignId == CampaignSessionManager.Id)
                GotoBookmarkInCurrentCampaign(marker);
            else
                CampaignSessionManager.RequestJoinCampaign(campaign, marker);
        }, Debug.LogException);
    }

    public static void GotoBookmarkInCurrentCampaign(CampaignMarker marker)
    {
        // On the open board only the camera moves, with no board load.
        if (marker.BoardId == BoardSessionManager.CurrentBoardInfo.Id)
        {
            CameraController.MoveToPosition(marker.Position, true, true);
            return;
        }

        var boards = CampaignSessionManager.MostRecentBoardList;
        int index = boards.FindIndex(b => b.Id == marker.BoardId);
        // The board is looked up in the most recent board list; one missing from it cannot be
        // loaded.
        if (index == -1)
        {
            SystemMessage.DisplayInfoText("The board of that bookmark is not in this campaign");
            return;
        }

        // As when joining a campaign at a bookmark: position and cut plane from the marker, the
        // camera's angles and zoom kept.
        var oldCamState = CameraController.Instance.GetCutsceneState();
        var cameraState = new CutsceneData(marker.Position, oldCamState.TiltEuler, oldCamState.RotationEuler, oldCamState.Zoom, marker.Height);
        BoardSessionManager.RequestFetchAndLoadBoard(boards[index], new BoardDestination { CameraState = cameraState, IsFallback = false });
    }
    #endregion

    #region Indicators
    public static string TreatNameForIndicator(string name)
    {
        // Names up to 32 characters, and null, pass unchanged; a 40-character name becomes its
        // first 29 characters plus "...", 32 in all.
        if (name == null || name.Length <= MAX_INDICATOR_NAME_LENGTH)
            return name;
        return name.Substring(0, MAX_INDICATOR_NAME_LENGTH - 3) + "...";
    }

    /// <summary>
    /// Finds the bookmarks in the camera's view; CompleteIndicatorUpdate then shows their names.
    /// </summary>
    public static void BeginIndicatorUpdate(Camera cam)
    {
        _indicatorCamera = cam;
        _visibleBookmarks.Clear();

        var buffer = MarkerList.GetBufferUnsafe(out var count);
        for (int i = 0; i < count; ++i)
        {
            // Only bookmarks get name labels; other markers are skipped.
            if (!buffer[i].GetIsBookmark())
                continue;

            var viewport = cam.WorldToViewportPoint(buffer[i].Position);
            // z above 0 keeps out points behind the camera, which can project into the 0 to 1
            // range too.
            if (viewport.z > 0 && viewport.x >= 0 && viewport.x <= 1 && viewport.y >= 0 && viewport.y <= 1)
                _visibleBookmarks.Add(buffer[i].Id);
        }
    }

    public static void CompleteIndicatorUpdate()
    {
        // Without a GUIManager it returns before clearing the camera, so the labels keep their
        // last state.
        if (_indicatorCamera == null || !GUIManager.HasInstance)
            return;
        _indicatorCamera = null;

        _retiring.Clear();
        foreach (var pair in _nameIndicators)
        {
            if (!_visibleBookmarks.Contains(pair.Key))
                _retiring.Add(pair.Key);
        }
        foreach (var id in _retiring)
        {
            // Retire is called before removal so the label is released rather than left in the
            // scene.
            _nameIndicators[id].Retire();
            _nameIndicators.Remove(id);
        }

        var buffer = MarkerList.GetBufferUnsafe(out var count);
        for (int i = 0; i < count; ++i)
        {
            var marker = buffer[i];
            if (!_visibleBookmarks.Contains(marker.Id))
                continue;

            var text = TreatNameForIndicator(marker.Name);
            if (_nameIndicators.TryGetValue(marker.Id, out var indicator))
            {
                indicator.Text = text;
                indicator.SetWorldPosition(marker.Position);
            }
            else
            {
                // A newly visible bookmark gets a label hired at its position with the shortened
                // name.
                _nameIndicators.Add(marker.Id, GUIManager.Instance.InGameText.HireText(text, marker.Position));
            }
        }
    }
    #endregion

    #region Hint
    public void SetMarkerHint(in CampaignMarker marker)
    {
        ActiveHintedMarkerId = marker.Id;
        HintAngle = 0f;
        // A new hint is made without touching any earlier one; that one is no longer kept alive by
        // Update.
        _hint = Instantiate(_hintPrefab, marker.Position, Quaternion.identity);
        _hint.Init(marker.Id);
    }

    public void EndMarkerHint(MarkerGuid id)
    {
        // The hint shrinks away by itself once it is no longer kept alive.
        if (ActiveHintedMarkerId != id)
            return;
        ActiveHintedMarkerId = default;
        // With _hint null, Update stops advancing HintAngle and calling KeepAlive.
        _hint = null;
    }

    private void Update()
    {
        if (_hint == null)
            return;
        HintAngle += _hintSpinSpeed * Time.deltaTime;
        // Called every frame, the hint stays while _hint points at it.
        _hint.KeepAlive();
    }
    #endregion
}
