/*
 * Turns the manager's message list into scrolling rows grouped in sections of
 * UIChatMessageSection.Capacity messages. UpdateStack appends rows for messages not yet shown to
 * the newest section and hires a new section whenever the current one is full. On the first fill
 * it skips to the latest messages only. As the user scrolls, OnScrollChange adds sections for
 * older indices above the top one. CheckNeedForLoadingAndUnloading fills sections that come near
 * the view, clears rows from sections that leave it, and releases empty sections far above. The
 * newest two sections are never touched by that check. UpdateStackPositions stacks the sections
 * from the newest upward and sets the content height, and it runs whenever the active section
 * raises its compensation event.
 */
using System.Collections.Generic;
using Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace GameChat.UI
{
    public class UIMessageStackHandler : MonoBehaviour
    {
        [SerializeField, Header("Prefab References")] private FactoryInspectorSetup<UIChatMessageSection> sectionFactory;
        [SerializeField] private FactoryInspectorSetup<UIChatMessageEvent> chatEventFactory;
        [SerializeField] private FactoryInspectorSetup<UIChatMessageRollResult> chatDiceResultFactory;
        [SerializeField] private FactoryInspectorSetup<UIChatMessageChat> chatMessageFactory;
        [SerializeField] private UIChatMessageSharedPool sharedPool;
        [SerializeField] private RectTransform rect;
        [SerializeField] private Button btnGoToBottom;
        private List<UIChatMessageSection> _activeSectionsList = new List<UIChatMessageSection>();
        /// <summary>
        /// Next index in the manager's list to build a row for; after UpdateStack it equals the
        /// list's count.
        /// </summary>
        private int _latestMessageIndex;
        private int _topMessageShownIndex;
        /// <summary>
        /// On the first fill, only about this many newest messages are built;
        /// older ones load while scrolling up.
        /// </summary>
        private int _showAmount = 22;

        /// <summary>
        /// The content counts as at the bottom while its y offset is above -30.
        /// </summary>
        private bool IsAtBottom => rect.anchoredPosition.y > -30;

        /// <summary>
        /// The section that receives newly added messages; it is the only one subscribed to the
        /// height compensation event.
        /// </summary>
        private UIChatMessageSection _activeSection;
        private List<UIChatMessageManager.MessageReference> _listReference;
        /// <summary>
        /// Throttle for OnScrollChange; it is lowered by Time.deltaTime on each call, not on each
        /// frame.
        /// </summary>
        private float delayTimer = 0.2f;

        public RectTransform Rect => rect;

        public void UpdateStack(List<UIChatMessageManager.MessageReference> list)
        {
            _listReference = list;
            if (list.Count == 0) return;

            // Without sections yet, only the newest messages are built. With 100 messages the
            // start is max(0, 100 - 1 - 22) = 77, so indices 77 to 99 get rows.
            int startIndex = _activeSectionsList.Count > 0
                ? _latestMessageIndex
                : Mathf.Max(_latestMessageIndex, list.Count - 1 - _showAmount);
            for (int i = startIndex; i < list.Count; i++)
            {
                _latestMessageIndex = i;
                if (_activeSection == null || _activeSection.HasReachedCapacity)
                {
                    if (_activeSection != null)
                    {
                        _activeSection.OnHeightAnimationCompensation -= ActiveSectionOnOnHeightAnimationCompensation;
                    }
                    UIChatMessageSection section = sectionFactory.Hire(false);
                    section.OnHeightAnimationCompensation += ActiveSectionOnOnHeightAnimationCompensation;
                    section.Rect.anchoredPosition = Vector2.zero;
                    section.gameObject.SetActive(true);

                    if (_activeSectionsList.Count > 0)
                    {
                        // The next section continues where the previous one ends. For example,
                        // after a section covering 77 to 96, the next one covers 97 to 116.
                        section.Setup(_activeSection.RangeIndexHigh + UIChatMessageSection.Capacity,
                            _activeSection.RangeIndexHigh + 1);
                    }
                    else
                    {
                        // The first section starts at the first built index, for example 77 to 96.
                        section.Setup(_latestMessageIndex + UIChatMessageSection.Capacity - 1, _latestMessageIndex);
                    }

                    _activeSection = section;
                    _activeSectionsList.Add(_activeSection);
                }


                UIChatMessage message = HireMessage(_listReference[_latestMessageIndex], _activeSection.Rect);
                _activeSection.AddContent(message, IsAtBottom);
                // Away from the bottom, new rows are added without the slide-in transition, and
                // the content is moved down by the new row's height to keep the visible rows in
                // place.
                if (!IsAtBottom)
                {
                    var pos = Rect.anchoredPosition;
                    pos.y -= message.Rect.sizeDelta.y;
                    Rect.anchoredPosition = pos;
                }
                _latestMessageIndex++;
            }
            CheckNeedForLoadingAndUnloading(rect.anchoredPosition.y);
        }
        
        public void OnScrollChange(float position)
        {
            // Work runs only after the timer drops below zero; the timer is lowered at the end of
            // every call, and the button update runs on every call.
            if (delayTimer < 0)
            {
                if (_activeSectionsList.Count > 0 && !IsAtBottom)
                {
                    // Older sections are only added once the list holds more than 20 messages.
                    if (_listReference != null && _listReference.Count > 20)
                    {
                        var last = _activeSectionsList[0];
                        float loc = last.Rect.anchoredPosition.y;
                        // Triggers once the scroll offset passes the negated y of the topmost
                        // section, that is, when that section's position is reached.
                        if (Rect.anchoredPosition.y < -loc)
                        {
                            UIChatMessageSection section = sectionFactory.Hire(false);
                            section.Rect.anchoredPosition = Vector2.zero;
                            section.gameObject.SetActive(true);

                            _activeSectionsList.Insert(0, section);
                            // The new section covers the 20 indices just below the old top. For
                            // example, when the top starts at 77, the new one covers 57 to 76; a
                            // negative low is clamped to 0 when it is filled.
                            int high = last.RangeIndexLow - 1;
                            int low = high - UIChatMessageSection.Capacity + 1;
                            section.Setup(high, low);
                            PopulateSectionWithExisting(section);
                            UpdateStackPositions(0);
                            
                            delayTimer = 0.1f;
                        }
                    }
                }
                CheckNeedForLoadingAndUnloading(position);
            }

            delayTimer -= Time.deltaTime;
            btnGoToBottom.gameObject.SetActive(!IsAtBottom);
        }
        private Tween _goToLatestTween;

        /// <summary>
        /// Tweens the content to y 0 over 0.5 s and calls OnScrollChange on each step, so loading,
        /// unloading and the go-to-bottom button follow the motion. A second call replaces a
        /// running tween.
        /// </summary>
        public void GoToLatest()
        {
            _goToLatestTween?.Destroy();
            _goToLatestTween = Tween.to(rect.anchoredPosition.y, 0f, 0.5f, Tween.EaseType.easeOutCubic,
                (t) =>
                {
                    float value = (float)t.Value;
                    SetPosition(value);
                    OnScrollChange(value);
                });
        }

        private UIChatMessage HireMessage(UIChatMessageManager.MessageReference messageRef, RectTransform parent)
        {
            if (messageRef is UIChatMessageManager.EventMessageReference eventRef)
            {
                UIChatMessageEvent chatEvent = chatEventFactory.Hire(false);
                chatEvent.Setup(eventRef, parent, sharedPool);
                return chatEvent;
            }
            if (messageRef is UIChatMessageManager.DiceResultsReference diceRef)
            {
                UIChatMessageRollResult dice = chatDiceResultFactory.Hire(false);
                dice.Setup(diceRef, parent, sharedPool);
                return dice;
            }
            if (messageRef is UIChatMessageManager.ChatMessageReference chatRef)
            {
                UIChatMessageChat chat = chatMessageFactory.Hire(false);
                chat.Setup(chatRef, parent, sharedPool);
                return chat;
            }

            // A reference of any other type gets no row.
            return null;
        }

        private void SetPosition(float position)
        {
            Vector2 pos = rect.anchoredPosition;
            pos.y = position;
            rect.anchoredPosition = pos;
        }

        /// <summary>
        /// Each section other than the newest two is filled when it is in range, cleared when it is
        /// out of range, and returned to its factory and dropped once it is both empty and above
        /// the range. The index is stepped back after a removal so that the next section is not
        /// skipped.
        /// </summary>
        private void CheckNeedForLoadingAndUnloading(float location)
        {
            for (int i = 0; i < _activeSectionsList.Count; i++)
            {
                UIChatMessageSection section = _activeSectionsList[i];
                if (!IsSectionBottomSections(section))
                {
                    if (CheckIfSectionIsInFrame(section, location, out bool above))
                    {
                        if (!section.HasContent)
                        {
                            PopulateSectionWithExisting(section);
                        }
                    }
                    else if (section.HasContent)
                    {
                        section.ClearContent();
                    }
                    else if (above)
                    {
                        // Destroy
                        section.ForceReturnToFactory();
                        _activeSectionsList.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        private bool CheckIfSectionIsInFrame(UIChatMessageSection section, float scrollLocation, out bool above)
        {
            above = false;
            float diff = section.Rect.anchoredPosition.y;
            float height = section.IntendedHeight;
            var frameHeight = rect.parent.GetComponent<RectTransform>();
            // In range means that scroll plus section y lies above -(height + 100) and below twice
            // the parent's height. For example, with a parent 500 high, a section at y 1200 and
            // scroll 0 gives 1200, which is out of range and, being over 1100, above.
            if (scrollLocation + diff > -(height + 100))
            {
                if (scrollLocation + diff < frameHeight.rect.height * 2)
                {
                    return true;
                }
            }

            if (scrollLocation + diff > frameHeight.rect.height * 2 + 100)
            {
                above = true;
            }

            return false;
        }

        private void PopulateSectionWithExisting(UIChatMessageSection section)
        {
            if (!section.HasContent)
            {
                // Fills the section from its stored index range with the low end clamped at 0; a
                // section that already has rows is left alone.
                for (int i = Mathf.Max(section.RangeIndexLow, 0); i <= section.RangeIndexHigh ; i++)
                {
                    UIChatMessage message = HireMessage(_listReference[i], section.Rect);
                    section.AddContentSilently(message);
                }
                section.FinalizeSilentAdd();
            }
        }

        private void ActiveSectionOnOnHeightAnimationCompensation(float offset)
        {
            UpdateStackPositions(offset);
        }

        /// <summary>
        /// Sections are laid from the last (newest) at y 0 upward by their full intended heights.
        /// Every section except the newest is shifted down by the offset, and the content height
        /// becomes the total of all section heights.
        /// </summary>
        private void UpdateStackPositions(float offset)
        {
            float vertPos = 0;
            for (int i = _activeSectionsList.Count - 1; i >= 0; i--)
            {
                UIChatMessageSection section = _activeSectionsList[i];
                section.Rect.anchoredPosition =
                    new Vector2(0, i < _activeSectionsList.Count - 1 ? vertPos - offset : vertPos);
                vertPos += section.IntendedHeight;
            }

            Rect.sizeDelta = new Vector2(0, vertPos);
        }

        /// <summary>
        /// True for the last two sections in the list, the ones exempt from loading and unloading.
        /// </summary>
        private bool IsSectionBottomSections(UIChatMessageSection section)
        {
            if (section == _activeSectionsList[_activeSectionsList.Count - 1] ||
                section == _activeSectionsList[_activeSectionsList.Count - 2])
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns every section, which releases its rows, and resets the indices and references,
        /// so the next UpdateStack starts again with a fresh first fill.
        /// </summary>
        public void ClearAll()
        {
            for (int i = 0; i < _activeSectionsList.Count; i++)
            {
                _activeSectionsList[i].ForceReturnToFactory();
            }

            _activeSectionsList.Clear();
            _latestMessageIndex = 0;
            _topMessageShownIndex = 0;
            _listReference = null;
            _activeSection = null;
        }
    }
}
