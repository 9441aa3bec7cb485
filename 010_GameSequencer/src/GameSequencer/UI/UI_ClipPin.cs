/*
 * Lets a pin inside a sequence clip be dragged horizontally or right-clicked, and sends the final
 * x position or a delete or seek request back to the owning clip. A channel of -1 marks a
 * clip-level pin; any other value means the pin stands for a key on that channel.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameSequencer.UI
{
    public class UI_ClipPin : FactoryItemBehaviour,
        IBeginDragHandler,
        IEndDragHandler,
        IDragHandler,
        IPointerClickHandler
    {
        private int          _index   = -1;
        private int          _channel = -1;
        private UI_SequenceClip _clip;
        
        public void Setup(UI_SequenceClip clip, float xPos, int index, int channel = -1)
        {
            _clip    = clip;
            _index   = index;
            _channel = channel;
            
            var rect = GetComponent<RectTransform>();
            var anchoredPosition = new Vector2(xPos, 0f);
            rect.anchoredPosition = anchoredPosition;
        }
        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            var pos = GetComponent<RectTransform>().anchoredPosition;
            // Only the release position is reported; during the drag the pin moves on screen and
            // the clip's data is untouched.
            if (_channel == -1)
            {
                _clip.SetNewPinPos(_index,pos.x);
            }
            else
            {
                _clip.SetNewChannelPos(_index,_channel, pos.x);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            var rect = GetComponent<RectTransform>();
            var pos  = rect.anchoredPosition;
            pos.x   += eventData.delta.x;
            rect.anchoredPosition = pos;
        }

        protected override void OnReturnToFactory()
        {
            _clip    = null;
            _channel = -1;
            _index   = -1;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_clip == null)
                return;
            
            // Left clicks do nothing; a right click with left Shift held deletes the pin,
            // otherwise it seeks to the pin's time.
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                if (Input.GetKey(KeyCode.LeftShift))
                    _clip.DeletePin(_channel, _index);
                else
                    _clip.GoToPinTime(this);
            }
        }
    }
}
