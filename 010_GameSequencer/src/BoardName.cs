/*
 * Shows the current board's name in a text label and keeps it in step with the session's board
 * info. It pushes each name change, or an empty string when the board info is not valid, to an
 * inspector-wired event. It also offers a prompt for renaming the board.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class BoardName : SingletonBehaviour<BoardName>
{
    [SerializeField]
    private TextMeshProUGUI _nameText;

    [Serializable]
    private class TextChange : UnityEvent<string> { }

    [SerializeField]
    private TextChange OnBoardNameChanged;

    /// <summary>
    /// Unsubscribing before subscribing keeps the handler registered once, even if the component is
    /// enabled again. The direct call then fills the label from the current board info without
    /// waiting for the next change event.
    /// </summary>
    private void OnEnable()
    {
        BoardSessionManager.OnBoardInfoChanged -= OnBoardInfoChanged;

        BoardSessionManager.OnBoardInfoChanged += OnBoardInfoChanged;

        OnBoardInfoChanged(BoardSessionManager.CurrentBoardInfo);
    }

    private void OnDisable()
    {
        BoardSessionManager.OnBoardInfoChanged -= OnBoardInfoChanged;
    }

    private void OnBoardInfoChanged(BoardInfo info)
    {
        // When the board info is invalid, the label is blanked and listeners receive an empty
        // string rather than a stale name.
        if (info.IsValid)
        {
            _nameText.text = info.BoardName;

            OnBoardNameChanged?.Invoke(info.BoardName);
        }
        else
        {
            _nameText.text = "";

            OnBoardNameChanged?.Invoke("");
        }
    }

    /// <summary>
    /// The prompt is prefilled with the current name. On OK, the session is renamed and the label
    /// is set at once; the UnityEvent is raised only through OnBoardInfoChanged. Both cancel
    /// callbacks do nothing.
    /// </summary>
    public void RenameBoard()
    {
        var info = BoardSessionManager.CurrentBoardInfo;

        SystemMessage.AskForTextInput("Board Name", $"current name: {info.BoardName}", "OK", name =>
        {
            BoardSessionManager.RenameBoard(name);
            _nameText.text = name;
        }, () => { }, "Cancel", () => { }, info.BoardName);
    }
}
