/*
 * Lets the user scrub the sequencer's time by pressing or dragging on a pad. Each event converts
 * the pointer's screen position to a local point in this rect. It then subtracts the offset
 * transform's anchored x and passes the resulting UI position through UIposIntoTime to ScrubTime.
 * Example: a local x of 250 with an offset of 50 gives a UI position of 200.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameSequencer.UI
{
    public class UI_NeedlePad : UIMonoBehaviour, IPointerDownHandler, IDragHandler
    {
        [SerializeField] private RectTransform offsetTransform;
        [SerializeField] private UI_GameSequencer ui;

        public void OnPointerDown(PointerEventData eventData)
        {
            // A null camera matches a screen-space overlay canvas. If the conversion fails, the
            // event is ignored.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(Rect, eventData.position, null, out Vector2 localPoint))
            {
                ui.ScrubTime(UI_GameSequencer.UIposIntoTime(localPoint.x - offsetTransform.anchoredPosition.x));
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(Rect, eventData.position, null, out Vector2 localPoint))
            {
                ui.ScrubTime(UI_GameSequencer.UIposIntoTime(localPoint.x - offsetTransform.anchoredPosition.x));
            }
        }
    }
}
