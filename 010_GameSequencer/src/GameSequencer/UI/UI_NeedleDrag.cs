using UnityEngine;

namespace GameSequencer.UI
{
    /// <summary>
    /// The needle that marks the cutscene's current time on the lanes: SetTime moves it along x to
    /// the time's UI position, keeping its y.
    /// </summary>
    public class UI_NeedleDrag : UIMonoBehaviour
    {
        public void SetTime(float time)
        {
            Vector2 anchoredPosition = Rect.anchoredPosition;
            anchoredPosition.x = UI_GameSequencer.TimeIntoUIPos(time);
            Rect.anchoredPosition = anchoredPosition;
        }
    }
}
