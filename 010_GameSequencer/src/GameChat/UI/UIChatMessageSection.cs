/*
 * Pooled container that holds up to Capacity chat rows and stacks them with the newest at y 0 and
 * older rows above it. AddContent lays out one new row, either at once or through a 0.4 s tween in
 * which the new row slides in from the right while the older rows rise. On every step it raises
 * OnHeightAnimationCompensation with the height still to be revealed, so the stack handler can
 * move the other sections in step. AddContentSilently collects rows without layout, and
 * FinalizeSilentAdd must then be called once to size and place them. The range indices record
 * which slice of the manager's message list the section covers, so it can be refilled after being
 * cleared.
 */
using System;
using System.Collections.Generic;
using Tweening;
using UnityEngine;

namespace GameChat.UI
{
    public class UIChatMessageSection : FactoryItemBehaviour
    {
        [SerializeField] private Canvas sectionCanvas;
        [SerializeField] private RectTransform rect;
        [SerializeField] private AnimationCurve slideIn;
        [SerializeField] private AnimationCurve slideUp;
        private List<UIChatMessage> _contentList = new List<UIChatMessage>();
        /// <summary>
        /// Highest and lowest message-list index this section covers; set by Setup and used to
        /// repopulate after ClearContent.
        /// </summary>
        private int _rangeIndexHigh;
        public const int Capacity = 20;
        private int _rangeIndexLow;
        /// <summary>
        /// Animation state: the part of the newest row's height revealed so far, the part not yet
        /// revealed, and the newest row's current horizontal offset.
        /// </summary>
        private float _latestHeight;
        private float _invertedLatestHeight;
        private float _latestSlide;
        /// <summary>
        /// The sum of the full row heights, not the animated ones, so the stack handler can place
        /// sections at their final size while a tween is still running.
        /// </summary>
        private float _intendedHeight;

        public event Action<float> OnHeightAnimationCompensation;

        public RectTransform Rect => rect;

        public bool HasContent => _contentList.Count > 0;

        public bool HasReachedCapacity => _contentList.Count >= Capacity;

        public int RangeIndexHigh => _rangeIndexHigh;

        public int RangeIndexLow => _rangeIndexLow;

        public float IntendedHeight => _intendedHeight;

        private Tween _transitionTween;

        public void Setup(int indexRangeHigh, int indexRangeLow)
        {
            _rangeIndexHigh = indexRangeHigh;
            _rangeIndexLow = indexRangeLow;
        }

        public void AddContent(UIChatMessage message, bool transition = true)
        {
            _contentList.Add(message);
            // The new row first sits one width to the right; the tween slides it back to x 0, and
            // the non-animated branch places it at x 0 right away.
            message.Rect.anchoredPosition = new Vector2(message.Rect.rect.width, 0);
            UpdateIntendedHeight();
            
            // Only one transition runs at a time, and a new message cancels the previous tween.
            _transitionTween?.Destroy();

            if (transition)
            {
                // The value runs from 0 to 1.1, past 1. The curves are therefore also read beyond
                // their end, and LerpUnclamped lets the result overshoot the full height and the
                // zero offset.
                _transitionTween = Tween.to(0f, 1.1f, 0.4f, Tween.EaseType.linear,(tween =>
                {
                    UIChatMessage latest = _contentList[_contentList.Count - 1];
                    float latestHeight = latest.Rect.sizeDelta.y;
                    float width = latest.Rect.rect.width;
                    
                    gameObject.SetActive(false);
                    int loop = 0;
                    _latestHeight = Mathf.LerpUnclamped(0, latestHeight, slideUp.Evaluate((float)tween.Value));
                    _latestSlide = Mathf.LerpUnclamped(width, 0, slideIn.Evaluate((float)tween.Value));
                    // Whatever is still hidden of the new row's height is passed out through the
                    // event, so the handler can lower the older sections by the same amount.
                    _invertedLatestHeight = latestHeight - _latestHeight;
                    float vertPos = 0;
                    
                    for (int i = _contentList.Count - 1; i >= 0; i--)
                    {
                        UIChatMessage temp = _contentList[i];
                        if (loop == 0)
                        {
                            temp.Rect.anchoredPosition = new Vector2(_latestSlide, 0);
                        }
                        else
                        {
                            // Older rows sit above the newest by the revealed part of its height,
                            // so they rise as it is revealed.
                            temp.Rect.anchoredPosition = new Vector2(0, vertPos + _latestHeight);
                            vertPos += temp.Rect.sizeDelta.y;
                        }

                        temp.gameObject.SetActive(true);
                        loop++;
                    }
                    OnHeightAnimationCompensation?.Invoke(_invertedLatestHeight);
                    gameObject.SetActive(true);
                }));
            }
            else
            {
                gameObject.SetActive(false);
                float vertPos = 0;
                for (int i = _contentList.Count - 1; i >= 0; i--)
                {
                    UIChatMessage temp = _contentList[i];
                    temp.Rect.anchoredPosition = new Vector2(0, vertPos);
                    vertPos += temp.Rect.sizeDelta.y;
                }
                // Zero offset tells the handler to stack the sections at their full heights with
                // no animation.
                OnHeightAnimationCompensation?.Invoke(0);
                gameObject.SetActive(true);
            }
            message.gameObject.SetActive(true);
        }

        /// <summary>
        /// No layout happens here; FinalizeSilentAdd must follow once all rows are added, or the
        /// rows stay unplaced and the section stays unsized.
        /// </summary>
        public void AddContentSilently(UIChatMessage message)
        {
            _contentList.Add(message);
        }

        /// <summary>
        /// Places every row once, stacked upward from y 0 in reverse list order, without a
        /// transition and without raising the compensation event.
        /// </summary>
        public void FinalizeSilentAdd()
        {
            UpdateIntendedHeight();
            gameObject.SetActive(false);
            float vertPos = 0;
            for (int i = _contentList.Count - 1; i >= 0; i--)
            {
                UIChatMessage temp = _contentList[i];
                temp.Rect.anchoredPosition = new Vector2(0, vertPos);
                vertPos += temp.Rect.sizeDelta.y;
                temp.gameObject.SetActive(true);
            }
            gameObject.SetActive(true);
            Rect.ForceUpdateRectTransforms();
        }
        protected override void OnReturnToFactory()
        {
            // Stops a running transition before the rows are released, so no tween step touches
            // returned rows.
            _transitionTween?.Destroy();
            _latestHeight = 0;
            _invertedLatestHeight = 0;
            _latestSlide = 0;
            ClearContent();
        }

        /// <summary>
        /// Returns all rows to their factories but keeps the section and its index range, so
        /// PopulateSectionWithExisting can fill it again later.
        /// </summary>
        public void ClearContent()
        {
            _transitionTween?.Destroy();
            for (int i = 0; i < _contentList.Count; i++)
            {
                _contentList[i].ForceReturnToFactory();
            }

            _contentList.Clear();
        }
        
        /// <summary>
        /// Sets the section's own height to the sum of its rows' heights; the width stays 0 in
        /// sizeDelta.
        /// </summary>
        private void UpdateIntendedHeight()
        {
            float height = 0;
            for (int i = 0; i < _contentList.Count; i++)
            {
                height += _contentList[i].Rect.sizeDelta.y;
            }
            _intendedHeight = height;
            Rect.sizeDelta = new Vector2(0, _intendedHeight);
        }
    }
}
