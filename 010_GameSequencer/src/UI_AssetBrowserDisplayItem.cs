/*
 * Shows the asset browser only to a GM who is in a board, not loading, and has the GUI expanded;
 * all other parameters are ignored.
 */
using UnityEngine;

public class UI_AssetBrowserDisplayItem : GUIDisplayItemBase {
	public override bool ShouldShow(Roles role, bool isLoading, Modes mode, bool inBoard, bool building, bool expanded, bool leftExpanded, bool rightExpanded, bool canGM, bool GMOverlay, bool UIOverride) {
		if (isLoading) {
			return false;
		}

		if (!inBoard) {
			return false;
		}

		if (!expanded) {
			return false;
		}

		if (role == Roles.GM) {
			return true;
		}

		return false;
	}
}
