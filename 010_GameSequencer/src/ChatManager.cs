/*
 * Sends chat messages to the backend and turns incoming chat broadcasts into chat UI entries. An
 * outgoing message carries the speaker's id and an optional camera fallback position written as
 * invariant-culture text. An incoming message is shown only if its sender is a known session
 * player. If the first attachment names a known creature, that creature speaks, the entry carries
 * the creature's name and it gets a focus action that moves the camera. Broadcast listening starts
 * and stops with the singleton's setup and destroy hooks.
 */
using System;
using System.Globalization;
using GarteTro;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using Bounce.Singletons;
using UnityEngine;
using Unity.Mathematics;
using GameChat.UI;

public class ChatManager : SimpleSingletonBehaviour<ChatManager>, IBroadcastListener<Api3ChatMessage>
{

    private class CreatureChatFocus : UIChatMessageManager.IChatFocusable
    {
        private readonly CreatureGuid _creatureId;
        private readonly float3? _fallbackPos;

        public CreatureChatFocus(CreatureGuid creatureId, float3? fallbackPos)
        {
            _creatureId = creatureId;
            _fallbackPos = fallbackPos;
        }

        /// <summary>
        /// Prefers framing the live creature. Only when that fails does it use the stored position,
        /// and with no stored position it does nothing.
        /// </summary>
        public void Focus()
        {
            if (!CameraController.TryLookAtCreature(_creatureId) && _fallbackPos != null)
            {
                CameraController.LookAtTarget(_fallbackPos.Value);
            }
        }
    }

    protected override void OnInstanceSetup()
    {
        BackendSocketClient.RegisterForBroadcast<Api3ChatMessage>(this);
    }

    protected override void OnInstanceDestroy()
    {
        BackendSocketClient.UnregisterFromBroadcast<Api3ChatMessage>(this);
    }

    public static void SendChatMessage(string body, NGuid thingThatIsTalking, float3? fallbackFocusPos = null)
    {
        var retries = 3;

        // The second attachment is null when no fallback position is given. Replies and exceptions
        // are ignored, and the retry predicate returns true for its first three calls.
        Api3.SendChatMessage(new[] { thingThatIsTalking.ToString(), TempFallbackPosSerialize(fallbackFocusPos) }, body, "Board", response =>
        {
            switch (response.ResCode)
            {
                case Api3SendChatMessageResponse.ResCodeSuccess:
                    break;
                default:
                    break;
            }
        }, exception =>
        {
        },
        we => retries-- != 0, 15f);
    }

    public void OnBroadcastMessage(Api3ChatMessage msg)
    {
        if (!NGuid.TryParse(msg.Sender, out NGuid senderId))
        {
            Debug.LogError("Error parsing chat message sender id");
            return;
        }

        if (!CampaignSessionManager.PlayersInfo.TryGetValue(new PlayerGuid(senderId), out PlayerInfo playerInfo))
        {
            Debug.LogWarning("Error finding player who sent chat message ");
            return;
        }

        // Without attachments the message is shown under the player's name, with no camera focus.
        if (msg.Attachments.Length == 0)
        {
            ReferenceManager.Instance.GUIManagerRef.Chat.AddChatMessage(playerInfo.Name, null, msg.Body);
            return;
        }

        if (!NGuid.TryParseAcceptingNull(msg.Attachments[0], out NGuid creatureId))
        {
            Debug.LogError("Error unpacking chat attachment");
            return;
        }

        if (CreatureManager.TryGetCreatureData(new CreatureGuid(creatureId), out CreatureDataV2 data))
        {
            if (CreaturePresenter.TryGetAsset(new CreatureGuid(creatureId), out CreatureBoardAsset asset))
            {
                asset.Creature.Speak(msg.Body);
            }

            // The position is optional: fewer than two attachments, or a malformed second one,
            // leaves the focus with only the creature to look at.
            float3? fallbackPos = msg.Attachments.Length < 2 ? null : TempFallbackPosSerialize(msg.Attachments[1]);
            ReferenceManager.Instance.GUIManagerRef.Chat.AddChatMessage(CreatureManager.AliasOrAssetName(in data), null, msg.Body,
                new CreatureChatFocus(data.CreatureId, fallbackPos));
        }
        else
        {
            ReferenceManager.Instance.GUIManagerRef.Chat.AddChatMessage(playerInfo.Name, null, msg.Body);
        }
    }

    private static string TempFallbackPosSerialize(float3? pos)
    {
        if (pos == null)
        {
            return null;
        }

        var (x, y, z) = pos.Value;
        // Invariant culture keeps the decimal point a dot, so commas stay the only separators.
        // Values keep at most two decimals, so (1.234, 0, -5.5) becomes "1.23,0,-5.5".
        return FormattableString.Invariant($"{x:0.##},{y:0.##},{z:0.##}");
    }

    private static float3? TempFallbackPosSerialize(string str)
    {
        if (str == null)
        {
            return null;
        }

        // Anything other than exactly three comma-separated parts, or any part that fails to
        // parse, yields null rather than a partial position.
        var split = str.Split(',');
        if (split.Length != 3)
        {
            return null;
        }

        if (float.TryParse(split[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)
            && float.TryParse(split[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float z))
        {
            return new float3(x, y, z);
        }

        return null;
    }
}
