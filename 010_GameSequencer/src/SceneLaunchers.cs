using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Sits in the login scene and launches the game from it: the builder and UI scenes are loaded,
/// the callback runs once both are in, and the login scene is unloaded last.
/// </summary>
public class SceneLaunchers : MonoBehaviour
{
    public void Launch(Action onLaunched)
    {
        StartCoroutine(DoLaunch(onLaunched));
    }

    private IEnumerator DoLaunch(Action onLaunched)
    {
        SceneManager.LoadScene("BuilderScene", LoadSceneMode.Additive);
        SceneManager.LoadScene("UI", LoadSceneMode.Additive);

        var builder = SceneManager.GetSceneByName("BuilderScene");
        var ui = SceneManager.GetSceneByName("UI");

        yield return new WaitUntil(() => builder.isLoaded);
        yield return new WaitUntil(() => ui.isLoaded);

        onLaunched?.Invoke();

        var login = SceneManager.GetSceneByName("Login");
        if (login.IsValid())
            SceneManager.UnloadSceneAsync(login);
    }
}
