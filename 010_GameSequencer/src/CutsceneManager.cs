/*
 * Keeps the lists of saved camera cutscenes and the state of one open GM cinematic block. It also
 * shares a single focused cutscene with everyone on the board. While a block is open, adding and
 * removing cutscenes edits the block's own list, and a snapshot taken when the block was opened
 * lets a cancel restore it. Focus changes are not applied directly: they are sent as an operation
 * through the board's external sync hub and recorded when received. Along with the focus, the
 * party GM at that moment is recorded, so the focus is dropped if the GM later changes. Both
 * values are written to and read from board sync data.
 */
using System;
using System.Collections.Generic;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using Bounce.Unmanaged;
using static BrSerialize;
using DataModel;
using UnityEngine;

/// <summary>
/// Payload sent through the external op hub to set the shared cutscene focus.
/// </summary>
public struct SetActiveCutsceneOp
{
    public CutsceneData CutsceneData;

    public SetActiveCutsceneOp(CutsceneData cutsceneData)
    {
        CutsceneData = cutsceneData;
    }
}
/// <summary>
/// Static members read the single instance through HasInstance/Instance, so block calls do nothing,
/// or return null, before the instance exists.
/// </summary>
public class CutsceneManager : SimpleSingletonBehaviour<CutsceneManager>, IExternalSyncDataProvider, IExternalOpReceiver<SetActiveCutsceneOp>
{
    /// <summary>
    /// Cutscenes not belonging to a GM block; AddCutscene and RemoveCutscene use this list only
    /// while no block is open.
    /// </summary>
    public static List<CutsceneData> Cutscenes = new List<CutsceneData>();
    /// <summary>
    /// Snapshot of the open block's cutscenes taken in OpenGMBlock and copied back by
    /// CloseGMBlock(cancel: true).
    /// </summary>
    public List<CutsceneData> _blockCachedData = new List<CutsceneData>();

    CinematicBlock _gmBlock = null;
    public static CinematicBlock GmBlock
    {
        get { return HasInstance ? Instance._gmBlock : null; }
    }
    
    public static event Action OnCutscenesChanged;
    /// <summary>
    /// The bool is true for edits to the open block's contents and false when a block is opened or
    /// closed.
    /// </summary>
    public static event Action<CinematicBlock, bool> OnGMBlockChanged;
    
    public static CutsceneData CutsceneFocus;

    /// <summary>
    /// Party GM recorded when the focus was last received; OnPartyGmSet compares against it to
    /// decide whether to clear the focus.
    /// </summary>
    static ClientGuid _theClientThatWasPartyGmWhenCurrentFocusWasSet;
    
    protected override void OnSetupInternals()
    {
        // Removing before adding keeps a repeated setup from subscribing OnBoardSetup twice.
        BoardSyncManager.OnSetupExternalSyncProviders -= OnBoardSetup;
        BoardSyncManager.OnSetupExternalSyncProviders += OnBoardSetup;
    }

    protected override void OnInstanceSetup()
    {
        PartyManager.OnPartyGmSet += OnPartyGmSet;
    }
   
    private static ExternalOpHub<SetActiveCutsceneOp> _sender;

    private void OnBoardSetup(ExternalSyncManager mgr)
    {
        // The returned hub is what SetCutsceneFocus sends through, so focus requests are dropped
        // until a board has run this setup.
        _sender = mgr.RegisterAsSyncDataProvider<CutsceneManager, SetActiveCutsceneOp>(this, ExternalOp.Create<CutsceneManager, SetActiveCutsceneOp>(this));
    }
    
    public void OnBoardSyncSerialize(Writer writer)
    {
        // Field order here must match OnBoardSyncDeserialize: focus first, then the GM client.
        writer.Write(CutsceneFocus);
        writer.Write(_theClientThatWasPartyGmWhenCurrentFocusWasSet);
    }
    
    public void OnBoardSyncDeserialize(Board board, Reader reader)
    {
        reader.Read(out CutsceneFocus);
        reader.Read(out _theClientThatWasPartyGmWhenCurrentFocusWasSet);
    }

    public static void OpenGMBlock(CinematicBlock GMBlock)
    {
        if(HasInstance)
        {
            // The snapshot is cleared first so a block opened with null leaves nothing to restore
            // on cancel.
            Instance._blockCachedData.Clear();

            Instance._gmBlock = GMBlock;
            OnGMBlockChanged?.Invoke(Instance._gmBlock, false);

            // The play mode change and panel closing happen even when the argument is null.
            PlayMode.RequestStateChange<PlayMode.Cutscene>();

            if (SingletonBehaviour<GUIManager>.HasInstance)
            {
                SingletonBehaviour<GUIManager>.Instance.CloseRightBorderPanels();
            }
            
            if (GmBlock != null)
            {
                if (GMBlock != null)
                {
                    List<CutsceneData> cutscenes = GMBlock.Cutscenes;
                    for (int i = 0; i < cutscenes.Count; i++)
                    {
                        // Items are copied into a separate list, so later Add/RemoveAll calls on
                        // the block's list leave the snapshot as it was.
                        Instance._blockCachedData.Add(cutscenes[i]);
                    }
                }
            }
        }
    }

    public void OnPartyGmSet(ClientGuid newPartyGm)
    {
        // A focus set while one GM led stays valid only while that client remains party GM; any
        // other client taking over resets it to default.
        if (CutsceneFocus.IsValid)
        {
            if (newPartyGm != _theClientThatWasPartyGmWhenCurrentFocusWasSet)
            {
                CutsceneFocus = default;
            }
        }
    }
    
    static void GMBlock_OnCinematicChange(CinematicBlock obj)
    {
        OnGMBlockChanged?.Invoke(GmBlock, true);
    }

    public static void GoToGMBlock()
    {
        if (GmBlock != null)
        {
            CameraController.MoveToPosition(GmBlock.Position, forceMoveCutPlane:false);
        }
    }

    /// <summary>
    /// Does nothing unless a block is open; either way the block is then detached, the snapshot
    /// emptied, and listeners get null.
    /// </summary>
    public static void CloseGMBlock(bool cancel = false)
    {
        if (HasInstance)
        {
            if (GmBlock != null)
            {
                if (cancel)
                {
                    // Cancel rebuilds the block's list from the snapshot, undoing every add and
                    // remove made since OpenGMBlock.
                    GmBlock.Cutscenes.Clear();
                    
                    List<CutsceneData> cutscenes = Instance._blockCachedData;
                    for (int i = 0; i < cutscenes.Count; i++)
                    {
                        GmBlock.Cutscenes.Add(cutscenes[i]);
                    }
                }
                else
                {
                    // Without cancel, the edited block is handed to GmBlockManager to keep its
                    // current state.
                    GmBlockManager.SetGmBlockState(GmBlock);
                }
                
                Instance._gmBlock = null;
                Instance._blockCachedData.Clear();
                OnGMBlockChanged?.Invoke(null, false);
            }
        }
    }

    public static void CreateBlocksFromList()
    {
        if (GmBlock == null)
        {
            // With no block open, this switches to the placement tool instead, so a new block can
            // be placed.
            SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<CinematicGMBlockPlacerBoardTool>(BoardToolManager.Type.Normal);
        }
    }
    
    public static CutsceneData AddCutscene()
    {
        // The new entry is the camera's current cutscene state, returned so the caller can use it.
        CutsceneData data = SimpleSingletonBehaviour<CameraController>.Instance.GetCutsceneState();
        
        if (GmBlock != null)
        {
            GmBlock.Cutscenes.Add(data);
            OnGMBlockChanged?.Invoke(GmBlock, true);
        }
        else
        {
            Cutscenes.Add(data);
            OnCutscenesChanged?.Invoke();
        }

        return data;
    }
    
    public static void RemoveAll()
    {
        // Only the loose list is cleared; an open block's cutscenes are untouched.
        Cutscenes.Clear();
        OnCutscenesChanged?.Invoke();
    }

    public static void RemoveCutscene(NGuid cutsceneGuid)
    {
        if (GmBlock != null)
        {
            // Every entry with a matching Guid is removed, including duplicates.
            GmBlock.Cutscenes.RemoveAll(item => item.Guid == cutsceneGuid);
            OnGMBlockChanged?.Invoke(GmBlock, true);
        }
        else
        {
            Cutscenes.RemoveAll(x => x.Guid == cutsceneGuid);
            OnCutscenesChanged?.Invoke();
        }
    }

    // Focusing
    public static void SetCutsceneFocus(CutsceneData data)
    {
        // The focus is not changed locally here; it changes only when OnOp receives the operation.
        _sender?.Send(new SetActiveCutsceneOp(data));
    }

    public void OnOp(SetActiveCutsceneOp op, MessageInfo a)
    {
        CutsceneFocus = op.CutsceneData;
        _theClientThatWasPartyGmWhenCurrentFocusWasSet = PartyManager.PartyGm;
    }
}
