/*
 * Holds the editor's mod.io sign-in as one static state shared by every window that passes itself
 * in. A window first calls EnsureInit, which initializes the plugin and, in the background, moves
 * to Authenticated if a session already exists. Moving to TermsAccepted requests an external code
 * for the window to show and waits for it to be confirmed. Reaching Authenticated fetches the user
 * profile. Windows are repainted as the state changes, and exceptions from the background tasks
 * are only logged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ModIO;
using UnityEditor;
using UnityEngine;

static class ModIoUser
{
    public static readonly long[] ADMIN_IDS = new long[]
    {
    };

    public enum State
    {
        Uninitialized,
        NoAuth,
        TermsAccepted,
        Authenticated,
        AuthFailed,
    }

    public static State CurrentState { get; private set; } = State.Uninitialized;
    public static string AuthUrl = "";
    public static string AuthCode = "";
    public static UserProfile? User = null;

    /// <summary>
    /// Validation half of the menu item: Sign Out is greyed out unless the state is Authenticated.
    /// </summary>
    [MenuItem("TaleSpire/ModIO/Sign Out", true)]
    static bool ValidateEditorSignOut()
    {
        return CurrentState == State.Authenticated;
    }

    [MenuItem("TaleSpire/ModIO/Sign Out")]
    static void EditorSignOut()
    {
        ModIOUnity.LogOutCurrentUser();
        List<EditorWindow> getProfileWindows = new List<EditorWindow>();
        // Checking for an open instance first keeps GetWindow from creating a new window just to
        // repaint it.
        if (EditorWindow.HasOpenInstances<Publisher>())
        {
            getProfileWindows.Add(EditorWindow.GetWindow<Publisher>("Publisher", false));
        }

        if (EditorWindow.HasOpenInstances<BulkUpdater>())
        {
            getProfileWindows.Add(EditorWindow.GetWindow<BulkUpdater>("Bulk Updater", false));
        }

        CurrentState = State.NoAuth;
        foreach (EditorWindow window in getProfileWindows)
        {
            window.Repaint();
        }
    }

    public static void SwitchState(State state, EditorWindow window)
    {
        CurrentState = state;
        // The state is recorded before the switch; AuthFailed and Uninitialized only record it.
        switch (state)
        {
            case State.TermsAccepted:
                RequestAuthCode(window).ContinueWith(t => Debug.LogError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                break;
            case State.Authenticated:
                ModIOUnity.GetCurrentUser(response =>
                {
                    if (response.result.Succeeded())
                    {
                        User = response.value;
                        AuthCode = "";
                    }
                    else
                    {
                        Debug.LogError("Failed to get user info! " + response.result);
                        // A failed profile fetch drops to AuthFailed, which only records the
                        // state; the repaint below still runs on both paths.
                        SwitchState(State.AuthFailed, window);
                    }

                    window.Repaint();
                }, false);
                break;
            case State.NoAuth:
                window.Repaint();
                break;
        }
    }

    public static bool EnsureInit(EditorWindow window)
    {
        // Any state past Uninitialized, AuthFailed included, counts as initialized; a failed init
        // leaves the state Uninitialized, so the next call tries again.
        if (CurrentState != State.Uninitialized)
        {
            return true;
        }
        else if (ModIOUnity.InitializeForUser("default").Succeeded())
        {
            CurrentState = State.NoAuth;
            Debug.Log("ModIO initialized!");
            CheckModIOAuth(window).ContinueWith(t => Debug.LogError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            return true;
        }
        else
        {
            Debug.LogWarning("ModIO failed to initialize!");
            return false;
        }
    }

    private static async Task CheckModIOAuth(EditorWindow window)
    {
        Result isAuthenticated = await ModIOUnityAsync.IsAuthenticated();
        if (isAuthenticated.Succeeded())
        {
            SwitchState(State.Authenticated, window);
            window.Repaint();
        }
    }

    private static async Task RequestAuthCode(EditorWindow window)
    {
        ResultAnd<ExternalAuthenticationToken> request = await ModIOUnityAsync.RequestExternalAuthentication();

        // If the request itself fails, the state stays TermsAccepted and no code is shown.
        if (request.result.Succeeded())
        {
            ExternalAuthenticationToken token = request.value;
            AuthUrl = token.url;
            AuthCode = token.code;
            // Repainting before the await lets the window show the URL and code while the token's
            // task is still pending.
            window.Repaint();
            Result success = await token.task;

            if (success.Succeeded())
            {
                SwitchState(State.Authenticated, window);
            }
            else
            {
                SwitchState(State.AuthFailed, window);
            }
        }
    }
}
