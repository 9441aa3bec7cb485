// Stand-in for PhotonPingManager (PUN classic): pings each region and picks the one with the lowest ping. The one region is this machine, reached without a socket, so its ping is 0.
using System.Collections;
using System.Collections.Generic;

public class PhotonPingManager
{
    public static int Attempts = 5;
    public static int MaxMilliseconsPerPing = 800;

    readonly List<Region> m_Pinged = new List<Region>();
    int m_PingsRunning;

    public bool Done => m_PingsRunning == 0;

    /// <summary>The pinged region with the lowest ping.</summary>
    public Region BestRegion
    {
        get
        {
            Region best = null;
            foreach (Region region in m_Pinged)
                if (best == null || region.Ping < best.Ping) best = region;
            return best;
        }
    }

    public IEnumerator PingSocket(Region region)
    {
        m_PingsRunning++;
        region.Ping = 0;
        m_Pinged.Add(region);
        m_PingsRunning--;
        yield break;
    }
}
