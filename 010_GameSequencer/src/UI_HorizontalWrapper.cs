/*
 * Flows its active children left to right like wrapped text and starts a new row when the next
 * child would pass the container width. It then sets its own height to the rows' total and reports
 * its rect through OnTransformRectChange. LayoutUpdate also asks the parent's
 * IUIContainerLayoutUpdate to lay out, so size changes travel up the hierarchy.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

class UI_HorizontalWrapper : UIMonoBehaviour , IUIContainerLayoutUpdate
{
    [SerializeField] private float _widthSpace;
    [SerializeField] private float _heightSpace;
    
    [Serializable]
    private class RectEvent : UnityEvent<Rect>
    {
        
    }

    [SerializeField] private RectEvent OnTransformRectChange;

    public void LayoutUpdate()
    {
        UpdateLayout();
        UpdateContainer();
    }

    void UpdateLayout()
    {
        float width = Rect.sizeDelta.x;
        int lineCounter = 0;
        float heightSpace = 0;
        float heightCounter = 0;
        float xPos = 0;
        bool hadChildren = false;
        int childCount = 0;
        for (int i = 0; i < Rect.childCount; i++)
        {
            Transform child = Rect.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                hadChildren = true;
                RectTransform rt = child.GetComponent<RectTransform>();
                var pos = rt.anchoredPosition;
                var size = rt.sizeDelta;
                // new line or line wrap
                if ((xPos + size.x) > width)
                {
                    // With width 100, _widthSpace 10 and children 40 wide, x goes 0, then 50, and
                    // the third child wraps because 100 + 40 exceeds 100. A child wider than the
                    // container also wraps as the first item of a row and drops by _heightSpace
                    // alone.
                    lineCounter++;
                    heightCounter -= heightSpace + _heightSpace;
                    xPos = 0;
                    heightSpace = 0;
                }

                pos.x = xPos;
                pos.y = heightCounter;
                xPos += size.x + _widthSpace;
                // heightSpace keeps the tallest child seen in the current row and is reset on wrap.
                heightSpace = Mathf.Max(heightSpace, size.y);
                rt.anchoredPosition = pos;
                childCount += 1;
            }

        }

        if (hadChildren)
        {
            // Adds the last row's height, which the loop only counts on a wrap: rows 30 and 10
            // high with _heightSpace 5 give a height of 45.
            heightCounter -= heightSpace;
        }

        Rect.sizeDelta = new Vector2(Rect.sizeDelta.x, -heightCounter);
        OnTransformRectChange?.Invoke(Rect.rect);
    }

    void UpdateContainer()
    {
        IUIContainerLayoutUpdate containerLayoutUpdate = transform.parent.GetComponent<IUIContainerLayoutUpdate>();
        if (containerLayoutUpdate != null)
        {
            containerLayoutUpdate.LayoutUpdate();
        }
    }

    private void OnValidate()
    {
        UpdateLayout();
    }
}
