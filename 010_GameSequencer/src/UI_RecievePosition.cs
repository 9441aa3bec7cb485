/*
 * Copies or shifts this element's anchored position on the axes enabled by SetX and SetY.
 * SetPosition copies those axes from match's anchored position and does nothing while match is
 * unset. SetDelta instead adds the given vector, so (10,-5) with only SetY moves the element down
 * by 5.
 */
using UnityEngine;

public class UI_RecievePosition : UIMonoBehaviour
{
    [SerializeField] private bool SetX;
    [SerializeField] private bool SetY;
    [SerializeField] RectTransform match;
    public void SetPosition(Vector2 value)
    {
        if (match == null)
            return;

        Vector2 current = Rect.anchoredPosition;
        if (SetX)
        {
            current.x = match.anchoredPosition.x;
        }
        if (SetY)
        {
            current.y = match.anchoredPosition.y;
        }
        Rect.anchoredPosition = current;
    }

    public void SetDelta(Vector2 value)
    {
        Vector2 current = Rect.anchoredPosition;
        if (SetX)
        {
            current.x += value.x;
        }
        if (SetY)
        {
            current.y += value.y;
        }
        Rect.anchoredPosition = current;
    }
}
