/*
 * Decides whether a GUI element should be visible from inspector flags. The flags are checked
 * against the role, loading state, game mode, board presence, build mode, GM overlay, UI override
 * and docking-panel expansion. ShouldShow applies the checks in a fixed order: UI override, board
 * presence, role, loading, mode, building, overlay, then expansion. The first check that decides
 * returns, so earlier flags can bypass later ones.
 */
using UnityEngine;

public class GUIDisplayItem : GUIDisplayItemBase
{

    /// <summary>
    /// When set, the result is the loading state once the board and role checks pass; the mode,
    /// building, overlay and expansion flags are then skipped.
    /// </summary>
    [Header("Show: Only while loading")]
    [SerializeField]
    private bool _onlyWhileLoading = false;

    /// <summary>
    /// This overrides every other flag whenever the UI override is active.
    /// </summary>
    [Header("Show: Force Show in UI Override")]
    [SerializeField]
    private bool _forceShowInUIOverride = false;

    [Header("Show: In UI Override")]
    [SerializeField]
    private bool _showInUIOverride = false;

    /// <summary>
    /// Without this flag the item is hidden while outside a board.
    /// </summary>
    [Header("Show: In game state")]
    [SerializeField]
    private bool _outsideOfBoard;
    /// <summary>
    /// This only shows the item outside a board if _outsideOfBoard is also set, since the earlier
    /// board check returns false first. Inside a board it always hides the item.
    /// </summary>
    [SerializeField]
    private bool _showOnlyOusideOfBoard = false;

    [Header("Show: In PlayerRole")]
    [SerializeField]
    private bool _player;
    [SerializeField]
    private bool _gm;

    /// <summary>
    /// This hides the item whenever canGM is false, whatever the role flags say.
    /// </summary>
    [SerializeField]
    private bool _hideForNonGMPlayer = false;

    [Header("Show: In Mode")]
    [SerializeField]
    private bool _explorer;
    [SerializeField]
    private bool _turnbased;
    [SerializeField]
    private bool _cutscene;

    [Header("Show: In Building")]
    [SerializeField]
    private bool _buildingMode = false;
    [SerializeField]
    private bool _notBuildingMode = true;

    /// <summary>
    /// These are compared with the expansion flag chosen by _docking: the general flag for NONE,
    /// and the left or right panel flag for LEFT or RIGHT.
    /// </summary>
    [Header("Show: In Expanded")]
    [SerializeField]
    private bool _unexpanded;
    [SerializeField]
    private bool _expanded;

    [Header("Show: GM Overlay")]
    [SerializeField]
    private bool _gmOverlay = true;

    [SerializeField]
    private bool _outsideGMOverlay = true;

    /// <summary>
    /// Example: with _forceShowInUIOverride false, _showInUIOverride false and UIOverride true, the
    /// second check returns false before any role or mode flag is read.
    /// </summary>
    public override bool ShouldShow(Roles role, bool isLoading, Modes mode, bool inBoard, bool building, bool expanded, bool leftExpanded, bool rightExpanded, bool canGM, bool GMOverlay, bool UIOverride)
    {
        if (_forceShowInUIOverride && UIOverride)
        {
            return true;
        }

        if (!_showInUIOverride && UIOverride)
        {
            return false;
        }

        if (!_outsideOfBoard && !inBoard)
        {
            return false;
        }

        if (_showOnlyOusideOfBoard && !inBoard)
        {
            return true;
        }

        if (_showOnlyOusideOfBoard && inBoard)
        {
            return false;
        }

        if (role == Roles.GM && !_gm)
        {
            return false;
        }

        if (role == Roles.PLAYER && !_player)
        {
            return false;
        }

        if (!canGM && _hideForNonGMPlayer)
        {
            return false;
        }

        // This returns before the mode checks, so a loading-only item ignores mode, building,
        // overlay and expansion.
        if (_onlyWhileLoading)
            return isLoading;


        if (mode == Modes.EXPLORER && !_explorer)
        {
            return false;
        }

        if (mode == Modes.TURNBASED && !_turnbased)
        {
            return false;
        }

        if (mode == Modes.CUTSCENE && !_cutscene)
        {
            return false;
        }

        // Exactly one of the two building flags applies, chosen by the current building state.
        if (building)
        {
            if (!_buildingMode)
            {
                return false;
            }
        }
        else
        {
            if (!_notBuildingMode)
            {
                return false;
            }
        }

        if (GMOverlay)
        {
            if (!_gmOverlay)
            {
                return false;
            }
        }
        else
        {
            if (!_outsideGMOverlay)
            {
                return false;
            }
        }

        // Example: a LEFT-docked item with _expanded false is hidden while the left panel is
        // expanded, even if the general expanded flag is false.
        switch (_docking)
        {
            case ItemDocking.NONE:
                if (expanded && !_expanded)
                {
                    return false;
                }
                if (!expanded && !_unexpanded)
                {
                    return false;
                }
                break;
            case ItemDocking.LEFT:
                if (leftExpanded && !_expanded)
                {
                    return false;
                }
                if (!leftExpanded && !_unexpanded)
                {
                    return false;
                }
                break;
            case ItemDocking.RIGHT:
                if (rightExpanded && !_expanded)
                {
                    return false;
                }
                if (!rightExpanded && !_unexpanded)
                {
                    return false;
                }
                break;
        }

        return true;
    }
}
