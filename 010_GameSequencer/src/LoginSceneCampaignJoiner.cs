/*
 * Joins a campaign from the login scene behind a loading screen. It waits for the region search to
 * finish, switches to a random active server for the campaign and requests the join. It then
 * launches the next scene through the singleton's launcher.
 */
using Bounce.Singletons;
using UnityEngine;

public class LoginSceneCampaignJoiner : SimpleSingletonBehaviour<LoginSceneCampaignJoiner>
{
    [SerializeField]
    private SceneLaunchers _launcher = default;

    public static void JoinCampaignAndTransitionToBuildScene(CampaignInfo info)
    {
        JoinCampaignAndTransitionToBuildScene(info, new CampaignMarker());
    }

    public static void JoinCampaignAndTransitionToBuildScene(CampaignInfo info, CampaignMarker marker)
    {
        LoadingOverlayManager.RunLoadingScreen(()=>
        {
            Regions.EnsureBestRegionSearchTerminated(()=>
            {
                BackendSocketClient.RequestSwitchServer(ServerScanner.GetRandomActiveServer(info.CampaignId), delegate
                {
                    CampaignSessionManager.RequestJoinCampaign(info, marker);
                    // Without an instance nothing is launched, and the loading screen is not ended
                    // here.
                    if (SimpleSingletonBehaviour<LoginSceneCampaignJoiner>.HasInstance)
                    {
                        LoginSceneCampaignJoiner.Instance._launcher.Launch(delegate
                        {
                            LoadingOverlayManager.EndLoadingScreen(fadeOutMusic: false, fadeOutTime: 2f);
                        });
                    }
                });
            });
        }, fadeOutMusic: true, fadeOutTime: 2);
    }
}
