/*
 * Collects every chat, event and dice-result message in one ordered list and has
 * UIMessageStackHandler turn that list into rows. Each Add method appends a reference object and,
 * while the object is active, asks for a rebuild. A flag and an end-of-frame coroutine merge all
 * requests made in one frame into a single UpdateStack call. Messages added while the object is
 * inactive stay in the list and are pushed when OnEnable runs again. The nested reference classes
 * carry only data, and the handler picks which row prefab to build from their runtime type.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameChat.UI
{
    public class UIChatMessageManager : MonoBehaviour
    {
        [SerializeField, Header("References")] private UIMessageStackHandler stackHandler;
        [SerializeField] private RectTransform rect;
        [SerializeField] private string[] randomStrings;
        [SerializeField] private string[] randomTitle;

        public RectTransform Rect => rect;
        
        /// <summary>
        /// Set while a rebuild coroutine is pending, so adding several messages in one frame leads
        /// to a single UpdateStack call.
        /// </summary>
        private bool _pushContentAtEndOfFrame;
        private readonly List<MessageReference> _messagelist = new List<MessageReference>();

        public void QueueUpdateStack()
        {
            if (!_pushContentAtEndOfFrame)
            {
                _pushContentAtEndOfFrame = true;
                StartCoroutine(RecreateAtEndOfFrame());
            }
        }

        /// <summary>
        /// The flag is cleared before UpdateStack runs, so any message added from then on queues a
        /// fresh rebuild.
        /// </summary>
        private IEnumerator RecreateAtEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            _pushContentAtEndOfFrame = false;
            stackHandler.UpdateStack(_messagelist);
        }

        public void Clear()
        {
            stackHandler.ClearAll();
            _messagelist.Clear();
        }

        private void OnEnable()
        {
            // The Add methods only queue while the object is active, so this catches messages that
            // arrived while it was disabled.
            if (_messagelist.Count > 0)
            {
                QueueUpdateStack();
            }
        }

        private void OnDisable()
        {
            // Disabling stops the pending coroutine, so allow the next enable to queue again.
            _pushContentAtEndOfFrame = false;
        }

        public void AddEventMessage(string title, string message, IChatFocusable focus = null)
        {
            _messagelist.Add(new EventMessageReference{Title = title, Event = message, Focus = focus});

            if (gameObject.activeInHierarchy)
            {
                QueueUpdateStack();
            }
        }
        
        public void AddChatMessage(string creatureName, Texture2D icon, string chatMessage, IChatFocusable focus = null)
        {
            _messagelist.Add(new ChatMessageReference{CreatureName = creatureName, ChatMessage = chatMessage, Icon = icon, Focus = focus});

            if (gameObject.activeInHierarchy)
            {
                QueueUpdateStack();
            }
        }

        /// <summary>
        /// The name stays empty when the sender has no player id, and becomes "&lt;unknown&gt;"
        /// when the id has no player info or that info has a null name.
        /// </summary>
        public void AddDiceResultMessage(DiceManager.DiceRollResultData diceResult, ClientGuid sender)
        {
            string name = "";
            if (BoardSessionManager.ClientsPlayerGuids.TryGetValue(sender, out PlayerGuid playerGuid))
            {
                if (CampaignSessionManager.PlayersInfo.TryGetValue(playerGuid, out PlayerInfo playerInfo))
                {
                    // The local client is shown as a green rich-text "YOU" instead of its own
                    // player name.
                    name = sender == LocalClient.Id ? "<color=green>YOU</color>" : playerInfo.Name ?? "<unknown>";
                }
                else
                {
                    name = "<unknown>";
                }
            }
            _messagelist.Add(new DiceResultsReference{PlayerName = name, RollResult = diceResult});
            if (gameObject.activeInHierarchy)
            {
                QueueUpdateStack();
            }
        }

        /// <summary>
        /// Base type for the list entries; the stack handler builds a row only for the three
        /// subclasses below.
        /// </summary>
        public abstract class MessageReference
        {
            public IChatFocusable Focus;
        }
        
        public class EventMessageReference : MessageReference
        {
            public string Title { get; set; }
            public string Event { get; set; }
        }

        public class ChatMessageReference : MessageReference
        {
            public string CreatureName { get; set; }
            public string ChatMessage { get; set; }
            public Texture2D Icon { get; set; }
        }

        public class DiceResultsReference : MessageReference
        {
            public string PlayerName { get; set; }
            public DiceManager.DiceRollResultData RollResult { get; set; }
        }

        public interface IChatFocusable
        {
            void Focus();
        }
    }
}
