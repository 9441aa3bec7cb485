/*
 * Tracks which client is the party GM, keeps that choice in step across clients, and handles
 * summons that move players between boards. The party GM is a static ClientGuid. It is written
 * into board sync data, read back on deserialize, and changed by SetPartyGmOp messages sent
 * through the hub obtained when a board sets up its external sync providers. When the client list
 * changes, the master client picks a new party GM if needed, and non-GM clients align their play
 * mode with the party GM's. Summons go out through Api3 and return as a broadcast that either
 * moves the camera or loads the target board.
 */
using System;
using GarteTro;
using static BrSerialize;
using DataModel;
using MessagePack;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using Bounce.Singletons;
using Unity.Mathematics;
using UnityEngine;

public class PartyManager
    : SimpleSingletonBehaviour<PartyManager>
    , IExternalSyncDataProvider
    , IExternalOpReceiver<SetPartyGmOp>
    , IBroadcastListener<Api3SummonsToBoardPosition>
{
    /// <summary>
    /// Raised with the party GM after deserialization or after an op changes it; cleared when the
    /// instance is destroyed.
    /// </summary>
    public static event Action<ClientGuid> OnPartyGmSet;
    /// <summary>
    /// The default value counts as having no party GM, which makes the master client pick one.
    /// </summary>
    public static ClientGuid PartyGm;

    /// <summary>
    /// Null until a board registers this manager as a sync data provider, so SetClientAsPartyGm
    /// sends nothing before then.
    /// </summary>
    private static ExternalOpHub<SetPartyGmOp> _sender;
    
    protected override void OnSetupInternals()
    {
        // Removing before adding keeps a handler from being attached twice if setup runs again.
        BoardSyncManager.OnSetupExternalSyncProviders -= OnBoardSetup;
        BoardSyncManager.OnSetupExternalSyncProviders += OnBoardSetup;

        BoardSessionManager.OnClientListChange -= OnClientListChange;
        BoardSessionManager.OnClientListChange += OnClientListChange;
    }

    protected override void OnInstanceSetup()
    {
        // Paired with the unregister in OnInstanceDestroy, so summons broadcasts reach
        // OnBroadcastMessage while the instance exists.
        BackendSocketClient.RegisterForBroadcast<Api3SummonsToBoardPosition>(this);
    }

    protected override void OnInstanceDestroy()
    {
        OnPartyGmSet = null;
        BackendSocketClient.UnregisterFromBroadcast<Api3SummonsToBoardPosition>(this);
    }
    
    /// <summary>
    /// Runs for each board setup and replaces _sender with a hub tied to that manager; ops arriving
    /// through it are handled by OnOp.
    /// </summary>
    private void OnBoardSetup(ExternalSyncManager mgr)
    {
        // Register as a data provider
        _sender = mgr.RegisterAsSyncDataProvider<PartyManager, SetPartyGmOp>(this, ExternalOp.Create<PartyManager, SetPartyGmOp>(this));
    }
    
    private void OnClientListChange()
    {
        // Only the master client chooses a replacement; the others learn the result through the op
        // it sends.
        if (PhotonNetwork.player.IsMasterClient)
        {
            // The old party gm has left, make a new one
            if (PartyGm == default(ClientGuid)
                || !BoardSessionManager.ClientsPlayerGuids.ContainsKey(PartyGm))
            {
                // If no connected player has GM rights, nothing is sent and PartyGm stays
                // unchanged.
                FindNewPartyGm();
            }
        }

        // Be safe, make sure we're in the right play mode
        if (!LocalClient.IsInGmMode
            && BoardSessionManager.ClientsPlayModes.TryGetValue(PartyGm, out byte gmMode)
            && PlayMode.CurrentStateId != gmMode)
        {
            // Skipped when no play mode is recorded for the party GM or when it already matches.
            PlayMode.RequestStateChange(gmMode);
        }
    }
    /// <summary>
    /// Picks the first client in buffer order whose player info grants GM rights and sends the op
    /// for it; clients without player info are skipped.
    /// </summary>
    private void FindNewPartyGm()
    {
        var activeClients = BoardSessionManager.ClientsPlayerGuids.GetBuffer(out var clientCount);
        for (var i = 0; i < clientCount; i++)
        {
            var (clientGuid, playerGuid) = activeClients[i];
            if (CampaignSessionManager.PlayersInfo.TryGetValue(playerGuid, out var playerInfo)
                && playerInfo.Rights.CanGm)
            {
                SetClientAsPartyGm(clientGuid);
                return;
            }
        }
    }

    /// <summary>
    /// Must mirror OnBoardSyncDeserialize: exactly one ClientGuid is written and read.
    /// </summary>
    public void OnBoardSyncSerialize(Writer writer)
    {
        writer.Write(PartyGm);
    }
    public void OnBoardSyncDeserialize(Board board, Reader reader)
    {
        // Sets PartyGm directly rather than through OnOp, so no play mode change is requested
        // here.
        reader.Read(out PartyGm);
        OnPartyGmSet?.Invoke(PartyGm);
    }

    /// <summary>
    /// PartyGm itself is not changed here; it is set in OnOp when the op is handled.
    /// </summary>
    public static void SetClientAsPartyGm(ClientGuid clientId)
    {
        if (clientId != PartyGm)
        {
            _sender?.Send(new SetPartyGmOp(clientId));
        }
    }
    public void OnOp(SetPartyGmOp op, MessageInfo info)
    {
        var currentPartyGm = PartyGm;
        var newPartyGm = op.ClientId;
        // An op naming the current party GM is ignored, so the event fires only on a real change.
        if (currentPartyGm != newPartyGm)
        {
            PartyGm = op.ClientId;

            // We are in gm mode across all boards now.
            // No need to change playmodes
            if (!LocalClient.IsInGmMode)
            {
                if (BoardSessionManager.ClientsPlayModes.TryGetValue(newPartyGm, out var mode))
                {
                    PlayMode.RequestStateChange(mode);
                }
            }
            else
            {
                if (LocalClient.Id == newPartyGm
                    && BoardSessionManager.ClientsPlayModes.TryGetValue(newPartyGm, out var mode))
                {
                    // If we are a GM and we got the party GM right, but we weren't in the party, 
                    // make sure we are now in the party GM mode
                    PlayMode.RequestStateChange(mode);
                }
            }

            OnPartyGmSet?.Invoke(PartyGm);
        }
    }

    public static bool CreatureIsInActiveParty(CreatureGuid creatureId)
    {
        // Returns false for every creature.
        return false;
    }
    
    /// <summary>
    /// Stops with an error report if there is no camera controller, or with an info message if the
    /// current board is invalid. The camera's cutscene state supplies hide-plane height, rotation,
    /// tilt and zoom; the position comes from overridePosition when one is given.
    /// </summary>
    public static void SummonAllOnlinePlayersToThisBoard(bool forceLocation = false, float3? overridePosition = null)
    {
        var boardInfo = BoardSessionManager.CurrentBoardInfo;

        if (!CameraController.HasInstance)
        {
            AppStateManager.ReportError("SummonAllOnlinePlayersToThisBoard: CameraController had no instance");
            return;
        }

        if (!boardInfo.IsValid)
        {
            SystemMessage.DisplayInfoText("Could not summon players as we don't seem to be in a board", 4);
            return;
        }
        
        // The connection-error callback captures retries: starting at 3, the first error leaves 2
        // and retries, the second leaves 1 and retries, and the third reaches 0 and gives up, so
        // there are three attempts in total.
        const int maxRetries = 3;
        var retries = maxRetries;
        
        var cutsceneData = CameraController.Instance.GetCutsceneState();
        var position = overridePosition ?? cutsceneData.Position;
        // The position is sent as an x, y, z array, which OnBroadcastMessage reads back by indices
        // 0 to 2.
        Api3.SummonAllOnlinePlayers(
            boardInfo.Id.Value,
            forceLocation,
            cutsceneData.HidePlaneHeight,
            new []{position.x, position.y, position.z},
            cutsceneData.RotationEuler,
            LocalClient.Id.Value,
            cutsceneData.TiltEuler,
            cutsceneData.Zoom,
            res =>
            {
                // A result code of 0 counts as success; any other code shows an error message.
                if (res.ResCode == 0)
                {
                    SystemMessage.DisplayInfoText("Players are being summoned!", 4f);
                }
                else
                {
                    SystemMessage.SendSystemMessage("Error", "Failed to summon players. Either you are no longer a GM or this is a bug");
                }
            },
            ex =>
            {
                SystemMessage.DisplayInfoText("Failed to summon players", 4f);
            },
            we =>
            {
                retries--;
                // Retry request if it was a connection error and we haven't reached the limit yet
                return retries > 0;
            },
            15f);
    }

    /// <summary>
    /// On the target board already, the camera moves only for a forced summons, for a non-GM who is
    /// not the summoner. Otherwise the board is looked up in the most recent board list and loaded
    /// with the summoned camera state.
    /// </summary>
    public void OnBroadcastMessage(Api3SummonsToBoardPosition summons)
    {
        var targetBoardId = new BoardGuid(summons.BoardId);
        if (BoardSessionManager.CurrentBoardInfo.Id == targetBoardId)
        {
            Debug.Log("Nice, we are already in the board we were summoned to");
            if (summons.ForceLocation && !LocalClient.IsInGmMode && summons.SummonerId != LocalClient.Id.Value)
            {
                // Force set the camera to the new position
                CameraController.MoveToPosition(
                   math.float3(summons.Position[0], summons.Position[1], summons.Position[2]),
                   true,
                   true);
            }
        }
        else
        {
            var destinationBoardInfo = CampaignSessionManager.MostRecentBoardList.Find(x => x.Id == targetBoardId);
            // An invalid lookup result shows the error below instead of loading a board.
            if (destinationBoardInfo.IsValid)
            {
                var position = math.float3(summons.Position[0], summons.Position[1], summons.Position[2]);
                var tilt = summons.Tilt;
                var rotation = summons.Rotation;
                var zoom = summons.Zoom;
                var hidePlaneHeight = summons.HidePlaneHeight;

                var cameraState = new CutsceneData(position, tilt, rotation, zoom, hidePlaneHeight);
                // A summons without ForceLocation marks the camera state as a fallback.
                var destination = new BoardDestination
                {
                    CameraState = cameraState,
                    IsFallback = !summons.ForceLocation
                };
                BoardSessionManager.RequestFetchAndLoadBoard(destinationBoardInfo, destination);
            }
            else
            {
                SystemMessage.SendSystemMessage("Error", "A GM tried to summon us to a board but we couldnt find the specified board");
            }
        }
    }
}

/// <summary>
/// Carries the client to make party GM; sent by SetClientAsPartyGm and applied in OnOp.
/// </summary>
public struct SetPartyGmOp
{
    public readonly ClientGuid ClientId;
    public SetPartyGmOp(ClientGuid clientId)
    {
        ClientId = clientId;
    }
}
