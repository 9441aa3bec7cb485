/*
 * Drives the turn-order UI. A normal panel shows a window of portraits around the current
 * creature, and a GM edit panel's portraits mirror the edit queue. Init subscribes to play-mode,
 * rights and initiative events, removing each handler first so it can be called again. OnDestroy
 * unsubscribes, and OnEnable replays the current queues and turn. Portraits come from two spawn
 * factories and are tracked in lists so they can be returned on rebuild. Edits are sent back as
 * the sibling order of the edit portraits.
 */
using System;
using System.Collections.Generic;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using UnityEngine;

public class UI_InitativeManager : MonoBehaviour, IInit
{
    [SerializeField] private UI_InitativePortraitItem _prefab;
    [SerializeField] private UI_InitativePortraitItem _edtitPrefab;
    [SerializeField] private Transform _itemParent;
    [SerializeField] private GameObject _editButton;
    [SerializeField] private GameObject _editPanel;
    [SerializeField] private GameObject _waitingOnLineup;
    [SerializeField] private Transform _editPanelHolderParent;
    [SerializeField] private GameObject _normalPanel;
    [SerializeField] private Transform _normalItemParent;
    [SerializeField] private Transform _normalItemHolderParent;
    [SerializeField] private Transform _endOwnTurnButton;

    /// <summary>
    /// Edit items are hired under the edit holder and reparented to _itemParent while in use;
    /// normal items are placed under _normalItemParent.
    /// </summary>
    private SpawnFactory<UI_InitativePortraitItem> _editFactory;
    private SpawnFactory<UI_InitativePortraitItem> _normalFactory;

    private List<UI_InitativePortraitItem> _editInUse = new List<UI_InitativePortraitItem>();
    private List<UI_InitativePortraitItem> _inUse = new List<UI_InitativePortraitItem>();

    private void Awake()
    {
        _editFactory = new SpawnFactory<UI_InitativePortraitItem>(_edtitPrefab, _editPanelHolderParent);
        _normalFactory = new SpawnFactory<UI_InitativePortraitItem>(_prefab, _normalItemHolderParent);
    }

    public void Init()
    {
        PlayMode.OnStateChange -= OnPlayModeStateChange;
        PlayMode.OnStateChange += OnPlayModeStateChange;
        LocalPlayer.OnRightsUpdated -= OnLocalRightsChange;
        LocalPlayer.OnRightsUpdated += OnLocalRightsChange;
        InitiativeManager.OnTurnQueueEditUpdate -= OnTurnQueueEditUpdate;
        InitiativeManager.OnTurnQueueEditUpdate += OnTurnQueueEditUpdate;
        InitiativeManager.OnTurnQueueUpdate -= OnTurnQueueUpdate;
        InitiativeManager.OnTurnQueueUpdate += OnTurnQueueUpdate;
        InitiativeManager.OnTurnSwitch -= OnTurnSwitch;
        InitiativeManager.OnTurnSwitch += OnTurnSwitch;
    }

    private void OnDestroy()
    {
        PlayMode.OnStateChange -= OnPlayModeStateChange;
        LocalPlayer.OnRightsUpdated -= OnLocalRightsChange;
        InitiativeManager.OnTurnQueueEditUpdate -= OnTurnQueueEditUpdate;
        InitiativeManager.OnTurnQueueUpdate -= OnTurnQueueUpdate;
        InitiativeManager.OnTurnSwitch -= OnTurnSwitch;
    }

    private void OnEnable()
    {
        // Replays the current state, so a panel enabled after events were raised still shows the
        // current queue and turn.
        OnTurnQueueEditUpdate(InitiativeManager.TurnQueueEditList);
        OnTurnQueueUpdate(InitiativeManager.TurnQueueList);
        OnTurnSwitch(InitiativeManager.CurrentTurnCreatureId);
    }

    public void OnLocalRightsChange()
    {
        // A local player missing from the session info is treated like a non-GM: the edit button
        // is hidden and the edit panel closes.
        if (CampaignSessionManager.PlayersInfo.TryGetValue(LocalPlayer.Id, out var localPlayer))
        {
            if (localPlayer.Rights.CanGm)
            {
                _editButton.SetActive(true);
            }
            else
            {
                _editButton.SetActive(false);
                OpenEdit(false);
            }
        }
        else
        {
            _editButton.SetActive(false);
            OpenEdit(false);
        }
        UpdateIfWaitingOnLineMessageIsVisible();
    }

    private void OnPlayModeStateChange(PlayMode.State state)
    {
        if (state.Is<PlayMode.TurnBased>())
        {
            // Show UI 
            gameObject.SetActive(true);
            OpenEdit(false);
            // Entering turn-based mode opens the normal view. Here the edit button follows GM mode
            // rather than rights.
            _editButton.SetActive(LocalClient.IsInGmMode);
            UpdateIfWaitingOnLineMessageIsVisible();
        }
        else
        {
            // Leaving turn-based mode switches away from the queue edit tool if it is active; the
            // panel is not hidden here.
            if (SingletonBehaviour<BoardToolManager>.Instance.IsCurrentTool<TurnQueueEditBoardTool>())
            {
                SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<DefaultBoardTool>(BoardToolManager.Type.Normal);
            }
        }
    }

    private void UpdateIfWaitingOnLineMessageIsVisible()
    {
        // The message is shown only to non-GM clients when no portraits are displayed, which
        // includes queues too short to show.
        _waitingOnLineup.SetActive(!LocalClient.IsInGmMode && _inUse.Count == 0);
    }

    public void OpenEdit(bool value)
    {
        _editPanel.SetActive(value);
        _normalPanel.SetActive(!value);
    }

    public void ApplyEdit()
    {
        OpenEdit(false);
        SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<DefaultBoardTool>(BoardToolManager.Type.Normal);

        // The synced queue is read from the edit portraits' current child order, so dragged
        // reorders are what get sent.
        InitiativeManager.Instance.SyncQueueList(GetCreatureListFromEditParent());
    }

    private CreatureGuid[] GetCreatureListFromEditParent()
    {
        // Every child of _itemParent must carry a portrait item or the lookup throws. The array
        // follows sibling order.
        var items = new CreatureGuid[_itemParent.childCount];
        for (var i = 0; i < _itemParent.childCount; i++)
        {
            var item = _itemParent.GetChild(i).GetComponent<UI_InitativePortraitItem>();
            var child = item.CreatureId;
            items[i] = child;
        }

        return items;
    }

    private void OnTurnQueueUpdate(IReadOnlyList<CreatureGuid> list)
    {
        // Every displayed portrait is returned before the rebuild, so the window is rebuilt from
        // scratch on each update.
        while (_inUse.Count > 0)
        {
            _inUse[0].ForceReturnToFactory();
            _inUse.RemoveAt(0);
        }

        // Queues with fewer than two creatures, or without the current creature, show no
        // portraits.
        if (list.Count < 2) return;
        var index = list.IndexOf(InitiativeManager.CurrentTurnCreatureId);
        if (index != -1)
        {
            // Shows seven portraits: three before the current creature, the current one and three
            // after, wrapping around the queue. With 4 creatures and index 0, the indices are
            // 1,2,3,0,1,2,3, and the first three are drawn at 0.4 alpha. Short queues repeat
            // creatures, and every copy of the current one gets the 1.4 scale.
            for (var i = 0; i < 7; i++)
            {
                var c = Mod(i - 3 + index, list.Count);
                var item = _normalFactory.HireItem();
                _inUse.Add(item);
                item.Setup(list[c], c == index ? 1.4f : 1f, i < 3 ? .4f : 1f);
                item.transform.SetParent(_normalItemParent);
                item.transform.SetAsLastSibling();
                item.gameObject.SetActive(true);
            }
        }

        UpdateIfWaitingOnLineMessageIsVisible();
    }

    private int Mod(int a, int b)
    {
        // Non-negative remainder: Mod(-3, 4) is 1, where % alone gives -3.
        return (a % b + b) % b;
    }

    private void OnTurnSwitch(CreatureGuid creatureId)
    {
        if (LocalPlayer.HasControlOfCreature(creatureId) && !LocalClient.IsInGmMode) SystemMessage.DisplayInfoText("Your turn");
        // The end-turn button appears only for non-GM players who control the creature whose turn
        // it is.
        _endOwnTurnButton.gameObject.SetActive(LocalPlayer.HasControlOfCreature(creatureId) && !LocalPlayer.Rights.CanGm);
        OnTurnQueueUpdate(InitiativeManager.TurnQueueList);
    }

    public void SwitchCreature(int offset)
    {
        var list = InitiativeManager.TurnQueueList;
        if (list.Count > 0)
        {
            // A current creature missing from the queue counts as index 0. An offset of 1 then
            // moves to index 1 modulo the count.
            var index = Mathf.Max(list.IndexOf(InitiativeManager.CurrentTurnCreatureId), 0);
            var newIndex = Mod(index + offset, list.Count);
            InitiativeManager.Instance.SetCurrentCreature(list[newIndex]);
        }
        else
        {
            // An empty queue sets the current creature to the default id.
            InitiativeManager.Instance.SetCurrentCreature(default);
        }
    }

    public void EndOwnTurn()
    {
        SwitchCreature(1);
    }

    private void OnTurnQueueEditUpdate(IReadOnlyList<CreatureGuid> list)
    {
        // Existing portraits are reused by creature id and new ones are hired. Each is then moved
        // to its queue position by sibling index.
        for (var i = 0; i < list.Count; i++)
        {
            var creature = list[i];
            var ui = _editInUse.Find(x => x.CreatureId == creature);

            if (ui == null)
            {
                ui = _editFactory.HireItem();
                ui.Setup(creature);
                ui.transform.SetParent(_itemParent);
                _editInUse.Add(ui);
            }

            ui.gameObject.SetActive(true);
            ui.transform.SetSiblingIndex(i);
        }

        // Portraits whose creature left the queue are unparented before being returned, so they
        // drop out of _itemParent's children.
        _editInUse.RemoveAll(x =>
        {
            var remove = list.IndexOf(x.CreatureId) == -1;
            if (remove)
            {
                x.transform.SetParent(null);
                x.ForceReturnToFactory();
            }

            return remove;
        });
    }

    public void OnDragEnd()
    {
        // Dragging in the edit panel publishes the new child order as the edit queue.
        InitiativeManager.SetEditQueue(GetCreatureListFromEditParent());
    }

    private bool HasLineupChanged(CreatureGuid[] potentiallyChangedLineup)
    {
        var editLineup = InitiativeManager.TurnQueueEditList;
        var changedLineupLength = potentiallyChangedLineup.Length;
        // Returns true on a length difference or any mismatch at a position, so the same creatures
        // in another order count as changed.
        if (InitiativeManager.TurnQueueEditList.Count == changedLineupLength)
        {
            for (var i = 0; i < changedLineupLength; i++)
            {
                if (editLineup[i] != potentiallyChangedLineup[i])
                    return true;
            }

            return false;
        }

        return true;
    }

    public void EditQueue()
    {
        OpenEdit(true);
        // Opens the edit view and switches to the queue edit tool. ApplyEdit reverses both before
        // syncing.
        SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<TurnQueueEditBoardTool>(BoardToolManager.Type.Normal);
    }
}
