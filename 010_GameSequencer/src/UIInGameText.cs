/*
 * Places pooled text labels over world positions. HireText takes an item from a SpawnFactory,
 * wraps it in a HiredText and adds it to the update list. Every LateUpdate, each entry projects
 * its world point to the screen and advances its fade timer. The caller holds the HiredText and
 * ends it with Retire. Once Retired reads true, LateUpdate removes the entry and returns its item
 * to the pool through Cleanup.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class UIInGameText : MonoBehaviour
{
    [SerializeField]
    private UIIngameTextItem prefab;
    
    [SerializeField]
    private Transform poolTransform;
    [SerializeField]
    private Transform activeCanvasTransform;

    private SpawnFactory<UIIngameTextItem> _factory;

    readonly List<HiredText> _updateList = new List<HiredText>();
    void Awake()
    {
        _factory = new SpawnFactory<UIIngameTextItem>(prefab, activeCanvasTransform, 10, poolParent:poolTransform); 
    }

    public HiredText HireText(string text, float3  worldPos)
    {
        var obj = _factory.HireItem();
        HiredText hText = new HiredText(text, worldPos, obj);
        _updateList.Add(hText);
        return hText;
    }

    void LateUpdate()
    {
        for (int i = 0; i < _updateList.Count; i++)
        {
            if (_updateList[i].Retired)
            {
                _updateList[i].Cleanup();
                // Decrementing i after RemoveAt makes the loop revisit slot i, which now holds the
                // next entry, so that entry is not skipped.
                _updateList.RemoveAt(i);
                i--;
                continue;
            }
            
            _updateList[i].LateUpdate();
        }
    }

    public class HiredText
    {
        private readonly UIIngameTextItem _hiredText;
        private float3 _worldPosition;
        private bool _retire;
        private float _transitionTimer;

        public string Text
        {
            // The setter only forwards the text to the item; there is no getter.
            set => _hiredText.SetText(value);
        }

        /// <summary>
        /// True only after Retire was called and the timer has reached zero. While active, the
        /// timer is clamped at 0, so the first LateUpdate after Retire sees true and removes the
        /// entry before the timer can rise.
        /// </summary>
        public bool Retired => _retire && _transitionTimer < float.Epsilon;

        public HiredText(string text, float3 worldPos, UIIngameTextItem hiredText)
        {
            _hiredText = hiredText;
            Text = text;
            _worldPosition = worldPos;
            _hiredText.gameObject.SetActive(true);
        }

        public void Retire()
        {
            _retire = true;
        }

        public void SetWorldPosition(float3 worldPos)
        {
            _worldPosition = worldPos;
        }

        public void SetSprite(Sprite sprite)
        {
            _hiredText.SetSprite(sprite);
        }

        public void LateUpdate()
        {
            float2 screenPosition = RectTransformUtility.WorldToScreenPoint(CameraController.GetCamera(), _worldPosition);
            _hiredText.SetScreenPosition(screenPosition);
            // The timer rises at 3 per second while retiring and falls at 5 per second otherwise,
            // then is clamped to the range 0 to 1.
            _transitionTimer += _retire ? Time.deltaTime * 3f : -Time.deltaTime * 5f;
            _transitionTimer = Mathf.Clamp01(_transitionTimer);
        }

        public void Cleanup()
        {
            _hiredText.ForceReturnToFactory();
        }
    }
}
