using System;
using UnityEngine;

/// <summary>
/// Quitting the application and reporting errors. Quit leaves the board first, syncing it if
/// needed, behind the loading screen; ForceQuitNoUiNoSync quits at once. ReportError logs the
/// error under a short id and returns the id, for the user to pass on.
/// </summary>
public static class AppStateManager
{
    public static void Quit()
    {
        if (!BoardSessionManager.HasInstance)
        {
            Application.Quit();
            return;
        }

        LoadingOverlayManager.RunLoadingScreen(() =>
        {
            BoardSessionManager.RequestToLeaveBoard(true, Application.Quit);
        }, true);
    }

    public static void ForceQuitNoUiNoSync()
    {
        Application.Quit();
    }

    public static string ReportError(string error)
    {
        string errorId = Guid.NewGuid().ToString("N").Substring(0, 8);
        Debug.LogError($"Error {errorId}: {error}");
        return errorId;
    }
}
