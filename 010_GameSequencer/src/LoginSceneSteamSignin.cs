/*
 * Waits in a coroutine for the backend server and then signs in through Steam. If Steam failed to
 * initialize or sign-in fails, a message is shown whose OK button quits the application; on
 * success the main menu switches to its logged-in view.
 */
using Bounce.Singletons;
using UnityEngine;

public class LoginSceneSteamSignin : SimpleSingletonBehaviour<LoginSceneSteamSignin>
{
    protected override void OnInstanceSetup()
    {
        StartCoroutine(BackendManager.WaitForServerAndThen(SteamSignin));
    }

    private void SteamSignin()
    {
        if (SteamManager.InitFailed)
        {
            SystemMessage.SendSystemMessage("Message", "Steam login failed to initialize", "OK",
                () => { AppStateManager.ForceQuitNoUiNoSync(); });
            return;
        }

        BackendManager.SignInWithSteam(() => { UIMainMenu.AutoLoginSucceeded(); },
            delegate(string reason)
            {
                SystemMessage.SendSystemMessage("Message",
                    "Login failed. " + reason +
                    ".\nTaleSpire will now quit, Sorry about this :(", "OK", () => { Application.Quit(); });
            });
    }
}
