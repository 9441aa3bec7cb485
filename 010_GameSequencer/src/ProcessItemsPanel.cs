/*
 * Tracks a queue of named work items and shows them as a window of at most ten pooled rows. A
 * caller adds an item with AddToProcessQueue, keeps the returned index, and moves that item
 * through FlagAsProcessing and FlagAsFinished. Each row holds the same ProcessObject and reads its
 * state every frame through CheckStatus. Update spawns rows in queue order, slides the top row out
 * once the sixth row is finished, stacks the rows vertically, and then polls them. ClearAll resets
 * the queue, the rows and both counters.
 */
using Bounce.TaleSpire.AssetManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProcessItemsPanel : MonoBehaviour
{
    /// <summary>
    /// The same instance is held by the queue and by the row showing it, so a state change made
    /// here reaches the row without any further call.
    /// </summary>
    public class ProcessObject
    {
        public string name;
        public State state;

        public enum State
        {
            Idle,
            Processing,
            Finished
        }
    }

    [SerializeField] private FactoryInspectorSetup<ProcessItemsPanelItem> itemFactory = new ();

    [SerializeField] private TextMeshProUGUI processingText;
    [SerializeField] private TextMeshProUGUI itemsProcessedText;
    [SerializeField] private string nameOfItemCollection = "Items";

    private readonly List<ProcessItemsPanelItem> _itemsInUse = new List<ProcessItemsPanelItem>();
    private readonly List<ProcessObject> _queueObjects = new List<ProcessObject>();

    /// <summary>
    /// _spawnedIndex is the next queue index that has no row yet, so every entry below it already
    /// has, or had, a row.
    /// </summary>
    private int _processingIndex = 0, _spawnedIndex = 0;

    public int ProcessingIndex
    {
        get => _processingIndex;
        private set => _processingIndex = value;
    }

    private void Awake()
    {
        // Ten pooled rows match the ten-row cap in FillVisual.
        itemFactory.Setup(10);
    }

    public void ClearAll()
    {
        _queueObjects.Clear();
        foreach (var item in _itemsInUse)
        {
            // Rows go back to the pool before the list is cleared, so none stays hired.
            item.ForceReturnToFactory();
        }
        _itemsInUse.Clear();
        _processingIndex = 0;
        _spawnedIndex = 0;

        UpdateProcessingItemNumber();
    }

    public void SetProgressText(string text)
    {
        processingText.SetText(text, true);
    }

    public int AddToProcessQueue(string text)
    {
        _queueObjects.Add(new ProcessObject(){ name = text, state = ProcessObject.State.Idle });

        // The index equals the list position because entries are only appended, and only ClearAll
        // removes them; after ClearAll, indexes start again from 0.
        return _queueObjects.Count - 1;
    }

    public void FlagAsProcessing(int index)
    {
        if (_queueObjects.Count > index)
        {
            // A Finished entry is never moved back to Processing.
            if (_queueObjects[index].state == ProcessObject.State.Finished)
                return;
            _queueObjects[index].state = ProcessObject.State.Processing;
        }
        else
        {
            Debug.LogWarning("Object didn't exist", this);
        }
    }

    public void FlagAsFinished(int index)
    {
        if (_queueObjects.Count > index)
        {
            // An entry can go straight from Idle to Finished; the counter text is refreshed even
            // when the index is out of range.
            _queueObjects[index].state = ProcessObject.State.Finished;
        }
        else
        {
            Debug.LogWarning("Object didn't exist", this);
        }

        UpdateProcessingItemNumber();
    }

    private void UpdateProcessingItemNumber()
    {
        var amountFinished = _queueObjects.Count(c => c.state == ProcessObject.State.Finished);
        // For example, with 3 of 8 entries finished and the default collection name, this shows
        // "Items (3/8)" with the name and brackets in grey.
        itemsProcessedText.text = $"<color=grey>{nameOfItemCollection} (</color>{amountFinished}/{_queueObjects.Count}<color=grey>)</color>";
    }

    private void Arrange()
    {
        for (int i = 0; i < _itemsInUse.Count; i++)
        {
            if (i == 0)
            {
                _itemsInUse[i].SetPosition(0f);
                continue;
            }

            // Each row sits directly below the one before it: a first row at 0 that is 30 high
            // puts the second at -30, and a 30-high second row puts the third at -60.
            _itemsInUse[i].SetPosition(_itemsInUse[i-1].RectT.anchoredPosition.y - _itemsInUse[i-1].RectT.rect.height);
        }
    }

    void Update()
    {
        FillVisual();

        if (ProcessingIndex >= 0)
        {
            for (int i = 0; i < _itemsInUse.Count; i++)
            {
                _itemsInUse[i].CheckStatus();
            }
        }
    }

    private void FillVisual()
    {
        // Once the sixth row is finished, the top row slides out. The IsRemoving check stops
        // Remove from being started on it again every frame, and the callback drops the row from
        // the list and returns it to the pool only when its tween ends.
        if (_itemsInUse.Count > 5 && _itemsInUse[5].IsFinished && !_itemsInUse[0].IsRemoving)
        {
            _itemsInUse[0].Remove(item =>
            {
                _itemsInUse.Remove(item);
                item.ForceReturnToFactory();
            });
        }

        // New rows are hired in queue order until ten are in use or every queued entry has a row.
        while (_itemsInUse.Count < 10 && _spawnedIndex < _queueObjects.Count)
        {
            var newItem = itemFactory.Hire(true);
            newItem.Setup(_queueObjects[_spawnedIndex], _spawnedIndex);
            _itemsInUse.Add(newItem);
            _spawnedIndex++;
        }

        // Rows are rearranged every frame so that a removing row's growing height offset moves the
        // rows below it as well.
        Arrange();
    }
}
