/*
 * Drives the exit menu panel. It slides the panel in or out with a tweener and turns its buttons
 * on or off to match. It also offers to confirm a return to the main menu, open the bug feedback
 * page in a browser, and quit.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIExitMenu : MonoBehaviour
{
    [SerializeField]
    private RectTransformTweener _tweener;

    /// <summary>
    /// Both answers close the menu. Yes first starts the return to the login scene.
    /// </summary>
    public void GoBackToMainMenu()
    {
        SystemMessage.SendSystemMessage("Back to Main Menu", "Do you want to go to Main Menu", "Yes", () =>
        {
            GameMaster.ReturnToLoginScene();
            Close();
        }, "No", () =>
        {
            Close();
        });
    }

    /// <summary>
    /// The Canvas enabled state is read as the open state, so the canvas must be on the same
    /// GameObject.
    /// </summary>
    public void ToggleOpen()
    {
        if (GetComponent<Canvas>().enabled)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    public void OpenBugTrackerBrowser()
    {
        Application.OpenURL("https://feedback.example/b/Bug-Reports");
    }

    public void QuitGame()
    {
        _tweener.TweenForward();
        SingletonBehaviour<GUIManager>.Instance.Quit();
    }

    /// <summary>
    /// Buttons are disabled before the tween starts, so the menu cannot be clicked while it slides
    /// away. Open enables them again and plays the tween backwards.
    /// </summary>
    public void Close()
    {
        SetInteractableButtons(false);
        _tweener.TweenForward();
    }

    public void Open()
    {
        SetInteractableButtons(true);
        _tweener.TweenBackwards();
    }

    private void SetInteractableButtons(bool value)
    {
        foreach (var button in GetComponentsInChildren<Button>())
        {
            button.interactable = value;
        }
    }
}
