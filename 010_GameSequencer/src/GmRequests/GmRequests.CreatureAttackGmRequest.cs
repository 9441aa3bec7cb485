/*
 * Builds the game-master request shown when a client asks for one creature to attack another. The
 * constructor stores the operation and sender and, if a board is loaded, calls LateInitialize,
 * which resolves both names, composes the texts and posts an event message to chat. The nested
 * focus object lets that chat message move the camera between attacker and victim. Serialize and
 * DeserializeAndAdvance round-trip only the sender and operation, so every text is rebuilt from
 * them.
 */
namespace GmRequests
{
    internal sealed class CreatureAttackGmRequest : IGmRequest, IBrSerializable
    {
        private class AttackChatFocus : GameChat.UI.UIChatMessageManager.IChatFocusable
        {
            private readonly CreatureGuid _attackerId;

            private readonly CreatureGuid _victimId;

            private readonly global::Unity.Mathematics.float3 _attackerFallbackPos;

            private readonly global::Unity.Mathematics.float3 _victimFallbackPos;

            /// <summary>
            /// Starts true, and Focus flips it before use, so the first call looks at the victim
            /// and later calls alternate attacker, victim, attacker.
            /// </summary>
            private bool _focusAttacker = true;

            public AttackChatFocus(CreatureGuid attackerId, global::Unity.Mathematics.float3 attackerFallbackPos, CreatureGuid victimId, global::Unity.Mathematics.float3 victimFallbackPos)
            {
                _attackerId = attackerId;
                _attackerFallbackPos = attackerFallbackPos;
                _victimId = victimId;
                _victimFallbackPos = victimFallbackPos;
            }

            public void Focus()
            {
                _focusAttacker = !_focusAttacker;
                if (_focusAttacker)
                {
                    // The position stored in the request is used only when TryLookAtCreature
                    // returns false.
                    if (!global::CameraController.TryLookAtCreature(_attackerId))
                    {
                        global::CameraController.LookAtTarget(_attackerFallbackPos);
                    }
                }
                else if (!global::CameraController.TryLookAtCreature(_victimId))
                {
                    global::CameraController.LookAtTarget(_victimFallbackPos);
                }
            }
        }

        private readonly CreatureAttackRequestOp _requestOp;

        private readonly ClientGuid _fromClientId;

        private readonly string[] _options;

        private string _titleText;

        private string _bodyText;

        private string _pendingText;

        private BoardGuid _boardId;

        private AttackChatFocus _focus;

        public GmRequestGuid Id => _requestOp.RequestId;

        public ClientGuid SenderClientId => _fromClientId;

        public System.Collections.Generic.IReadOnlyList<string> Options => _options;

        public string TitleText => _titleText;

        public string BodyText => _bodyText;

        public string PendingText => _pendingText;

        public string AttackerName { get; private set; }

        public string VictimName { get; private set; }

        public bool IsDirty { get; private set; }

        public void OnPresented()
        {
            IsDirty = false;
        }

        public CreatureAttackGmRequest(CreatureAttackRequestOp op, ClientGuid fromClient)
        {
            _requestOp = op;
            _fromClientId = fromClient;
            // Index 0 is approval and index 1 rejection; OnOptionPicked treats any index other
            // than 0 as a rejection.
            _options = new string[2] { "Approve", "Reject" };
            global::DataModel.Board board = global::BoardSessionManager.Board;
            // With no board loaded, the texts, names and focus stay null until LateInitialize
            // runs.
            if (board != null)
            {
                LateInitialize(board);
            }
        }

        public void LateInitialize(global::DataModel.Board board)
        {
            // Records the current board so that GetFocus and OnOptionPicked can ignore this
            // request after a board change.
            _boardId = global::BoardSessionManager.CurrentBoardInfo.Id;
            _titleText = "Attack Request";
            CreatureDataV2 data;
            // The attacker fallback is capitalised because it opens the body sentence, while the
            // victim fallback sits mid-sentence.
            AttackerName = (global::CreatureManager.TryGetCreatureData(_requestOp.AttackerId, out data) ? global::CreatureManager.AliasOrAssetName(in data) : "An unknown creature");
            VictimName = (global::CreatureManager.TryGetCreatureData(_requestOp.VictimId, out var data2) ? global::CreatureManager.AliasOrAssetName(in data2) : "an unknown creature");
            _bodyText = $"{AttackerName} tries to <color=green>ATTACK</color> {VictimName}";
            _pendingText = "You're trying to <color=green>ATTACK</color> " + VictimName;
            // Marks the new texts as needing display; OnPresented clears this again.
            IsDirty = true;
            _focus = new AttackChatFocus(_requestOp.AttackerId, _requestOp.AttackerPosition, _requestOp.VictimId, _requestOp.VictimPosition);
            global::SingletonBehaviour<global::GUIManager>.Instance.Chat.AddEventMessage(_titleText, _bodyText, _focus);
        }

        public global::Unity.Mathematics.float3? GetFocus()
        {
            // Yields the attacker's current position only while the same board is still loaded and
            // the attacker's data can be found; otherwise null.
            if (global::BoardSessionManager.Board != null && _boardId == global::BoardSessionManager.CurrentBoardInfo.Id && global::CreatureManager.TryGetCreatureData(_requestOp.AttackerId, out var data))
            {
                return data.Position;
            }
            return null;
        }

        public void OnOptionPicked(int optionIndex)
        {
            // Picks made after a board change are dropped with no chat message.
            if (_boardId != global::BoardSessionManager.CurrentBoardInfo.Id)
            {
                return;
            }
            if (optionIndex == 0)
            {
                string message = global::PhotonNetwork.player.NickName + " allowed " + AttackerName + " to attack " + VictimName;
                global::SingletonBehaviour<global::GUIManager>.Instance.Chat.AddEventMessage(_titleText, message, _focus);
                // Only approval triggers the attack, using the positions carried in the request
                // rather than current ones.
                global::CreaturePresenter.OnCreatureAttack(_requestOp.AttackerId, _requestOp.AttackerPosition, _requestOp.VictimId, _requestOp.VictimPosition);
            }
            else
            {
                string message = global::PhotonNetwork.player.NickName + " denied the request for " + AttackerName + " to attack " + VictimName;
                global::SingletonBehaviour<global::GUIManager>.Instance.Chat.AddEventMessage(_titleText, message, _focus);
            }
        }

        public void Serialize(global::BrSerialize.Writer writer)
        {
            // The order here, sender then operation, must match the reads in
            // DeserializeAndAdvance.
            writer.Write(_fromClientId);
            writer.Write(_requestOp);
        }

        public static void DeserializeAndAdvance(global::BrSerialize.Reader reader, out CreatureAttackGmRequest req)
        {
            reader.Read<ClientGuid>(out var fromClient);
            reader.Read<CreatureAttackRequestOp>(out var op);
            // Going through the constructor recomputes the texts and, when a board is loaded,
            // posts a new chat message.
            req = new CreatureAttackGmRequest(op, fromClient);
        }
    }
}
