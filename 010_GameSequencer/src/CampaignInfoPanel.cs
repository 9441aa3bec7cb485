/*
 * Shows the selected campaign's details and runs the owner or member actions on it: delete, leave,
 * rename, downgrade and upgrade. SetData fills the title and a rich-text description and stores
 * the campaign in _currentCampaign, which every later handler and update reads, so it must run
 * before any button handler or SetMembers. While enabled, the panel listens to
 * CampaignSessionManager and refreshes the title and action buttons when an update is for the
 * shown campaign. Delete and leave go through confirmation dialogs, and their results raise
 * OnLeftCampaign so whoever holds the panel can react.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class CampaignInfoPanel : MonoBehaviour
{
    [SerializeField] 
    private TextMeshProUGUI _title;
    [SerializeField] 
    private TextMeshProUGUI _description;
    [SerializeField] 
    private GameObject[] campaignOwnershipState;
    [SerializeField]
    CampaignTitle _campaignTitle;
    private CampaignInfo _currentCampaign;
    /// <summary>
    /// Raised when the shown campaign has been deleted or left.
    /// </summary>
    public event Action OnLeftCampaign;

    private void OnEnable()
    {
        // Removing first keeps a repeated OnEnable from adding the handler twice, because removing
        // a handler that is not attached does nothing.
        CampaignSessionManager.OnCampaignInfoUpdated -= OnCampaignInfoUpdated;
        CampaignSessionManager.OnCampaignInfoUpdated += OnCampaignInfoUpdated;
    }
    private void OnDisable()
    {
        CampaignSessionManager.OnCampaignInfoUpdated -= OnCampaignInfoUpdated;
    }

    public void SetData(CampaignInfo info)
    {
        _currentCampaign = info;
        _title.text = info.Alias;
        _campaignTitle.UpdateTitle(info);
        UpdateDeleteOrLeaveButtonText(info);

        // Later checks override earlier ones. An owner who can also GM shows as "Owner", and a
        // non-owner with GM rights shows as "Game Master".
        var role = "Player";
        if (info.CanGm)
        {
            role = "Game Master";
        }
        if (info.IsOwner)
        {
            role = "Owner";
        }

        // The member list is known only for the campaign the session manager currently holds, so
        // any other campaign shows "..." instead.
        var players = CampaignSessionManager.Id == info.CampaignId
            ? MakePlayerListString(info, CampaignSessionManager.PlayersInfo)
            : "...";


        // A set date renders as the weekday name, two-digit day, full month name, four-digit year
        // and 24-hour time.
        var lastPlayed = info.LastPlayed == null
            ? "Never"
            : info.LastPlayed?.ToString("dddd, dd MMMM yyyy HH:mm");
        
        _description.text =
$@"<size=18>Last Played</size>
<color=#aaaaaa>{lastPlayed}</color>

<size=18>Role</size>
<color=#ff8822>{role}</color>

<size=18>Players</size>
<color=#ff8822>{players}</color>
";
    }

    /// <summary>
    /// Updates for other campaigns, or updates that arrive before SetData, are ignored. Only the
    /// title and buttons refresh here; the description text is not rebuilt.
    /// </summary>
    public void OnCampaignInfoUpdated(CampaignInfo info)
    {
        if (_currentCampaign != null && info.CampaignId == _currentCampaign.CampaignId)
        {
            _currentCampaign = info;
            _campaignTitle.UpdateTitle(info);
            UpdateDeleteOrLeaveButtonText(_currentCampaign);
        }
    }

    /// <summary>
    /// Hides every state object, then shows exactly one. Index 1 is for an owner below version 1,
    /// and 4 is for a current owner created before early access. Index 0 is for other owners, 3 for
    /// a non-owner below version 1, and 2 for other non-owners. The version comes from the
    /// argument, but the ownership and early-access flags come from _currentCampaign.
    /// </summary>
    private void UpdateDeleteOrLeaveButtonText(CampaignInfo info)
    {
        bool isTooOldVersion = info.Version < 1;

        foreach (var ownershipState in campaignOwnershipState)
        {
            ownershipState.SetActive(false);
        }

        if (_currentCampaign.IsOwner)
        {
            if (isTooOldVersion)
            {
                campaignOwnershipState[1].SetActive(true);
            }
            else
            {
                if (_currentCampaign.CreatedBeforeEarlyAccess)
                {
                    campaignOwnershipState[4].SetActive(true);
                }
                else
                {
                    campaignOwnershipState[0].SetActive(true);
                }
            }
        }
        else
        {
            if (isTooOldVersion)
            {
                campaignOwnershipState[3].SetActive(true);
            }
            else
            {
                campaignOwnershipState[2].SetActive(true);
            }
        }
    }


    public void SetMembers(CampaignInfo info, Dictionary<PlayerGuid, PlayerInfo> members)
    {
        // An empty member map leaves the panel unchanged. SetData receives the stored campaign
        // rather than the argument, so the description is rebuilt from _currentCampaign and the
        // session's current player list.
        if (info.CampaignId == _currentCampaign.CampaignId && members.Count > 0)
        {
            UpdateDeleteOrLeaveButtonText(info);
            _campaignTitle.UpdateTitle(info);
            SetData(_currentCampaign);
        }
    }

    /// <summary>
    /// Keeps only members with play rights. Each one is tagged " (Owner)" if listed in OwnerIds, or
    /// otherwise " (GM)" if they have GM rights, and then the strings are sorted. Each entry
    /// already ends with a newline and entries are joined by another, so names are separated by a
    /// blank line. For example, members "B (GM)" and "A" give "A", a blank line, then "B (GM)".
    /// </summary>
    private static string MakePlayerListString(in CampaignInfo info, Dictionary<PlayerGuid, PlayerInfo> members)
    {
        
        var playersList = new List<string>(members.Count);
        foreach (var (playerGuid, playerInfo) in members)
        {
            if (playerInfo.Rights.CanPlay)
            {
                var playerRole = playerInfo.Name;
                if (info.OwnerIds.Contains(playerGuid))
                {
                    playerRole += " (Owner)";
                }
                else if (playerInfo.Rights.CanGm)
                {
                    playerRole += " (GM)";
                }

                playerRole += "\n";
                playersList.Add(playerRole);
            }
        }
        playersList.Sort();
        return string.Join("\n", playersList);
    }

    /// <summary>
    /// Owners delete the whole campaign, while everyone else only removes themselves. If no
    /// campaign is set, this does nothing.
    /// </summary>
    public void DeleteSelectedCampaignIfGmOrRemoveSelfIfPlayer()
    {
        if (_currentCampaign == null)
        {
            return;
        }

        if (_currentCampaign.IsOwner)
        {
            DeleteSelectedCampaign();
        }
        else
        {
            LeaveCampaign();
        }
    }

    public void DowngradeSelectedCampaign()
    {
        if (_currentCampaign.IsOwner)
        {
            // The retry predicate below decrements this on each call: it returns true on its first
            // three calls and false on the fourth.
            var retries = 3;
            SystemMessage.AskToConfirmDelete("Downgrade Campaign", 
                "This will revert all boards from the beta to the state they had before the Chimera upgrade.\nAre you sure you want to do that?\nType 'DOWNGRADE' below to confirm.",
                "OK", "DOWNGRADE", false,
                textMatched =>
                {
                    if (textMatched)
                    {
                        // Both the success and error callbacks are empty, so the panel shows no
                        // result of the rollback.
                        GarteTro.Api3.RollbackEarlyAccessCampaignUpgrade(_currentCampaign.CampaignId.Value,
                            resp =>
                            {
                                return;
                            }, e =>
                            {
                                return;
                            }, 
                            we => retries-- != 0, timeout: 15f);
                    }
                    else
                    {
                        SystemMessage.SendSystemMessage("Incorrect delete confirmation", "Campaign was not deleted", "OK", null, "", null);
                    }
                }, () =>
                {
                    return;
                }, "NO!", () =>
                {
                    return;
                });
        }
        else
        {
            SystemMessage.DisplayInfoText("You don't look like the owner of this campaign, how'd you hit that button?");
        }
    }

    private void DeleteSelectedCampaign()
    {
        // The delete request is sent only when the typed text matches the word the dialog asks
        // for. A mismatch only shows a notice.
        SystemMessage.AskToConfirmDelete("Delete Campaign", "Are you sure you want to delete this entire campaign?\nType 'DELETE' below to confirm.",
            "OK", "DELETE", false,
            textMatched =>
            {
                if (textMatched)
                {
                    Campaigns.DeleteCampaign(_currentCampaign.CampaignId, DeleteCampaignSucceeded,
                        DeleteCampaignFailed);
                }
                else
                {
                    SystemMessage.SendSystemMessage("Incorrect delete confirmation", "Campaign was not deleted", "OK", null, "", null);
                }
            }, () =>
            {
                return;
            }, "NO!", () =>
            {
                return;
            });
    }

    void DeleteCampaignSucceeded()
    {
        Debug.Log("DeleteCampaignSucceeded");
        // Unity's overloaded equality treats a destroyed panel as null, so the event is not raised
        // if the panel was destroyed before the server answered.
        if (this != null)
        {
            OnLeftCampaign?.Invoke();
        }
    }
    void DeleteCampaignFailed(string msg)
    {
        Debug.LogWarning("DeleteCampaignFailed: " + msg);
        SystemMessage.SendSystemMessage("Error", "Failed to delete campaign.\n" + msg, "OK", null, "", null);
    }

    public void RenameCampaign()
    {
        // The current alias is passed as the dialog's last argument, and the callback sends
        // whatever name the user confirms.
        SystemMessage.AskForTextInput("Rename Campaign", "Choose a new name for the campaign", "Rename", name =>
        {
            CampaignSessionManager.RenameCampaign(_currentCampaign.CampaignId, name,
                RenameCampaignSucceeded,
                RenameCampaignFailed);
        }, null, "Cancel", null, _currentCampaign.Alias);

    }
    void RenameCampaignSucceeded()
    {
        Debug.Log("RenameCampaignSucceeded");
    }
    void RenameCampaignFailed(int err)
    {
        Debug.LogWarning("RenameCampaignFailed: " + err);
        SystemMessage.SendSystemMessage("Error", $"Failed to rename campaign. [err:{err}\n", "OK", null, "", null);
    }

    private void LeaveCampaign()
    {
        SystemMessage.SendSystemMessage("Leave Campaign", "This will remove you from the campaign.\nAre you sure you want to do this?", "Yes",
            () =>
        {
            // OnLeftCampaign fires right after the request is sent, without waiting for the
            // result, and LeaveCampaignSucceeded raises it again.
            Campaigns.LeaveCampaign(_currentCampaign.CampaignId, LeaveCampaignSucceeded, LeaveCampaignFailed);
            OnLeftCampaign?.Invoke();
        }, "NO!", () =>
            {
                return;
            });
    }

    void LeaveCampaignSucceeded()
    {
        Debug.Log("LeaveCampaignSucceeded");
        OnLeftCampaign?.Invoke();
    }
    void LeaveCampaignFailed(string msg)
    {
        Debug.LogWarning("LeaveCampaignFailed: " + msg);
        SystemMessage.SendSystemMessage("Error", "Failed to leave campaign. How odd.\n" + msg, "OK", null, "", null);
    }

    public void UpgradeCampaign()
    {
        // Only a campaign marked valid is handed to CampaignUpgrader; otherwise the call does
        // nothing.
        if(_currentCampaign.IsValid){            
            Debug.Log("here we go!");
            CampaignUpgrader.StartUpgradingCampaign(_currentCampaign);
        }
    }
}
