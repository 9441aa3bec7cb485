using System.Collections.Generic;
using Tweening;
using UnityEngine;

public class UIGroupTagStrip : MonoBehaviour
{
    [SerializeField] private RectTransform rect;
    [SerializeField] private UI_AssetBrowser browser;
    [SerializeField] private FactoryInspectorSetup<UIGroupTagItem> itemFactory;
    [SerializeField] private RectTransform gridParent;

    private readonly List<UIGroupTagItem> _activeItems = new List<UIGroupTagItem>();

    private float totalWidthOfTags = 0f;
    private Tween _gotoTween;

    private const float Padding = 6f;

    private void Awake()
    {
        itemFactory.Setup(10);
    }

    public void AddTag(string tagName, RectTransform libraryPositionRef)
    {
        UIGroupTagItem item = itemFactory.Hire(false);
        item.Rect.anchoredPosition = new Vector2(0f, 0f);

        item.Setup(tagName, libraryPositionRef, OnItemClickCallback);
        _activeItems.Add(item);
        item.gameObject.SetActive(true);

        // Kept roughly in step here so LateUpdate sees the overflow before its next recount.
        totalWidthOfTags += item.Width + Padding;
    }

    private void OnItemClickCallback(UIGroupTagItem obj)
    {
        browser.HighLightGroup(obj.GroupTagName);

        GoToLocation(obj.TargetPosition);
    }

    public void GoToLocation(float location)
    {
        float start = gridParent.anchoredPosition.x;
        // Ends any running scroll first so two tweens don't fight over gridParent.
        _gotoTween?.Destroy();

        float totalWidth = gridParent.rect.width;
        Rect r2 = rect.rect;
        // When the whole grid already fits inside the strip there is nothing to scroll.
        if (totalWidth < r2.width)
        {
            return;
        }

        // Puts the target about 30% in from the left edge, clamped so the grid never scrolls past
        // its start or beyond its end less an 8 px margin.
        float endT = Mathf.Clamp(location - r2.width * 0.3f, 0f, totalWidth - r2.width - 8f);

        // The grid is moved to a negative x, because scrolling right shifts the content left.
        _gotoTween = Tween.to(start, -endT, 0.4f, Tween.EaseType.easeOutCubic, delegate (Tween tween)
        {
            gridParent.anchoredPosition = new Vector2((float)tween.Value, 0f);
        }, null, 0f, false, 0);
    }

    public void Clear()
    {
        for (int i = 0; i < _activeItems.Count; i++)
        {
            _activeItems[i].ForceReturnToFactory();
        }

        _activeItems.Clear();
        totalWidthOfTags = 0f;
    }

    private void LateUpdate()
    {
        float startOffset = gridParent.anchoredPosition.x;
        float containerWidth = gridParent.rect.width;

        float offsetMin = 0f;
        float offsetMax = rect.rect.width;

        // When the tags are wider than the strip, the visible window is stretched by the overflow,
        // weighted by how far the grid has scrolled (t from 0 to 1), so the first and last tags
        // can still count as on screen.
        if (totalWidthOfTags + Padding * 10f > offsetMax)
        {
            float widthDiff = Mathf.Abs((totalWidthOfTags + Padding * 10f) - offsetMax);

            float t = Mathf.Clamp01(Mathf.InverseLerp(0f, containerWidth - offsetMax, Mathf.Abs(startOffset * 2f)));

            offsetMin -= widthDiff * t;
            offsetMax += widthDiff * (1f - t);
        }


        // The width total is rebuilt on every pass from the live item widths.
        totalWidthOfTags = 0f;

        for (int i = 0; i < _activeItems.Count; i++)
        {
            UIGroupTagItem item = _activeItems[i];
            float localPos = item.TargetPosition + startOffset;
            if (localPos < offsetMin || localPos > offsetMax)
            {
                item.OffScreen();
            }
            else
            {
                item.OnScreen();
            }
            totalWidthOfTags += item.Width + Padding;

            // The forward pass stops each tag overlapping its left neighbour; the backward pass
            // then pins tags against the right edge. When both cannot hold, the backward pass
            // wins.
            if (i == 0)
            {
                localPos = Mathf.Max(localPos, offsetMin + Padding);
            }
            else
            {
                localPos = Mathf.Max(localPos, _activeItems[i - 1].Rect.anchoredPosition.x + _activeItems[i - 1].Rect.sizeDelta.x + Padding);
            }

            item.Rect.anchoredPosition = new Vector2(localPos, 0f);
        }

        for (int i = _activeItems.Count - 1; i >= 0; i--)
        {
            UIGroupTagItem item = _activeItems[i];
            float localPos = item.Rect.anchoredPosition.x;
            if (i == _activeItems.Count - 1)
            {
                localPos = Mathf.Min(localPos, offsetMax - item.Width - Padding);
            }
            else
            {
                localPos = Mathf.Min(localPos, _activeItems[i + 1].Rect.anchoredPosition.x - item.Width - Padding);
            }

            item.Rect.anchoredPosition = new Vector2(localPos, 0f);
        }
    }
}
