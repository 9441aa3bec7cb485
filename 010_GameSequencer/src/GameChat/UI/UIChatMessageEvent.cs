/*
 * Shows one titled event entry in the chat feed, with a body placed directly under its title, and
 * forwards clicks to an optional focus target. OnSetup fills both texts and then calls
 * UpdateHeight, which sizes the row from the rendered text so the section stacking it can use its
 * height.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameChat.UI
{
    public class UIChatMessageEvent : UIChatMessage, IPointerClickHandler
    {
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private TextMeshProUGUI titleText;
        
        private UIChatMessageManager.IChatFocusable _focusable;
        
        protected override void OnSetup(UIChatMessageManager.MessageReference reference)
        {
            // Kept so that OnPointerClick can reach the target later; it stays null when the
            // message was added without one.
            _focusable = reference.Focus;
            
            // The width is copied from the parent before the text is set, so the text meshes
            // rebuilt below are laid out at the final width.
            Rect.SetParent(parent);
            Vector2 size = Rect.sizeDelta;
            size.x = parent.sizeDelta.x;
            Rect.sizeDelta = size;
            Rect.ForceUpdateRectTransforms();
            
            UIChatMessageManager.EventMessageReference eventMessageReference = (reference as UIChatMessageManager.EventMessageReference);
            if (eventMessageReference != null)
            {
                titleText.text = eventMessageReference.Title;
                // ForceMeshUpdate rebuilds the text now, so the preferredHeight values read by
                // UpdateHeight match the new strings and not the previous ones.
                titleText.ForceMeshUpdate(true, true);
                text.text = eventMessageReference.Event;
                text.ForceMeshUpdate(true, true);
                UpdateHeight();
            }
        }

        /// <summary>
        /// For example, a title of preferred height 24 and a body of 60 put the body at y -24 and
        /// make the row 84 tall.
        /// </summary>
        public override void UpdateHeight()
        {
            float height = titleText.preferredHeight;
            Vector2 pos = text.rectTransform.anchoredPosition;
            pos.y = -height;
            text.rectTransform.anchoredPosition = pos;
            height += text.preferredHeight;
            Vector2 size = Rect.sizeDelta;
            size.y = height;
            Rect.sizeDelta = size;
            Rect.ForceUpdateRectTransforms();
        }

        private void OnValidate()
        {
            titleText.ForceMeshUpdate(true, true);
            text.ForceMeshUpdate(true, true);
            UpdateHeight();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Does nothing when no focus target was given.
            _focusable?.Focus();
        }
    }
}
