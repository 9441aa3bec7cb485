/*
 * Keeps the session's game-master requests, which are player actions waiting for a GM to approve
 * or pick an option. Requests are indexed by id and also queued per sending client. Local calls
 * send ops through a hub registered at board setup. Incoming ops become request objects via Add,
 * and a resolve op applies the chosen option and removes the request. The whole request set is
 * written into and read back from board sync data, with a one-byte type tag before each request.
 */
using Bounce.Singletons;
using DataModel;
using System.Collections.Generic;
using UnityEngine;
using Spaghet.Runtime;
using Bounce.Unmanaged;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Mathematics;
using static BrSerialize;
using static BrSerializeHelpers;
using GmRequests;
using System;
using System.Collections.Concurrent;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using Bounce.BlobAssets;
using BrDataFormat;
using static PhotonSimpleSingletonStateMBehaviour<BoardSessionManager>;

public class GmRequestManager : SimpleSingletonBehaviour<GmRequestManager>, IExternalSyncDataProvider, IExternalOpReceiver<StateMachineGmRequestOp>, IExternalOpReceiver<CreatureAttackRequestOp>, IExternalOpReceiver<ResolveGmRequestOp>
{
    /// <summary>
    /// Requests for each sending client, kept in arrival order. Add creates a list when a client
    /// sends its first request.
    /// </summary>
    readonly Dictionary<ClientGuid, List<IGmRequest>> _clientRequestQueues = new Dictionary<ClientGuid, List<IGmRequest>>();

    /// <summary>
    /// The main index by request id, which is also the order used for serialization and late
    /// initialization.
    /// </summary>
    readonly DictionaryList<GmRequestGuid, IGmRequest> _requests = new DictionaryList<GmRequestGuid, IGmRequest>();

    (GmRequestGuid, string) _pending;

    protected override void OnSetupInternals()
    {
        BoardSyncManager.OnSetupExternalSyncProviders -= OnBoardSetup;
        // Removing the handler before adding it means repeated setup still leaves exactly one
        // subscription.
        BoardSyncManager.OnSetupExternalSyncProviders += OnBoardSetup;
    }

    protected override void OnInstanceDestroy()
    {

    }

    /// <summary>
    /// Static so the static Send helpers can reach it. It stays null until OnBoardSetup runs, so
    /// sending before board setup fails.
    /// </summary>
    static DataModel.ExternalOpHub<StateMachineGmRequestOp, CreatureAttackRequestOp, ResolveGmRequestOp> _sender;
    void OnBoardSetup(ExternalSyncManager mgr)
    {
        _sender = mgr.RegisterAsSyncDataProvider(this, ExternalOp.Create<GmRequestManager, StateMachineGmRequestOp>(this), ExternalOp.Create<GmRequestManager, CreatureAttackRequestOp>(this), ExternalOp.Create<GmRequestManager, ResolveGmRequestOp>(this));
    }

    public void ClearAll()
    {
        _requests.Clear();
        _clientRequestQueues.Clear();
    }

    public void OnBoardSyncSerialize(Writer writer)
    {
        var list = _requests.Values;
        var count = list.Count;
        // Convert.ToUInt16 throws instead of wrapping if there are more than 65535 requests.
        writer.Write(Convert.ToUInt16(count));

        for (var i = 0; i < count; ++i)
        {
            var req = list[i];
            // serialize type then the class

            switch (req)
            {
                case StateMachineGmRequest sreq:
                    {
                        // Type tag 0 is a state-machine request and 1 is a creature attack.
                        // OnBoardSyncDeserialize switches on the same values.
                        writer.Write((byte)0);
                        writer.WriteBrSerializable(sreq);
                        break;
                    }
                case CreatureAttackGmRequest creq:
                    {
                        writer.Write((byte)1);
                        writer.WriteBrSerializable(creq);
                        break;
                    }

                // Request types other than the two tagged ones write no entry.
                default:
                    break;
            }
        }
    }


    public void OnBoardSyncDeserialize(DataModel.Board board, Reader reader)
    {
        reader.Read(out ushort requestCount);
        for (var i = 0; i < requestCount; ++i)
        {
            reader.Read(out byte type);
            switch (type)
            {
                case 0:
                    StateMachineGmRequest sreq = default;
                    reader.ReadBrSerializable(StateMachineGmRequest.DeserializeAndAdvance, out sreq);
                    // Null here means the stored request's spec could no longer be found in its
                    // asset, so that request is dropped.
                    if (sreq == null)
                    {
                        continue;
                    }

                    Add(sreq);
                    break;

                case 1:
                    {
                        CreatureAttackGmRequest req = default;
                        reader.ReadBrSerializable(CreatureAttackGmRequest.DeserializeAndAdvance, out req);
                        Add(req);
                        break;
                    }
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Runs LateInitialize on every stored request once the board is ready. It goes through the
    /// singleton because this method is static.
    /// </summary>
    public static void OnLateInitialize(Board board)
    {
        var gmManager = SimpleSingletonBehaviour<GmRequestManager>.Instance;
        var requestList = gmManager._requests.List;
        var count = requestList.Count;

        for (var i = 0; i < count; i++)
        {
            var req = requestList[i];
            req.LateInitialize(board);
        }
    }

    public bool TryGetRequestQueue(ClientGuid clientId, out IReadOnlyList<IGmRequest> queue)
    {
        if (_clientRequestQueues.TryGetValue(clientId, out var q))
        {
            // Hands out the live list, so later adds and removes for this client show through it.
            queue = q;
            return true;
        }
        else
        {
            queue = null;
            return false;
        }
    }

    public bool TryGetRequest(GmRequestGuid requestGuid, out IGmRequest request)
    {
        return _requests.TryGetValue(requestGuid, out request);
    }

    public static bool CanLocalPlayerPerformActionWithoutGmRequest()
    {
        if (LocalClient.IsInGmMode)
        {
            return true; // gm always can
        }

        // Counts the connected clients that are currently in GM mode.
        var gmModeCount = 0;
        var clientsModes = BoardSessionManager.ClientsModes.GetBuffer(out var clientsModesCount);
        for (var i = 0; i < clientsModesCount; i++)
        {
            if (clientsModes[i].Item2 == ClientMode.GameMaster)
            {
                gmModeCount++;
            }
        }

        // A non-GM player may act without asking only if they have GM rights and nobody is in GM
        // mode. With one client in GM mode this returns false.
        return LocalPlayer.Rights.CanGm && gmModeCount == 0;
    }

    public void Focus(GmRequestGuid requestGuid)
    {
        if (_requests.TryGetValue(requestGuid, out var request))
        {
            // A null focus, or an unknown id, leaves the camera where it is.
            var focus = request.GetFocus();
            if (focus != null)
            {
                CameraController.LookAtTarget(focus.Value);
            }
        }
    }

    void Add(IGmRequest req)
    {
        // The indexer inserts a new id or replaces an existing entry.
        _requests[req.Id] = req;
        if (_clientRequestQueues.TryGetValue(req.SenderClientId, out var q))
        {
            q.Add(req);
        }
        else
        {
            _clientRequestQueues[req.SenderClientId] = new List<IGmRequest>{ req };
        }

        // Only the player who sent a request sees the pending message for it.
        if (req.SenderClientId == LocalClient.Id)
        {
            SetPendingMessage(req);
        }

    }

    void Remove(GmRequestGuid requestId)
    {
        if (_requests.TryGetValue(requestId, out var req))
        {
            _requests.Remove(requestId);
            if (_clientRequestQueues.TryGetValue(req.SenderClientId, out var q))
            {
                // Removes just the matching entry. The client's list stays in the dictionary even
                // when it becomes empty.
                var i = q.FindIndex(x => x.Id == requestId);
                if (i != -1)
                {
                    q.RemoveAt(i);
                }
            }
        }
    }

    void SetPendingMessage(IGmRequest req)
    {
        // Requires both a selected creature and pending text. Otherwise nothing is shown and
        // _pending is left as it was.
        if (CreaturePresenter.TryGetAsset(LocalClient.SelectedCreatureId, out var senderCreature) && req.PendingText != null)
        {
            _pending = (req.Id, req.PendingText);
            var panel = GUIManager.GMRequestPending;
            if (panel != null && senderCreature != null)
            {
                // The panel floats 1.8 units above the selected creature's transform.
                panel.Display(req.PendingText, senderCreature.transform, up() * 1.8f);
            }
        }
    }
    #region StateMachine Creature Request


    public static void SendGmRequest(LocalMessageToScript message, short3 zoneCoord, int gmRequestId, NGuid staticAssetId)
    {
        var op = new StateMachineGmRequestOp(message, zoneCoord, gmRequestId, staticAssetId);
        _sender.Send(op);
    }

    public void OnOp(StateMachineGmRequestOp op, MessageInfo info)
    {
        var client = info.Client;

        ClientGuid clientId = default;
        // The sending network client must map to a ClientGuid, and the asset must still define the
        // referenced spec. If either fails, the op is ignored.
        if (BoardSessionManager.ClientDataModelIds.TryGetKeyByValue(client, out clientId)
            && TryGetRequestSpec(op.AssetId, op.GmRequestSpecIndex, out var spec))
        {
            var req = new StateMachineGmRequest(op, clientId, spec);
            Add(req);
        }
    }

    public static unsafe bool TryGetRequestSpec(NGuid assetId, int gmRequestSpecIndex, out Bounce.BlobAssets.BlobView<MenuEntry.Packed> spec)
    {
        // Goes through the asset's state-machine menus in order and returns the first entry whose
        // GmRequestId matches. The result is a view built from that entry's address in the blob
        // data.
        var blobref = AssetDb.GetPlaceableData(assetId);
        if (blobref.Value.HasScript)
        {
            ref var menus = ref blobref.Value.StateMachineScript.Value.Menus;
            for (int i = 0; i < menus.Length; i++)
            {
                ref var entries = ref menus[i].Entries;
                for (int j = 0; j < entries.Length; j++)
                {
                    if (entries[j].GmRequestId == gmRequestSpecIndex)
                    {
                        spec = Bounce.BlobAssets.BlobView<MenuEntry.Packed>.UnsafeCreateFromPtr(entries.TakeView(j).GetUnsafePtr());
                        return true;
                    }
                }
            }
        }
        spec = default;
        return false;
    }

    #endregion



    #region CreatureAttackGmRequest

    public static void SendCreatureAttackGmRequest(CreatureGuid attackerCreatureId, float3 attackerPos, CreatureGuid victimCreatureId, float3 victimPos)
    {
        var op = new CreatureAttackRequestOp(attackerCreatureId, attackerPos, victimCreatureId, victimPos);
        _sender.Send(op);
    }

    public void OnOp(CreatureAttackRequestOp op, MessageInfo info)
    {
        var client = info.Client;

        ClientGuid clientId = default;
        if (BoardSessionManager.ClientDataModelIds.TryGetKeyByValue(client, out clientId))
        {
            // Attack requests need no spec lookup, only a known sender.
            var req = new CreatureAttackGmRequest(op, clientId);
            Add(req);
        }
    }

    #endregion

    #region ResolveGmRequest

    public static void ResolveGMRequest(GmRequestGuid gmRequestId, int optionChosen)
    {
        var op = new ResolveGmRequestOp(gmRequestId, optionChosen);
        _sender.Send(op);
    }

    public void OnOp(ResolveGmRequestOp op, DataModel.MessageInfo info)
    {
        if (_requests.TryGetValue(op.GmRequestId, out var req))
        {
            // The option is applied before the request is removed, while it can still be looked
            // up.
            req.OnOptionPicked(op.OptionChosen);
        }

        // The pending panel closes only when the resolved request is the one shown to the local
        // player.
        if (_pending.Item1 == op.GmRequestId)
        {
            var panel = GUIManager.GMRequestPending;
            if (panel != null)
            {
                panel.Close();
            }

            _pending = default;
        }

        if (HasInstance)
        {
            Instance.Remove(op.GmRequestId);
        }
    }
    #endregion
}
