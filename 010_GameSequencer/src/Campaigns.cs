/*
 * Wraps three campaign backend calls (mark a campaign deleted, remove the local player from a
 * campaign, list campaigns) so callers get plain success and failure callbacks instead of raw
 * responses. Each method passes the current BackendManager session id, returns the request handle
 * from Api3, and supplies a retry predicate. Each call captures its own retry counter, so separate
 * requests never share a retry budget.
 */
using GarteTro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class CampaignUtils
{
    public static void GetCampaignMembers()
    {
    }
}

public static class Campaigns
{
    /// <summary>
    /// Mark the specified campaign as deleted
    /// </summary>
    public static WsRequestHandle DeleteCampaign(CampaignGuid campaignId, System.Action onSuccess, System.Action<string> onFailure)
    {
        // The retry lambda below decrements this to 2, 1 and 0 and returns true for those first
        // three calls, then false from the fourth, so at most three retries are granted.
        var retries = 3;
        return Api3.CampaignMarkDeleted(
            campaignId.Value,
            BackendManager.SessionId,
            response =>
            {
                // Result code 0 means success and 1 means the session lacks permission. Any other
                // code is passed through in the failure text, so 7 gives "Unknown failure 7".
                if (response.ResCode == 0)
                {
                    onSuccess();
                }
                else if (response.ResCode == 1)
                {
                    onFailure("You do not have permissions to delete this campaign");
                }
                else
                {
                    onFailure($"Could not delete campaign. Unknown failure {response.ResCode}");
                }
            },
            exception =>
            {
                // A transport exception is reported to the caller through onFailure.
                onFailure("Could not delete campaign. Backend failure");
            }, (we) =>
            {
                retries--;
                return retries >= 0;
            }, 15f);
    }

    public static WsRequestHandle LeaveCampaign(CampaignGuid campaignId, System.Action onSuccess, System.Action<string> onFailure)
    {
        var retries = 3;
        // Removes the local player's own id, so this only takes the caller out of the campaign.
        // Every non-zero result code maps to the same permission message.
        return Api3.CampaignRemoveMember(campaignId.Value, BackendManager.SessionId, LocalPlayer.Id.Value,
            response =>
            {
                if (response.ResCode == 0)
                {
                    // Success!
                    onSuccess();
                }
                else
                {
                    onFailure("Could not remove the player. Do you have permission to do that?");
                }
            },
            failure =>
            {
                onFailure("Could not remove the player due to error on backend");
            }, (we) =>
            {
                retries--;
                return retries >= 0;
            }, 15f);
    }

    public static WsRequestHandle GetAllCampaigns(System.Action<CampaignInfo[]> callback, System.Action onFailure)
    {
        var retries = 3;
        return Api3.CampaignList3(BackendManager.SessionId, response =>
                {
                    // Converts each returned campaign, in response order, into a CampaignInfo. An
                    // empty list still reaches callback as an empty array rather than as a
                    // failure. onFailure may be null, but callback may not.
                    var numCampaigns = response.Campaigns.Count;
                    var campaignInfos = new CampaignInfo[numCampaigns];
                    for (int i = 0; i < numCampaigns; i++)
                    {
                        campaignInfos[i] = new CampaignInfo(response.Campaigns[i]);
                    }
                    callback(campaignInfos);
                },
                failure =>
                {
                    onFailure?.Invoke();
                }, (we) =>
                {
                    retries--;
                    return retries >= 0;
                }, 15f);
    }
}
