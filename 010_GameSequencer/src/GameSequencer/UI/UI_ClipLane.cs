/*
 * Holds the clip widgets of one lane as children and forwards expand and refresh requests to them.
 */
using UnityEngine;

namespace GameSequencer.UI
{
    public class UI_ClipLane : FactoryItemBehaviour
    {
        private RectTransform _rectTransform;
        
        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }
        public void Expand(bool value)
        {
            for (int i = 0; i < _rectTransform.childCount; i++)
            {
                var child = _rectTransform.GetChild(i).GetComponent<UI_SequenceClip>();
                if (child != null)
                    child.TryExpand();
            }
        }
        public void AddClipUI(UI_SequenceClip clip)
        {
            clip.transform.SetParent(transform,false);
        }

        public void UpdateAllClips()
        {
            // GetComponentsInChildren without arguments finds active clips at any depth, while
            // Expand only looks at direct children.
            var clips = GetComponentsInChildren<UI_SequenceClip>();

            for (int i = 0; i < clips.Length; i++)
            {
                clips[i].ForceClipUpdate();
            }
        }
    }
}
