/*
 * Defines the network op payloads for game-master requests: proposing a state-machine action,
 * proposing a creature attack, and resolving a request with a chosen option. The request-creating
 * ops generate their request id in the constructor, so the id travels with the op and every
 * receiver files the request under the same id. The resolve op refers back to that id.
 */
using static BrSerialize;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using DataModel;
using Spaghet.Runtime;
using Unity.Mathematics;

public readonly struct StateMachineGmRequestOp
{
    public readonly LocalMessageToScript ProposedMessage;
    public readonly short3 ZoneCoord;
    public readonly NGuid AssetId;
    public readonly GmRequestGuid RequestId;
    public readonly int GmRequestSpecIndex;
    /// <summary>
    /// Note the parameter order: the spec index comes before the asset id, and the fields hold them
    /// as GmRequestSpecIndex and AssetId.
    /// </summary>
    public StateMachineGmRequestOp(LocalMessageToScript proposedMessage, short3 zoneCoord, int gmRequestSpecIndex, NGuid assetId)
    {
        ProposedMessage = proposedMessage;
        ZoneCoord = zoneCoord;
        AssetId = assetId;
        // A fresh random id every time an op is built, so two identical proposals still count as
        // separate requests.
        RequestId = new GmRequestGuid(new NGuid(System.Guid.NewGuid()));
        GmRequestSpecIndex = gmRequestSpecIndex;
    }
}

public readonly struct CreatureAttackRequestOp
{
    public readonly GmRequestGuid RequestId;
    public readonly CreatureGuid AttackerId;
    public readonly float3 AttackerPosition;
    public readonly CreatureGuid VictimId;
    public readonly float3 VictimPosition;

    public CreatureAttackRequestOp(CreatureGuid attackerId, float3 attackerPosition, CreatureGuid victimId, float3 victimPosition)
    {
        RequestId = new GmRequestGuid(new Bounce.Unmanaged.NGuid(System.Guid.NewGuid()));
        AttackerId = attackerId;
        AttackerPosition = attackerPosition;
        VictimId = victimId;
        VictimPosition = victimPosition;
    }
}

public readonly struct ResolveGmRequestOp
{
    public readonly GmRequestGuid GmRequestId;
    /// <summary>
    /// Index into the menu's entries. StateMachineGmRequest.OnOptionPicked turns it into an action
    /// id.
    /// </summary>
    public readonly int OptionChosen;
    public ResolveGmRequestOp(GmRequestGuid gmRequestId, int optionChosen)
    {
        GmRequestId = gmRequestId;
        OptionChosen = optionChosen;
    }
}
