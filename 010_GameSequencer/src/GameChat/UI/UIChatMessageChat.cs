using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameChat.UI
{
    /// <summary>
    /// UI Chat Message used for chat messages
    /// </summary>
    public class UIChatMessageChat : UIChatMessage, IPointerClickHandler
    {
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private TextMeshProUGUI titleText;
        [SerializeField]
        private Image backgroundImage;

        /// <summary>
        /// Taken from the reference at setup so a click can focus the speaker. When it is null,
        /// clicks do nothing.
        /// </summary>
        private UIChatMessageManager.IChatFocusable _focusable;
        
        protected override void OnSetup(UIChatMessageManager.MessageReference reference)
        {
            _focusable = reference.Focus;
            
            Rect.SetParent(parent);
            
            //Update the size to be more adapted and wider
            var size = Rect.sizeDelta;
            // Only the width follows the parent, and the height is set later by UpdateHeight.
            size.x = parent.sizeDelta.x;
            Rect.sizeDelta = size;
            
            //Update the text positions after changing the rect size to get an updated size
            Rect.ForceUpdateRectTransforms();
            
            // Other reference types stop here, keeping the parent width and their prefab height.
            if (reference is not UIChatMessageManager.ChatMessageReference reference1)
                return;
            
            titleText.text = reference1.CreatureName;
            // These forced mesh updates make preferredHeight reflect the new text before
            // UpdateHeight reads it.
            titleText.ForceMeshUpdate(true, true);
            
            text.text = reference1.ChatMessage;
            text.ForceMeshUpdate(true, true);
            
            UpdateHeight();
        }
        
        public override void UpdateHeight()
        {
            //First update the heights according to the texts
            float height = 30; //size of the top box
            // The height is 30 + text height + 10, so a text with a preferred height of 52 gives
            // 92.
            height += text.preferredHeight;
            height += 10; //extra 10 padding at the bottom

            var size = Rect.sizeDelta;
            size.y = height;
            Rect.sizeDelta = size;
            
            //Update the text positions after changing the rect
            Rect.ForceUpdateRectTransforms();
        }

        /// <summary>
        /// Runs in the editor when serialized values change, keeping the height in step with the
        /// text.
        /// </summary>
        private void OnValidate()
        {
            titleText.ForceMeshUpdate(true, true);
            text.ForceMeshUpdate(true, true);
            UpdateHeight();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _focusable?.Focus();
        }
    }
}
