/*
 * Runs build mode for the board. A small state machine switches between enabled and disabled. Each
 * switch is announced through a static event and turns the camera light on or off, and only
 * clients in GM mode may enter. Static helpers pass asset placement, selection, copy, cut and
 * delete calls on to the current board session. Undo and redo are bound to the tool controls while
 * the component is enabled, and they act only in build mode. TryPaste works out what the system
 * clipboard holds: it sends board links and URLs elsewhere, and turns slab text or the local copy
 * buffer into a spawned slab.
 */
using System;
using Bounce.Singletons;
using UnityEngine;
using UnityEngine.InputSystem.Interactions;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using Unity.Mathematics;

public class BoardBuilder : SimpleSingletonBehaviour<BoardBuilder>
{
    /// <summary>
    /// Reads the shared static state machine, so it answers even when no BoardBuilder instance
    /// exists.
    /// </summary>
    public static bool InBuilderMode => State.CurrentStateIs<Mode.Enabled>();

    public class Mode : StateM
    {
        public class Enable : StateM.Message { }

        public class Disable : StateM.Message { }

        public Mode() : base(false)
        {
            AddState<Disabled>(true);
            AddState<Enabled>();
        }

        public class Enabled : State
        {
            /// <summary>
            /// Only Disable is handled while enabled; a further Enable message is explicitly
            /// ignored.
            /// </summary>
            public Enabled()
            {
                Listen<Disable>(On);

                Ignore<Enable>();
            }

            /// <summary>
            /// Shows the info text, raises the toggle event with true and turns the camera light
            /// on.
            /// </summary>
            public override void Begin()
            {
                GUIManager.DisplayInfoText("Build mode", 2.5f);
                OnBuildModeToggle?.Invoke(true);
                
                CameraController.CameraLight.SetActive(true);
            }

            private void On(Disable msg)
            {
                if (SingletonBehaviour<BoardToolManager>.HasInstance)
                {
                    // If any of these four tools is active, it is replaced by the default tool
                    // before the state changes, so leaving build mode never leaves one of them
                    // selected.
                    if (SingletonBehaviour<BoardToolManager>.Instance.IsCurrentTool<TileBuilderBoardTool>() ||
                        SingletonBehaviour<BoardToolManager>.Instance.IsCurrentTool<CreatureSpawnerBoardTool>() ||
                        SingletonBehaviour<BoardToolManager>.Instance.IsCurrentTool<PickPlacableBoardTool>() ||
                        SingletonBehaviour<BoardToolManager>.Instance.IsCurrentTool<TilesSelectionBoardTool>())
                        SingletonBehaviour<BoardToolManager>.Instance.
                            SwitchToTool<DefaultBoardTool>(BoardToolManager.Type.Normal);
                }
                
                SwitchState<Disabled>();
            }
        }

        private class Disabled : State
        {
            public Disabled()
            {
                // Mirrors Enabled: only Enable is handled, and a further Disable is ignored.
                Listen<Enable>(On);
                Ignore<Disable>();
            }

            /// <summary>
            /// Raises the toggle event with false and turns the camera light off, the reverse of
            /// Enabled.Begin.
            /// </summary>
            public override void Begin()
            {
                OnBuildModeToggle?.Invoke(false);
                
                CameraController.CameraLight.SetActive(false);
            }

            private void On(Enable msg)
            {
                // Entry depends on GM mode; other clients stay disabled and only see an info
                // message.
                if (LocalClient.IsInGmMode)
                {
                    SwitchState<Enabled>();
                }
                else
                {
                    GUIManager.DisplayInfoText("Do not have the permissions to enter build mode", 2.5f);
                }
            }
        }
    }

    public static readonly Mode State = new Mode();

    /// <summary>
    /// Marker written back to the system clipboard after a successful paste. TryPaste treats it
    /// like an empty clipboard, so later pastes use the TaleSpire clipboard and do not parse the
    /// same text again.
    /// </summary>
    private const string CLEARED_CLIPBOARD_STRING = "❤";

    public static event Action<bool> OnBuildModeToggle;

    public static void Undo()
    {
        // Does nothing without an instance or outside build mode. An active tile selection tool is
        // first switched to the default tool, then the board's own undo runs.
        if (!HasInstance || !InBuilderMode) return;
        if (SingletonBehaviour<BoardToolManager>.Instance.IsCurrentTool<TilesSelectionBoardTool>())
            SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<DefaultBoardTool>(BoardToolManager.Type.Normal);
        BoardSessionManager.Board.Undo();
    }
    
    public static void Redo()
    {
        // Same guards and tool switch as Undo, followed by the board's redo.
        if (!HasInstance || !InBuilderMode) return;
        if (SingletonBehaviour<BoardToolManager>.Instance.IsCurrentTool<TilesSelectionBoardTool>())
            SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<DefaultBoardTool>(BoardToolManager.Type.Normal);
        BoardSessionManager.Board.Redo();
    }

    private void Start()
    {
        Creature.AvailabilityShader.SetAvailabilityShader(true);
    }

    private void OnEnable()
    {
        // Each handler is removed before it is added, so enabling the component again never
        // subscribes it twice.
        ControllerManager.ToolControls.Undo.OnPerformed -= UndoOnOnPerformed; // Prevent double subscription
        ControllerManager.ToolControls.Undo.OnPerformed += UndoOnOnPerformed;

        ControllerManager.ToolControls.Redo.OnPerformed -= RedOnOnPerformed; // Prevent double subscription
        ControllerManager.ToolControls.Redo.OnPerformed += RedOnOnPerformed;
    }

    private void RedOnOnPerformed(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {
        // Only a tap interaction counts; a performed callback from any other interaction on the
        // same action is ignored.
        if (obj.interaction is TapInteraction)
        {
            Redo();
        }
    }

    private void UndoOnOnPerformed(UnityEngine.InputSystem.InputAction.CallbackContext obj)
    {
        if (obj.interaction is TapInteraction)
        {
            Undo();
        }
    }

    private void OnDisable()
    {
        // Unsubscribes both handlers, so a disabled component stops reacting to the controls until
        // OnEnable subscribes them again.
        ControllerManager.ToolControls.Undo.OnPerformed -= UndoOnOnPerformed;
        ControllerManager.ToolControls.Redo.OnPerformed -= RedOnOnPerformed;
    }

    public static void UpdateHighlight(Bounds previousBounds, Bounds newBounds)
    {
        // With no current board the call is skipped instead of throwing.
        BoardSessionManager.Board?.UpdateHighlight(previousBounds, newBounds);
    }

    public static void AddAsset(Bounce.TaleSpire.AssetManagement.PlaceableKind kind, NGuid assetId, float3 origin,
        float angle, DataModel.ShaderState.DropInAnimationKind localDropIn = DataModel.ShaderState.DropInAnimationKind.Animate, ulong debugId = 0L) =>
        BoardSessionManager.Board.AddAsset(kind, assetId, origin, angle, localDropIn, debugId);

    public static void AddAssets(NGuid assetId, float3 origin, Bounce.Mathematics.short3 count, float angle, ulong debugId = 0L) =>
        BoardSessionManager.Board.AddAssets(assetId, origin, count, angle, debugId);

    public static void CopyAssetsInSelection(LinkedSelection selection) =>
        BoardSessionManager.Board.CopyAssetsInSelection(selection);

    public static void CutAssetsInSelection(LinkedSelection selection) =>
        BoardSessionManager.Board.CutAssetsInSelection(selection);

    public static void DeleteAssetsInSelection(LinkedSelection selection) =>
        BoardSessionManager.Board.DeleteAssetsInSelection(selection);

    /// <summary>
    /// Works on the handle alone and does not go through the board session.
    /// </summary>
    public static void DeletePlaceableAsset(PlaceableHandle boardAsset) => boardAsset.RequestDelete();

    public static LinkedSelection MakeSelectionAtPointInTime(Bounds bounds) =>
        BoardSessionManager.Board.MakeSelection(bounds);


    /// <summary>
    /// Returns true only when a slab was spawned; every other path sets slab to null and returns
    /// false. The caller must be in a board and in GM mode.
    /// </summary>
    public static bool TryPaste(out Slab slab)
    {
        if (!BoardSessionManager.InBoard || !LocalClient.IsInGmMode)
        {
            slab = null;
            return false;
        }
        var str = DirtyClipboardHelper.PullFromClipboard();
        // Published-board links are checked before the general URL rule below, so they go to the
        // connection manager and never start the link tool.
        if (str.StartsWith("talespire://published-board"))
        {
            LocalConnectionManager.ProcessTaleSpireUrl(str);
            slab = null;
            return false;
        }

        if (SingletonBehaviour<GmOverlayManager>.HasInstance)
        {
            // With the GM overlay active, any http, https or talespire URL starts the link tool
            // with that URL. With the overlay inactive, a user with GM rights only gets a hint. If
            // neither holds, the URL text falls through to the slab handling below.
            if (str.StartsWith("http://") || str.StartsWith("https://") || str.StartsWith("talespire://"))
            {
                if (SingletonBehaviour<GmOverlayManager>.Instance.isActiveAndEnabled)
                {
                    SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<AddLinkBoardTool>(BoardToolManager.Type.Normal);
                    if (BoardToolManager.CurrentTool is AddLinkBoardTool currentTool)
                        AddLinkBoardTool.SetLink(str);

                    slab = null;
                    return false;
                }
                else if (LocalPlayer.Rights.CanGm)
                {
                    SystemMessage.DisplayInfoText("You must have the GM-Overlay enabled to be able to paste urls");
                    slab = null;
                    return false;
                }
            }
        }
            
        // After trimming, an empty string or the cleared marker means nothing new is on the system
        // clipboard, so the TaleSpire clipboard is used as it is.
        str = str.Trim();
        if (!string.IsNullOrEmpty(str) && str != CLEARED_CLIPBOARD_STRING)
        {
            Debug.Log("Ostensibly using clipboard string");
            switch (BoardSessionManager.Board.PushStringToTsClipboard(str))
            {
                case PushStringToTsClipboardResult.Success:
                    // On success the system clipboard is overwritten with the marker, so pasting
                    // again reuses the parsed copy and does not push the text a second time.
                    DirtyClipboardHelper.PushToClipboard(CLEARED_CLIPBOARD_STRING);
                    break;
                case PushStringToTsClipboardResult.TooLarge:
                    // Too large text shows a notice but does not return; the paste goes on with
                    // whatever the TaleSpire clipboard already holds.
                    SystemMessage.DisplayInfoText(
                        "Sorry but TaleSpire currently will only handle slab strings which are up to 30kb in size.",
                        3.5f);
                    break;
                case PushStringToTsClipboardResult.Failure:
                    SystemMessage.DisplayInfoText(
                        "The contents of the system clipboard don't seem to be something that TaleSpire can paste",
                        3.5f);
                    slab = null;
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        else
        {
            Debug.Log("Using TS clipboard");
        }

        // Both branches end here. The most recent local copy is the source for the slab, whether
        // it was just pushed from text or copied earlier.
        var copied = BoardSessionManager.Board.GetMostRecentCopied_LocalOnly();
        if (copied == null)
        {
            SystemMessage.DisplayInfoText("The TaleSpire clipboard is empty");
            slab = null;
            return false;
        }
   
        slab = Slab.Spawn(copied);
        // A null result from Slab.Spawn is reported as a failed paste.
        return slab != null;
    }
}
