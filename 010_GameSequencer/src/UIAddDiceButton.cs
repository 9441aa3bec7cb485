/*
 * Each instance is a dice button that keeps a count for one resource name. Left mouse adds one
 * die, right mouse removes one, and the new count is sent through m_SendDiceData. A static list
 * holds one count object per instance and caps the total across all buttons at 40. A DiceManager
 * clear event resets every button to zero, and hovering enlarges the dice image.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A serializable UnityEvent, so listeners can be bound in the Inspector. It passes the resource
/// name, the new count and a third int that PointerDown always sets to -1.
/// </summary>
[System.Serializable]
public class DiceData : UnityEvent<string, int, int> {}

[RequireComponent(typeof(EventTrigger))]
public class UIAddDiceButton : MonoBehaviour
{
    public DiceData m_SendDiceData;

    [SerializeField]
    private TextMeshProUGUI _numberedText;

    [SerializeField]
    private RawImage _diceImage;

    [SerializeField]
    private string _resourceName;

    private bool _hover;

    private CurrentCount _count;

    private EventTrigger _trigger;

    private class CurrentCount
    {
        public string ResourceName;

        public int Count;

        public CurrentCount(string resourceName)
        {
            ResourceName = resourceName;
        }
    }

    /// <summary>
    /// Shared by every button so CurrentTotal can enforce the limit across all of them. Entries are
    /// removed by reference in OnDestroy.
    /// </summary>
    private static readonly List<CurrentCount> _currentCounts = new List<CurrentCount>();

    private void Awake()
    {
        _trigger = GetComponent<EventTrigger>();

        EventTrigger.Entry entryOnPointerEnter = new EventTrigger.Entry();
        entryOnPointerEnter.eventID = EventTriggerType.PointerEnter;
        entryOnPointerEnter.callback.AddListener(data => { OnHover((PointerEventData)data); });

        _trigger.triggers.Add(entryOnPointerEnter);

        EventTrigger.Entry entryOnPointerExit = new EventTrigger.Entry();
        entryOnPointerExit.eventID = EventTriggerType.PointerExit;
        entryOnPointerExit.callback.AddListener(data => { OnExitHover((PointerEventData)data); });

        _trigger.triggers.Add(entryOnPointerExit);
        _count = new CurrentCount(_resourceName);

        // Drops any earlier entry with the same resource name so that name is counted only once.
        // The newest button's entry wins.
        _currentCounts.RemoveAll(cc => cc.ResourceName == _resourceName);
        _currentCounts.Add(_count);
    }

    private void Start()
    {
        // Paired with the unsubscribe in OnDestroy.
        PhotonSimpleSingletonBehaviour<DiceManager>.Instance.OnClearDiceButtons += ClearButton;
    }

    private void OnDestroy()
    {
        _currentCounts.Remove(_count);

        // HasInstance is checked first, so teardown does not read Instance after the manager is
        // gone.
        if (PhotonSimpleSingletonBehaviour<DiceManager>.HasInstance)
        {
            PhotonSimpleSingletonBehaviour<DiceManager>.Instance.OnClearDiceButtons -= ClearButton;
        }
    }

    private void ClearButton()
    {
        SetNumber(0);
    }

    void SetNumber(int number)
    {
        _count.Count = number;
        // A zero count shows no number, so only non-zero counts display a badge.
        if (_count.Count == 0)
        {
            _numberedText.text = "";
        }
        else
        {
            _numberedText.text = _count.Count.ToString();
        }
    }

    void OnHover(PointerEventData data)
    {
        _hover = true;
    }

    void OnExitHover(PointerEventData data)
    {
        _hover = false;
    }

    void Update()
    {
        if (_hover)
        {
            // Scale is set every frame: 1.3 while hovered, otherwise reset to one.
            float scale = 1.3f;
            _diceImage.rectTransform.localScale = new Vector3(scale, scale, scale);
        }
        else
        {
            _diceImage.rectTransform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Reads which mouse button is held rather than the event's button. Left adds one only while
    /// the total is below 40: a total of 39 becomes 40, and at 40 nothing changes. Right subtracts
    /// one but never goes below zero. If neither button is held, the unchanged count is still sent.
    /// data.Use marks the event as used.
    /// </summary>
    public void PointerDown(BaseEventData data)
    {
        int counts = _count.Count;
        if (Input.GetMouseButton((int)PointerEventData.InputButton.Left))
        {
            if (CurrentTotal() < 40)
            {
                counts += 1;
            }
        }
        else if (Input.GetMouseButton((int)PointerEventData.InputButton.Right))
        {
            counts -= 1;
            counts = Mathf.Max(0, counts);
        }

        SetNumber(counts);

        if (m_SendDiceData != null)
        {
            m_SendDiceData.Invoke(_resourceName, counts, -1);
        }
        data.Use();
    }

    /// <summary>
    /// Sums the counts of all live buttons, including this one.
    /// </summary>
    private static int CurrentTotal()
    {
        int sum = 0;

        for (int i = 0; i < _currentCounts.Count; i++)
        {
            sum += _currentCounts[i].Count;
        }

        return sum;
    }
}
