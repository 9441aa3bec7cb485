/*
 * A game-master request that asks to run a state-machine menu action on a placed asset. It carries
 * the proposed script message, the asset id and a view of the menu entry (spec) that defines the
 * request. Its Serialize and DeserializeAndAdvance write and read the same fields in the same
 * order, and deserializing finds the spec again in the asset's script. LateInitialize fills the
 * message's click data by raycasting from the local player's selected creature and runs the
 * request. OnOptionPicked maps the GM's choice to a menu action and drops the action in at the
 * stored world point.
 */
using BrSerialize;
using Bounce.BlobAssets;
using GarteTro;
using DataModel;
using System.Linq;
using Spaghet.Runtime;
using UnityEngine;
using Bounce.Unmanaged;
using Unity.Mathematics;

namespace GmRequests
{
    public class StateMachineGmRequest : IGmRequest
    {
        public GmRequestGuid Id { get; private set; }
        public ClientGuid SenderClientId { get; private set; }

        // Specific GmRequest specs
        LocalMessageToScript _proposedMessage;
        /// <summary>
        /// Id of the asset whose script and menus this request refers to. It is used again for the
        /// script lookup and for performing the action.
        /// </summary>
        readonly NGuid _staticAssetId;
        readonly Spaghet.Runtime.Script.Runtime.Packed _script;
        readonly Bounce.BlobAssets.BlobView<MenuEntry.Packed> _spec;
        /// <summary>
        /// The spec's own GmRequestId, stored so Serialize can write it and deserializing can look
        /// the spec up again.
        /// </summary>
        readonly int _specIndex;

        public string PendingText => _spec.Value.Text;

        // classes control their own serialization to avoid additions getting polluted for other requests
        public void Serialize(Writer writer)
        {
            writer.Write(Id);
            writer.Write(SenderClientId);

            // Field order here must match the reads in DeserializeAndAdvance: id, sender, spec
            // index, asset id, message.
            writer.Write(_specIndex);
            writer.Write(_staticAssetId);
            writer.Write(_proposedMessage);
        }

        public static bool DeserializeAndAdvance(Reader reader, out StateMachineGmRequest val)
        {
            // Decode the request specifics

            reader.Read(out GmRequestGuid id);
            reader.Read(out ClientGuid clientId);
            reader.Read(out int specId);
            reader.Read(out NGuid assetId);
            reader.Read(out LocalMessageToScript proposedMessage);

            // If the asset no longer has the spec, this returns false with a null request, and the
            // manager skips it.
            if (!GmRequestManager.TryGetRequestSpec(assetId, specId, out var spec))
            {
                val = default;
                return false;
            }

            val = new StateMachineGmRequest(id, clientId, spec, proposedMessage, assetId);
            return true;
        }

        public StateMachineGmRequest(StateMachineGmRequestOp op, ClientGuid clientId, Bounce.BlobAssets.BlobView<MenuEntry.Packed> spec)
            : this(op.RequestId, clientId, spec, op.ProposedMessage, op.AssetId)
        {
        }

        public StateMachineGmRequest(GmRequestGuid id, ClientGuid clientId, Bounce.BlobAssets.BlobView<MenuEntry.Packed> spec,
                LocalMessageToScript proposedMessage, NGuid assetId)
        {
            Id = id;
            SenderClientId = clientId;

            _spec = spec;
            _specIndex = _spec.Value.GmRequestId;
            _proposedMessage = proposedMessage;
            _staticAssetId = assetId;
            _script = AssetDb.GetScript(_staticAssetId);
        }

        public void LateInitialize(DataModel.Board board)
        {
            // Only the creature sub-asset that is the local client's selected creature is used.
            // The loop stops after handling it.
            foreach (var asset in board.GetAllSubAssets())
            {
                if (!(asset is CreatureSubAsset creAsset))
                {
                    continue;
                }

                if (LocalClient.SelectedCreatureId == creAsset.CreatureId)
                {
                    var currCreature = creAsset;

                    CreatureBoardAsset creatureBoardAsset = null;
                    if (!CreaturePresenter.TryGetAsset(currCreature.CreatureId, out creatureBoardAsset))
                    {
                        // No presenter asset for the selected creature ends the whole scan. A
                        // found but null asset only skips to the next sub-asset.
                        return;
                    }

                    if (creatureBoardAsset == null)
                    {
                        continue;
                    }

                    // Casts from the middle of the creature's bounds. For bounds of height 2 the
                    // ray starts 1 unit above the transform, and with default bounds it starts at
                    // the transform.
                    var yToAdd = creatureBoardAsset.CreatureBounds == default ? 0 : creatureBoardAsset.CreatureBounds.size.y / 2;
                    if (CanvasInputSystem.DefaultInputSystem.RayCast(creatureBoardAsset.transform.position + new Vector3(0, yToAdd, 0), out float3? worldPos, out RaycastHit? raycastHit))
                    {
                        _proposedMessage.WorldPoint = worldPos.Value;
                        _proposedMessage.Normal = raycastHit.Value.normal;
                        _proposedMessage.ClickedCreatureId = currCreature.CreatureId;

                        Debug.Log("Yeah the code go brrr");
                        // The message only gets its world point, normal and clicked creature, and
                        // the board only runs the request, when the raycast hits.
                        board.ExecuteGmRequest(this);
                    }
                    break;
                }
            }
        }

        public float3? GetFocus()
        {
            // Looks up a presenter asset by the sender's client id. Null makes Focus leave the
            // camera alone.
            if (CreaturePresenter.TryGetAsset(SenderClientId, out var senderCreature))
            {
                return senderCreature.transform.position;
            }
            return null;
        }


        public void OnOptionPicked(int option)
        {
            // The message's Source must name a menu in this asset's script, and the picked option
            // indexes that menu's entries.
            if (_script.TryFindMenu(_proposedMessage.Source, out var menu))
            {
                var dropItem = BlobViewExtensions.Index(in menu.Entries, option);
                if (!dropItem.IsValid)
                {
                    Debug.LogError($"Invalid DropDownItem when looking for OptionIndex {_proposedMessage.OptionIndex}, Option {option} in {_staticAssetId}");
                    return;
                }
                // The entry's ActionId replaces OptionIndex, so the message now names the chosen
                // action.
                _proposedMessage.OptionIndex = dropItem.Value.ActionId;
            }
            else
            {
                Debug.LogError($"Animation source of Event is not a Menu in {_staticAssetId}");
                return;
            }

            if (CreaturePresenter.TryGetAsset(SenderClientId, out var senderCreature))
            {
                // Nothing is performed unless a creature asset is found for the sender.
                BoardSessionManager.Board.DropInPerformActionAtPosition(_proposedMessage.WorldPoint, _staticAssetId, _proposedMessage, senderCreature.CreatureId);
                _spec.Value.CreateFeedback(_proposedMessage.WorldPoint);
            }
        }
    }
}
