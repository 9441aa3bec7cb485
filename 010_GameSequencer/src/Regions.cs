using System.Collections;
using UnityEngine;

public static class Regions
{
	public static Region BestPhotonRegion;
	public static bool FindBestPhotonRegionFailed;

    /// <summary>
    /// Once set, a running search ends at its next abort check; a new search clears it.
    /// </summary>
    private static bool _bestRegionSearchAborted;
    
    public static void StartSearchForBestRegion()
    {
        _bestRegionSearchAborted = false;
        FindBestPhotonRegionFailed = false;
        BackendManager.Instance.StartCoroutine(FindBestPhotonRegion());
    }

    public static void EnsureBestRegionSearchTerminated(System.Action then = null)
    {
        BackendManager.Instance.StartCoroutine(EnsureBestRegionSearchTerminatedImpl(then));
    }

    /// <summary>
    /// Sets the abort flag first so a running search stops, then waits for Photon to report
    /// disconnected before running then.
    /// </summary>
    public static IEnumerator EnsureBestRegionSearchTerminatedImpl(System.Action then = null)
    {
        _bestRegionSearchAborted = true;
        
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }
        
        yield return new WaitUntil(() =>
        {
            return PhotonNetwork.connected == false;
        });

        then?.Invoke();
    }

	private static IEnumerator FindBestPhotonRegion()
	{
		// set app id and version
		PhotonNetwork.networkingPeer.SetApp(PhotonNetwork.PhotonServerSettings.AppID, "v1.0.0");

		// this call will start the cloud server (if needed), fetch the server list and start to ping all servers.
		PhotonNetwork.networkingPeer.ConnectToNameServer();

		// wait for initial connection to name server
		yield return new WaitUntil(() => PhotonNetwork.networkingPeer.State == ClientState.ConnectedToNameServer ||
			PhotonNetwork.networkingPeer.State == ClientState.Disconnected || _bestRegionSearchAborted);

        // An abort during the name-server connect leaves the failure flag set and drops the
        // connection.
        if(_bestRegionSearchAborted)
        {
            FindBestPhotonRegionFailed = true;
			PhotonNetwork.Disconnect();
            yield break;
        }

		// wait for result
		while (PhotonNetwork.networkingPeer.AvailableRegions == null)
		{
            // not in the list of states that allow lobby/matchmaking
            if (PhotonNetwork.connectionStateDetailed != ClientState.ConnectingToNameServer && 
                PhotonNetwork.connectionStateDetailed != ClientState.ConnectedToNameServer)
			{
				Debug.LogWarning("Call ConnectToNameServer to ping available regions.");
				FindBestPhotonRegionFailed = true;
				PhotonNetwork.Disconnect();
				yield break;
			}

			// debug output
			Debug.Log("Waiting for AvailableRegions. State: " + PhotonNetwork.connectionStateDetailed + " Server: " + PhotonNetwork.Server + " PhotonNetwork.networkingPeer.AvailableRegions " + (PhotonNetwork.networkingPeer.AvailableRegions != null));

			// wait 0.25 seconds and then check again
			// Polls every 0.25 seconds; the failure flag, cleared when the search started, stays
			// clear while regions are still unknown.
			yield return new WaitForSeconds(0.25f);
            if(_bestRegionSearchAborted)
            {
                FindBestPhotonRegionFailed = true;
				PhotonNetwork.Disconnect();
                yield break;
            }
        }

		// and have a list to ping
		if (PhotonNetwork.networkingPeer.AvailableRegions == null || PhotonNetwork.networkingPeer.AvailableRegions.Count == 0)
		{
			Debug.LogWarning("No regions available. Are you sure your appid is valid and setup?");
			FindBestPhotonRegionFailed = true;
			PhotonNetwork.Disconnect();
			yield break;
		}

		// disconnect from the name server which also clears the avaialble regions list
		Region[] regions = PhotonNetwork.networkingPeer.AvailableRegions.ToArray();
		// The region list is copied before disconnecting, since disconnecting clears it.
		PhotonNetwork.Disconnect();

		// Test the regions
		PhotonPingManager pingManager = new PhotonPingManager();

		// Two pings per region with a 600 ms cap bound how long the search can take.
		PhotonPingManager.Attempts = 2;
		PhotonPingManager.MaxMilliseconsPerPing = 600;

		foreach (Region region in regions)
		{
			if (_bestRegionSearchAborted)
			{
				FindBestPhotonRegionFailed = true;
				yield break;
			}
			// Pings run one region at a time, checking for an abort between each.
			yield return pingManager.PingSocket(region);
		}

		// wait for best region to be found
		while (pingManager.Done == false)
		{
			if (_bestRegionSearchAborted)
			{
				FindBestPhotonRegionFailed = true;
				yield break;
			}

			yield return new WaitForSeconds(0.1f);
		}

		// Success leaves the failure flag as it was cleared at the start; only the result field
		// marks the found region.
		BestPhotonRegion = pingManager.BestRegion;
	}
}
