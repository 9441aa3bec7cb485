/*
 * Fetches the player's campaigns, shows them in a UI list ordered by last play time, and moves the
 * info and changelog panels as entries are selected or deselected. Selecting an entry stores it in
 * Selected and sends a join request for it. Leaving a campaign clears the selection and fetches
 * the list again. Creating a campaign first waits for the best-region search, restarting it after
 * a failure, then calls the backend and fetches the list again. Alias-change broadcasts update the
 * cached list in place. Subscriptions are added in OnEnable and removed in OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarteTro;
using UnityEngine;

public class CampaignPanel : MonoBehaviour, IBroadcastListener<Api4CampaignAliasUpdated>
{
    [SerializeField] private GameObject _loadingIcon;
    [SerializeField] private GameObject _emptyIcon;
    [SerializeField] private CampaignInfoPanel campaignInfoPanel;
    [SerializeField] private UIList _list;
    [SerializeField] private RectTransformTweener _campaignInfoTweener;
    [SerializeField] private RectTransformTweener _changelogTweener;

    private int _campaignID = -1;
    /// <summary>
    /// Cache of the last fetch. UpdateListUI sorts it in place, and OnBroadcastMessage replaces
    /// entries in it, so the list can be redrawn without going back to the backend.
    /// </summary>
    private readonly List<CampaignInfo> _mostRecentCampaignList = new List<CampaignInfo>();
    private Region _bestPhotonRegion;
    /// <summary>
    /// Null means no campaign is chosen. It is set by list selection, cleared in OnLeftCampaign,
    /// and read by HostOrJoin to decide what the play button joins.
    /// </summary>
    public CampaignInfo Selected { get; private set; }

    private void Start()
    {
        _changelogTweener.TweenBackwards();
        // Starts the region search that CreateCampaignWithBestRegion later waits on.
        Regions.StartSearchForBestRegion();
    }

    private void OnEnable()
    {
        _list.OnSelect += _list_OnSelect;
        _list.OnDeselect += OnDeselect;
        // Removing before adding leaves exactly one handler on each static event, even if OnEnable
        // runs twice without OnDisable in between.
        CampaignSessionManager.OnPlayerInfoUpdated -= OnPlayerInfoUpdated;
        CampaignSessionManager.OnPlayerInfoUpdated += OnPlayerInfoUpdated;
        CampaignSessionManager.OnCampaignUpgradeOrDowngrade -= UpdateList;
        CampaignSessionManager.OnCampaignUpgradeOrDowngrade += UpdateList;
        campaignInfoPanel.OnLeftCampaign -= OnLeftCampaign;
        campaignInfoPanel.OnLeftCampaign += OnLeftCampaign;

        // Registration routes Api4CampaignAliasUpdated messages to OnBroadcastMessage until
        // OnDisable unregisters.
        BackendSocketClient.RegisterForBroadcast(this);
    }

    private void OnDisable()
    {
        BackendSocketClient.UnregisterFromBroadcast(this);
        CampaignSessionManager.OnCampaignUpgradeOrDowngrade -= UpdateList;
        CampaignSessionManager.OnPlayerInfoUpdated -= OnPlayerInfoUpdated;
        // These referenced objects may already be destroyed during teardown. Unity's overloaded
        // null check catches that before unsubscribing.
        if (campaignInfoPanel != null)
        {
            campaignInfoPanel.OnLeftCampaign -= OnLeftCampaign;
        }

        if (_list != null)
        {
            _list.OnSelect -= _list_OnSelect;
            _list.OnDeselect -= OnDeselect;
        }
    }

    private void _list_OnSelect(UIListItem obj)
    {
        // Selection runs the changelog tweener forward and the info tweener backward, the reverse
        // of what OnDeselect does.
        if (!_changelogTweener.IsTweeningForward)
        {
            _changelogTweener.TweenForward();
        }

        _campaignInfoTweener.TweenBackwards();

        if (Selected != null)
        {
            _campaignInfoTweener.SetTimer(0.6f);
        }

        // The cast assumes every list entry is a CampaignUIListItem. Any other item type gives
        // null, and the next line throws.
        CampaignUIListItem item = obj as CampaignUIListItem;
        Selected = item.GetCampaignData();
        campaignInfoPanel.SetData(Selected);
        // Selecting an entry already sends the join request, before the player presses play.
        CampaignSessionManager.RequestJoinCampaign(Selected, default);
    }

    private void OnDeselect()
    {
        _changelogTweener.TweenBackwards();
        _campaignInfoTweener.TweenForward();
    }


    public void UpdateList()
    {
        // The list stays hidden until the fetch succeeds. The failure callback ends the loading
        // state and shows the list again.
        _list.gameObject.SetActive(false);
        // On success the cache is replaced with the fetched campaigns and redrawn. UpdateListUI
        // then hides the loading icon and shows the list again.
        Campaigns.GetAllCampaigns(campaigns =>
        {
            _mostRecentCampaignList.Clear();
            _mostRecentCampaignList.AddRange(campaigns);
            UpdateListUI();
        }, () =>
        {
            _loadingIcon.SetActive(false);
            _list.gameObject.SetActive(true);
        });
    }

    private void UpdateListUI()
    {
        _list.ClearList();
        // Sorts newest first. A campaign never played has a null LastPlayed, which counts as
        // DateTime.MaxValue, so it sorts to the top. Example: played 1 day ago, played 3 days ago,
        // never played gives the order never played, 1 day, 3 days.
        _mostRecentCampaignList.Sort((CampaignInfo x, CampaignInfo y) =>
            (y.LastPlayed ?? DateTime.MaxValue).CompareTo(x.LastPlayed ?? DateTime.MaxValue));

        for (int i = 0; i < _mostRecentCampaignList.Count; i++)
        {
            // Each row is rebuilt from the cache and starts deselected, even if it was highlighted
            // before the redraw.
            CampaignUIListItem info = _list.AddToList() as CampaignUIListItem;
            info.SetData(_mostRecentCampaignList[i]);
            info.Deselect();
        }

        // The empty icon appears only when the fetch returned no campaigns.
        if (_mostRecentCampaignList.Count == 0)
        {
            _emptyIcon.SetActive(true);
        }
        else
        {
            _emptyIcon.SetActive(false);
        }

        _loadingIcon.SetActive(false);
        _list.gameObject.SetActive(true);
    }

    public void CreateCampaign()
    {
        // Only Submit passes the typed name on to DispatchCreateCampaign. Cancel and the other
        // callback do nothing.
        SystemMessage.AskForTextInput(
            "Create a Campaign",
            "What will be the name of your campaign",
            "Submit",
            DispatchCreateCampaign,
            () => { },
            "Cancel",
            () => { },
            "");
    }

    public void OnLeftCampaign()
    {
        // Clears the highlight on every row and then the selection. The list is fetched again
        // because the player's membership has changed.
        CampaignUIListItem[] items = _list.GetComponentsInChildren<CampaignUIListItem>();
        for (int i = 0; i < items.Length; i++)
        {
            items[i].Deselect();
        }

        Selected = null;
        OnDeselect();
        UpdateList();
    }

    /// <summary>
    /// Creation runs as a coroutine because it waits across frames for the region search.
    /// </summary>
    private void DispatchCreateCampaign(string name) => StartCoroutine(CreateCampaignWithBestRegion(name));

    private IEnumerator CreateCampaignWithBestRegion(string name)
    {
        // A start value of 2 allows three waits and two restarts before giving up.
        int attemptsRemaining = 2;

        // Messages are picked by attemptsRemaining. The first failure shows the last entry (index
        // 2), the second shows index 1, and the final give-up shows index 0.
        string[] reattemptMessages =
        {
            "Dang, sorry there must be something up on the backend. We couldn't find the region.",
            "Failed to find best server for your region again. Trying one more time before giving up",
            "Failed to find best server for your region. Trying again"
        };

        // The notice shows only while a search is still pending, with no result and no failure
        // yet.
        if (Regions.BestPhotonRegion == null && Regions.FindBestPhotonRegionFailed == false)
        {
            SystemMessage.DisplayInfoText("Finding best server for your region", 6f);
        }


        string region = null;
        while (attemptsRemaining >= 0)
        {
            // This resumes as soon as the region search either succeeds or reports failure.
            // Each retry restarts the search before waiting again.
            yield return new WaitUntil(() => Regions.BestPhotonRegion != null || Regions.FindBestPhotonRegionFailed);
            // Trace: the first failure shows message 2, sets the count to 1 and restarts. The
            // second shows message 1, sets it to 0 and restarts. The third shows message 0 and
            // ends the coroutine without creating anything.
            if (Regions.BestPhotonRegion == null)
            {
                SystemMessage.DisplayInfoText(reattemptMessages[attemptsRemaining], 2.5f);
                if (attemptsRemaining == 0)
                {
                    yield break;
                }

                attemptsRemaining--;
                Regions.StartSearchForBestRegion();
            }
            else
            {
                // The found region's cluster is what gets sent with the create request.
                region = Regions.BestPhotonRegion.Cluster;
                break;
            }
        }

        // While the request runs, the list is hidden and the loading icon shown. Both the response
        // and the exception callbacks call UpdateList to restore the list.
        _list.gameObject.SetActive(false);
        _loadingIcon.SetActive(true);
        _emptyIcon.SetActive(false);
        // The predicate below decrements before testing, so it returns true for the first three
        // calls (2, 1, 0) and false on the fourth (-1).
        int retries = 3;
        yield return GarteTro.Api3.CreateCampaign(name, region, BackendManager.SessionId
            , response =>
            {
                // Any nonzero ResCode counts as a failure. The list is fetched again either way.
                if (response.ResCode != 0)
                {
                    SystemMessage.SendSystemMessage("Failed", "Could not create campaign", "OK", () => { });
                }

                UpdateList();
            }, (e) =>
            {
                WebLink.OnException(e);
                UpdateList();
            }, we =>
            {
                retries--;
                return retries >= 0;
            }, 15f);
    }

    private void OnPlayerInfoUpdated()
    {
        // Player updates are used only when the session manager's current campaign is the selected
        // one. Updates for another campaign are ignored.
        if (Selected != null && CampaignSessionManager.Id == Selected.CampaignId)
        {
            campaignInfoPanel?.SetMembers(Selected, CampaignSessionManager.PlayersInfo);
        }
    }

    public void OnBroadcastMessage(Api4CampaignAliasUpdated msg)
    {
        // The broadcast carries a raw id. Wrapping it in CampaignGuid lets it be compared with the
        // cached CampaignId values.
        CampaignGuid updatedCampaignGuid = new CampaignGuid(msg.CampaignId);
        int index = _mostRecentCampaignList.FindIndex((x) => x.CampaignId == updatedCampaignGuid);

        // Broadcasts about campaigns that are not in the cache are ignored.
        if (index != -1)
        {
            // The entry is replaced by a clone that carries the new alias. The list is redrawn
            // from the cache, and the info panel gets the new info.
            CampaignInfo newInfo = _mostRecentCampaignList[index].CloneWithNewAlias(msg.NewAlias);
            _mostRecentCampaignList[index] = newInfo;
            UpdateListUI();
            campaignInfoPanel?.OnCampaignInfoUpdated(newInfo);
        }
    }
}
