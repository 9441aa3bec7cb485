using UnityEngine;
using UnityEngine.SceneManagement;

public partial class GameMaster : PhotonSingletonBehaviour<GameMaster>
{
  [SerializeField]
  private IngameRTSettingSyncer _syncer;

  public const string GameVersion = "v1.0.0";
  public const int Version = 12;

  public static IngameRTSettingSyncer SettingSyncer => Instance._syncer;

  //Disabling the automigration in our main game scene kills this instance and all it's components so make sure we don't set these up more than once.
  protected override void OnInstanceSetup()
  {
    BackendManager.Instance.InReasonablePlaceToPesterUser();

    BackendManager.OnStateWillTransition -= OnBackendStateChanged;
    BackendManager.OnStateWillTransition += OnBackendStateChanged;

    CampaignSessionManager.OnJoinedBuilderScene();
  }

  protected override void OnInstanceDestroy()
  {
    // Clears the message targets so the network library holds no references to objects destroyed
    // with this instance.
    PhotonNetwork.SendMonoMessageTargets = null;

    // The backend manager may already be gone during shutdown, so the event is only touched while
    // it exists.
    if(BackendManager.HasInstance)
      BackendManager.OnStateWillTransition -= OnBackendStateChanged;

    CampaignSessionManager.OnLeftBuilderScene();
  }

  private static void OnBackendStateChanged(BackendManager.State oldState, BackendManager.State state)
  {
    // A null old state marks the first transition, which is not counted as a lost connection.
    if(oldState != null && state.Is<BackendManager.Disconnected>())
    {
      SystemMessage.SendSystemMessage("Network Error", "Lost connection to backend.\nReturning to the campaign screen", "OK", () => ReturnToLoginScene());
    }
  }
}
