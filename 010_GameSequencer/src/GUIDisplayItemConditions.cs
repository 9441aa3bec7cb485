/*
 * Display item whose ShouldShow is always false, so the visibility check never asks to show it.
 */
using UnityEngine;

public class GUIDisplayItemConditions : GUIDisplayItemBase
{
    public override bool ShouldShow(Roles role, bool isLoading, Modes mode, bool inBoard, bool building, bool expanded, bool leftExpanded, bool rightExpanded, bool canGM, bool gmOverlay, bool UIOverride)
    {
        return false;
    }
}
