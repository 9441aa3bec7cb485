/*
 * Builds three fixed help-bar collections, for the ruler, for holding a prop and for holding a
 * tile, and keeps them in public static fields. Create fills all three fields at once. Until it
 * runs they stay null, and calling it again replaces them with newly built collections. Every
 * entry pairs a label with one or more input actions read from
 * ControllerManager.GameInput.InGameMap, so Create has to run once that input object exists.
 */
using System;
using UnityEngine;

public static class HelpBarCollection
{
    /// <summary>
    /// Shared, writable static state: any code can read or reassign these, and they are null before
    /// the first Create call.
    /// </summary>
    public static UI_HelpBar.HelpCollection RulerHelp;
    public static UI_HelpBar.HelpCollection HoldPropHelp;
    public static UI_HelpBar.HelpCollection HoldTileHelp;

    /// <summary>
    /// Each builder is independent, so the order of the three assignments does not matter, and all
    /// three are rebuilt on every call.
    /// </summary>
    public static void Create()
    {
        RulerHelp = CreateRulerHelp();
        HoldPropHelp = CreateHoldPropHelp();
        HoldTileHelp = CreateHoldTileHelp();
    }

    private static UI_HelpBar.HelpCollection CreateRulerHelp()
    {
        // The first three entries share one shape: a modifier action with its first flag set, then
        // the left mouse button with all flags clear, so each entry combines a modifier binding
        // with a left click.
        UI_HelpBar.HelpCollection collection = new UI_HelpBar.HelpCollection();
        collection.Add(new UI_HelpBar.HelpAction("Move Point Vertically",
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.ElevationObjectModifier, true, false, false),
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)));
        collection.Add(new UI_HelpBar.HelpAction("Move Point On Plane",
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.SlideObjectModifier, true, false, false),
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)));
        collection.Add(new UI_HelpBar.HelpAction("Snap To Point",
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.SnapObjectModifier, true, false, false),
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)));
        // Unlike the others, this entry lists three actions. QuickTool1 and QuickTool2 have the
        // third flag set, and QuickTool3, the last, has it clear, much as the last action in the
        // modifier entries has all flags clear.
        collection.Add(new UI_HelpBar.HelpAction("Choose Ruler",
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.QuickTool1, false, false, true),
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.QuickTool2, false, false, true),
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.QuickTool3, false, false, false)));

        return collection;
    }

    private static UI_HelpBar.HelpCollection CreateHoldPropHelp()
    {
        UI_HelpBar.HelpCollection collection = new UI_HelpBar.HelpCollection();

        // The prop and tile collections start with a single-action entry, a plain left click, then
        // repeat the ruler's elevation, slide and snap modifier entries with their own labels.
        collection.Add(new UI_HelpBar.HelpAction("Place Prop",
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)));
        collection.Add(new UI_HelpBar.HelpAction("Move Prop Vertically",
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.ElevationObjectModifier, true, false, false),
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)));
        collection.Add(new UI_HelpBar.HelpAction("Move Prop on Plane",
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.SlideObjectModifier, true, false, false),
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)));
        collection.Add(new UI_HelpBar.HelpAction("Snap To Surface/Prop",
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.SnapObjectModifier, true, false, false),
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)));

        return collection;
    }

    private static UI_HelpBar.HelpCollection CreateHoldTileHelp()
    {
        UI_HelpBar.HelpCollection collection = new UI_HelpBar.HelpCollection();

        // Same layout as the prop collection with only the labels changed, so a change to the
        // shared modifier bindings has to be made in all three builders.
        collection.Add(new UI_HelpBar.HelpAction("Place Tile",
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)));
        collection.Add(new UI_HelpBar.HelpAction("Move Tile Vertically",
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.ElevationObjectModifier, true, false, false),
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)));
        collection.Add(new UI_HelpBar.HelpAction("Move Tile on Plane",
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.SlideObjectModifier, true, false, false),
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)));
        collection.Add(new UI_HelpBar.HelpAction("Snap To Tile",
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.SnapObjectModifier, true, false, false),
            new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)));

        return collection;
    }
}
