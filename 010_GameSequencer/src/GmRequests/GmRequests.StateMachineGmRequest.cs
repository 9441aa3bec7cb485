/*
 * Builds a game-master request whose title, message and button labels come from a packed menu
 * entry, used to approve a script message proposed by a client. The constructor copies the button
 * labels and, when a board is loaded, LateInitialize looks up the sender's player info and last
 * selected creature, substitutes them into the texts and posts a chat event. Approving on the same
 * board sends the proposed message to the zone in the request; rejecting sends nothing. Only the
 * operation and sender are serialized, and the spec is looked up again when reading.
 */
using System;
using System.Collections.Generic;
using Bounce;
using Bounce.BlobAssets;
using BrDataFormat;
using Bounce.Singletons;
using static BrSerialize;
using DataModel;
using GameChat.UI;
using KinematicCharacterController;
using Spaghet.Runtime;
using Unity.Mathematics;

namespace GmRequests
{
    internal sealed class StateMachineGmRequest : IGmRequest, IBrSerializable
    {
        /// <summary>
        /// Captures a fixed position, so the camera goes to where the creature was when the message
        /// was made, not where it is later.
        /// </summary>
        private class PositionChatFocus : UIChatMessageManager.IChatFocusable
        {
            private float3 _pos;

            public PositionChatFocus(float3 pos)
            {
                _pos = pos;
            }

            public void Focus()
            {
                CameraController.LookAtTarget(_pos);
            }
        }

        private readonly StateMachineGmRequestOp _requestOp;

        private readonly ClientGuid _fromClientId;

        private readonly BlobView<MenuEntry.Packed> _requestSpec;

        private readonly string[] _options;

        private string _titleText;

        private string _bodyText;

        private BoardGuid _boardId;

        private PlayerInfo _playerInfo;

        private CreatureGuid _creatureId;

        private string _creatureName;

        private float3 _creaturePosition;

        public GmRequestGuid Id => _requestOp.RequestId;

        public ClientGuid SenderClientId => _fromClientId;

        public IReadOnlyList<string> Options => _options;

        public string TitleText => _titleText;

        public string BodyText => _bodyText;

        public string PendingText { get; private set; }

        public bool IsDirty { get; private set; }

        public void OnPresented()
        {
            IsDirty = false;
        }

        public StateMachineGmRequest(StateMachineGmRequestOp op, ClientGuid fromClient, BlobView<MenuEntry.Packed> requestSpec)
        {
            _requestOp = op;
            _fromClientId = fromClient;
            _requestSpec = requestSpec;
            ref MenuEntry.Packed value = ref _requestSpec.Value;
            // Option 0 takes the approve label and option 1 the reject label, matching the index
            // check in OnOptionPicked.
            _options = new string[2] { value.ApproveButtonText.ToString(), value.RejectButtonText.ToString() };
            Board board = BoardSessionManager.Board;
            if (board != null)
            {
                LateInitialize(board);
            }
        }

        public void LateInitialize(Board board)
        {
            BoardSessionManager.TryGetPlayerInfoForClient(_fromClientId, out _playerInfo);
            // Without a recorded selection the id is reset to default, so GetFocus skips the
            // stored position, and the creature name stays null, so {creature} falls back to the
            // player name.
            if (BoardSessionManager.ClientsLastSelectedCreatureGuid.TryGetValue(_fromClientId, out var value))
            {
                CreatureManager.TryGetCreatureData(value, out var data);
                _creatureId = data.CreatureId;
                _creatureName = CreatureManager.AliasOrAssetName(in data);
                _creaturePosition = data.Position;
            }
            else
            {
                _creatureId = default(CreatureGuid);
            }
            ref MenuEntry.Packed spec = ref _requestSpec.Value;
            _boardId = BoardSessionManager.CurrentBoardInfo.Id;
            _titleText = ReplaceSpecialTokens(spec.RequestTitle.ToString());
            _bodyText = ReplaceSpecialTokens(spec.RequestMessage.ToString());
            // The sender sees the same text as the body while waiting.
            PendingText = BodyText;
            IsDirty = true;
            float3? focus = GetFocus();
            // When no focus position is available, the chat message gets no focus object.
            PositionChatFocus fromMessage = (focus.HasValue ? new PositionChatFocus(focus.Value) : null);
            SingletonBehaviour<GUIManager>.Instance.Chat.AddEventMessage(_titleText, _bodyText, fromMessage);
        }

        private string ReplaceSpecialTokens(string text)
        {
            // Example: with no player info and no creature name, "{creature} asks {player}"
            // becomes "a player asks a player"; with only a player name, both tokens take that
            // name.
            string newValue = _playerInfo?.Name ?? "a player";
            string newValue2 = _creatureName ?? newValue;
            return text.Replace("{creature}", newValue2).Replace("{player}", newValue);
        }

        public float3? GetFocus()
        {
            // Prefers the live asset's transform position, then the position stored in
            // LateInitialize, else null.
            if (SimpleSingletonBehaviour<CreatureManager>.HasInstance && CreaturePresenter.TryGetAsset(_creatureId, out var asset))
            {
                return (float3)asset.transform.position;
            }
            if (_creatureId != default(CreatureGuid))
            {
                return _creaturePosition;
            }
            return null;
        }

        public void OnOptionPicked(int optionIndex)
        {
            // Only approval on the board recorded in LateInitialize sends anything.
            if (optionIndex == 0 && _boardId == BoardSessionManager.CurrentBoardInfo.Id)
            {
                BoardSessionManager.Board.SendScriptMessage(_requestOp.ZoneCoord, _requestOp.ProposedMessage);
            }
        }

        public void Serialize(Writer writer)
        {
            // Writes the operation before the sender; DeserializeAndAdvance reads them in this
            // same order.
            writer.Write(_requestOp);
            writer.Write(_fromClientId);
        }

        public static void DeserializeAndAdvance(Reader reader, out StateMachineGmRequest req)
        {
            reader.Read<StateMachineGmRequestOp>(out var op);
            reader.Read<ClientGuid>(out var fromClient);
            if (GmRequestManager.TryGetRequestSpec(op.AssetId, op.GmRequestSpecIndex, out var requestSpec))
            {
                req = new StateMachineGmRequest(op, fromClient, requestSpec);
            }
            else
            {
                // A request whose spec can no longer be found deserializes as null instead of a
                // request.
                req = null;
            }
        }
    }
}
