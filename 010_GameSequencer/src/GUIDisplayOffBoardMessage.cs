/*
 * Shows a message while the player is outside any board. It appears only after the player has been
 * in a board or loading, or when there is no recent default board. It can also open the board side
 * panel, waiting for GUI manager initialization if needed.
 */
using UnityEngine;

public class GUIDisplayOffBoardMessage : GUIDisplayItemBase
{
    /// <summary>
    /// This latches to true and is never reset here.
    /// </summary>
    private bool _hasBeenInBoard;

    /// <summary>
    /// The latch is set before the result is computed, so the call that first sees inBoard or
    /// loading still returns false, since both must be false to show.
    /// </summary>
    public override bool ShouldShow(Roles role, bool isLoading, Modes mode, bool inBoard, bool building, bool expanded, bool leftExpanded, bool rightExpanded, bool canGM, bool gmOverlay, bool UIOverride)
    {
        if(inBoard || isLoading || CampaignSessionManager.MostRecentDefaultBoardId == default(BoardGuid))
        {
            _hasBeenInBoard = true;
        }

        return !inBoard && !isLoading && _hasBeenInBoard && !expanded;
    }

    /// <summary>
    /// If the GUI manager is not yet initialized, the panel opening is deferred to its init event.
    /// Unsubscribing first keeps a single subscription across repeated calls. Nothing happens if no
    /// GUIManager exists.
    /// </summary>
    public void OnSuccessfullyOpened()
    {
        if(SingletonBehaviour<GUIManager>.HasInstance)
        {
            if (!SingletonBehaviour<GUIManager>.Instance.HasInitalized)
            {
                GUIManager.OnGUIManagerInitalized -= OnGUIInit;
                GUIManager.OnGUIManagerInitalized += OnGUIInit;
            }
            else
            {
                PrimeSidePanel();
            }
        }
    }

    /// <summary>
    /// The handler removes itself after priming, so the panel opens once per deferred call.
    /// </summary>
    private void OnGUIInit()
    {
        PrimeSidePanel();
        GUIManager.OnGUIManagerInitalized -= OnGUIInit;
    }

    private void PrimeSidePanel()
    {
        SingletonBehaviour<GUIManager>.Instance.OpenBorderPanel(GUIManager.BorderPanels.BoardPanel, expandUI: false);
    }
}
