/*
 * Tears down the current campaign session and rebuilds scenes, either going back to Login or
 * moving to another campaign. Both public entry points share the _leavingScene flag, so a second
 * request made during a transition is ignored. Each one shows the loading overlay, asks the board
 * session to leave, and then starts a coroutine on the BackendManager instance. That coroutine
 * leaves the campaign, shuts Photon down, waits for the disconnect, unloads UI and BuilderScene,
 * loads the target scenes additively, and finally clears the flag and the overlay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class GameMaster
{
  /// <summary>
  /// Set by the public entry points and cleared only at the end of their coroutines.
  /// </summary>
  private static bool _leavingScene;

  public static void ReturnToLoginScene(string title = null, string message = null)
  {
    if(_leavingScene)
      return;
    _leavingScene = true;

    LoadingOverlayManager.RunLoadingScreen(() =>
    {
      BoardSessionManager.RequestToLeaveBoard(shouldSyncIfRequired: true, callOnCompletion: () => BackendManager.Instance.StartCoroutine(DoReturnToLogin(title, message)));
    }, true);
  }

  private static IEnumerator DoReturnToLogin(string title, string message)
  {
    CampaignSessionManager.RequestLeaveCampaign();
    PhotonConnectionManager.ShutDownForLeavingScene();

    // Unloading only starts once Photon reports a full disconnect.
    yield return new WaitUntil(() => PhotonConnectionManager.IsDisconnected);

    var ui = SceneManager.GetSceneByName("UI");
    var builder = SceneManager.GetSceneByName("BuilderScene");

    // A scene that isn't loaded is invalid and yields null here. The ?? true in the waits below
    // then treats it as already finished.
    var unloadUi = ui.IsValid() ? SceneManager.UnloadSceneAsync(ui) : null;
    var unloadBuilder = builder.IsValid() ? SceneManager.UnloadSceneAsync(builder) : null;

    yield return new WaitUntil(() => unloadUi?.isDone ?? true);
    yield return new WaitUntil(() => unloadBuilder?.isDone ?? true);

    SceneManager.LoadScene("Login", LoadSceneMode.Additive);

    // LoadScene with Additive mode doesn't finish in the same frame, so the scene is fetched by
    // name and polled until isLoaded.
    var login = SceneManager.GetSceneByName("Login");
    yield return new WaitUntil(() => login.isLoaded);

    _leavingScene = false;
    LoadingOverlayManager.EndLoadingScreen();

    //We can't do this until the loading is complete or we'll just end up spamming these messages.
    if(title != null && message != null)
      SystemMessage.SendSystemMessage(title, message);
  }

  public void SwitchCampaign(CampaignInfo info, CampaignMarker destination = default)
  {
    if(_leavingScene)
      return;
    _leavingScene = true;

    LoadingOverlayManager.RunLoadingScreen(() =>
    {
      BoardSessionManager.RequestToLeaveBoard(shouldSyncIfRequired: true, callOnCompletion: () => BackendManager.Instance.StartCoroutine(DoSwitchCampaign(info, destination)));
    }, true);
  }

  private static IEnumerator DoSwitchCampaign(CampaignInfo info, CampaignMarker destination)
  {
    CampaignSessionManager.RequestLeaveCampaign();
    PhotonConnectionManager.ShutDownForLeavingScene();

    yield return new WaitUntil(() => PhotonConnectionManager.IsDisconnected);

    var ui = SceneManager.GetSceneByName("UI");
    var builder = SceneManager.GetSceneByName("BuilderScene");

    var unloadUi = ui.IsValid() ? SceneManager.UnloadSceneAsync(ui) : null;
    var unloadBuilder = builder.IsValid() ? SceneManager.UnloadSceneAsync(builder) : null;

    yield return new WaitUntil(() => unloadUi?.isDone ?? true);
    yield return new WaitUntil(() => unloadBuilder?.isDone ?? true);

    // The join request is sent after both old scenes are gone and before the new scenes load.
    CampaignSessionManager.RequestJoinCampaign(info, destination);

    SceneManager.LoadScene("BuilderScene", LoadSceneMode.Additive);
    SceneManager.LoadScene("UI", LoadSceneMode.Additive);

    builder = SceneManager.GetSceneByName("BuilderScene");
    ui = SceneManager.GetSceneByName("UI");

    yield return new WaitUntil(() => builder.isLoaded);
    yield return new WaitUntil(() => ui.isLoaded);

    _leavingScene = false;
    LoadingOverlayManager.EndLoadingScreen();
  }
}
