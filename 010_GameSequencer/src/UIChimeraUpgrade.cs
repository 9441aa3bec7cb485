/*
 * Thin front for a processing panel. Boards are queued, marked processing and then marked finished
 * using the index returned when queued, alongside free-form progress text. Open stores a
 * completion callback and Close drops it.
 */
using TMPro;
using Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIChimeraUpgrade : MonoBehaviour
{
    [SerializeField]
    private ProcessItemsPanel processingPanel = default;

    [SerializeField]
    private RectTransform upgradePanel = default;

    [SerializeField]
    private CanvasGroup upgradePanelCanvasGroup = default;

    System.Action _onUIFinishedCompleteAnimation;

    public void Open(System.Action onUIFinishedCompleteAnimation)
    {
        _onUIFinishedCompleteAnimation = onUIFinishedCompleteAnimation;
    }

    /// <summary>
    /// FlagBoardIndexAsProcessing and FlagBoardIndexAsFinished expect the returned index for this
    /// board.
    /// </summary>
    public int AddBoardToQueue(string boardName)
    {
        return processingPanel.AddToProcessQueue(boardName);
    }

    public void FlagBoardIndexAsProcessing(int index)
    {
        processingPanel.FlagAsProcessing(index);
    }

    public void FlagBoardIndexAsFinished(int index)
    {
        processingPanel.FlagAsFinished(index);
    }

    public void SetProgressText(string text)
    {
        processingPanel.SetProgressText(text);
    }

    public void ClearAll()
    {
        processingPanel.ClearAll();
    }

    public void Close()
    {
        _onUIFinishedCompleteAnimation = null;
    }
}
