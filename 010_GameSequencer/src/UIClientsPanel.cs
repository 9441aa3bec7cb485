/*
 * Keeps a grid of client portraits in step with the board's client list, with one pooled portrait
 * per shown client, keyed by ClientGuid. A client list change or a campaign change triggers a full
 * reconcile. Portraits for clients that should no longer show go back to the pool, the rest are
 * refreshed, and then each current client to show gets a portrait created or updated. A
 * selected-creature change updates only that client's portrait, and a party GM change moves the
 * checkmark among the portraits under this transform.
 */
using Bounce.Unmanaged;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIClientsPanel : MonoBehaviour
{
    [SerializeField]
    private UIClientPortrait _prefab;

    [SerializeField]
    private Transform _portraitsPool;

    [SerializeField]
    private LayoutGroup _gridLayout;

    /// <summary>
    /// Hired portraits are parented to this transform, which is the parent that
    /// SetPortraitAsPartyGmUiOnly scans.
    /// </summary>
    private SpawnFactory<UIClientPortrait> _factory;

    /// <summary>
    /// Reused on every reconcile, because the dictionary cannot be changed while it is being
    /// enumerated.
    /// </summary>
    private readonly List<ClientGuid> _toRemove = new List<ClientGuid>(8);
    private readonly Dictionary<ClientGuid, UIClientPortrait> _existingPortraits = new Dictionary<ClientGuid, UIClientPortrait>();

    private void Awake()
    {
        _factory = new SpawnFactory<UIClientPortrait>(_prefab, transform: transform, initialPoolSize: 6, performWarmUp: true, poolParent: _portraitsPool);
    }

    private void Start()
    {
        // The list handlers are added in OnEnable, which also runs again after every OnDisable.
        PartyManager.OnPartyGmSet -= OnPartyGmSet;
        // Subscribed only in Start, so this handler stays attached across OnDisable.
        PartyManager.OnPartyGmSet += OnPartyGmSet;

        // The list is rebuilt once more 0.02 s after Start, in addition to the rebuild in
        // OnEnable.
        Invoke(nameof(UpdateList), 0.02f);
    }

    private void OnEnable()
    {
        // Removing first keeps exactly one subscription each.
        BoardSessionManager.OnClientListChange -= OnClientListChange;
        BoardSessionManager.OnClientListChange += OnClientListChange;

        BoardSessionManager.OnClientSelectedCreatureChange -= OnClientSelectedCreatureChange;
        BoardSessionManager.OnClientSelectedCreatureChange += OnClientSelectedCreatureChange;

        CampaignSessionManager.OnCampaignUniquesChanged -= OnClientListChange;
        CampaignSessionManager.OnCampaignUniquesChanged += OnClientListChange;

        UpdateList();
    }

    private void OnDisable()
    {
        BoardSessionManager.OnClientListChange -= OnClientListChange;
        BoardSessionManager.OnClientSelectedCreatureChange -= OnClientSelectedCreatureChange;
        CampaignSessionManager.OnCampaignUniquesChanged -= OnClientListChange;
    }

    private void UpdateList()
    {
        OnClientListChange();
    }

    private void OnClientSelectedCreatureChange(ClientGuid clientId, CreatureGuid creatureId)
    {
        if (_existingPortraits.TryGetValue(clientId, out var portrait))
        {
            portrait.UpdateAvatarAndCreatureName(creatureId);
        }
    }

    private bool ShouldShow(ClientGuid clientId, bool assumeClientStillPresent = false)
    {
        var clientsPlayerGuids = BoardSessionManager.ClientsPlayerGuids;

        // A client shows if it is in the board's client list, or is assumed present, and either
        // the local client is in GM mode or the client is not the local one. So in player mode
        // your own portrait is hidden, and in GM mode it is shown.
        return (assumeClientStillPresent || clientsPlayerGuids.ContainsKey(clientId)) && (LocalClient.IsInGmMode || clientId != LocalClient.Id);

    }

    private void OnClientListChange()
    {
        // The grid gets a top padding of 76 outside GM mode and 0 in GM mode.
        _gridLayout.padding.top = LocalClient.IsInGmMode ? 0 : 76;

        _toRemove.Clear();
        foreach (var existingPortrait in _existingPortraits)
        {
            if (ShouldShow(existingPortrait.Key))
            {
                existingPortrait.Value.UpdateAvatarAndCreatureName();
                continue;
            }

            _toRemove.Add(existingPortrait.Key);
            // Returning the portrait to the pool here is fine, because entries leave the
            // dictionary only after the loop.
            existingPortrait.Value.ForceReturnToFactory();
        }

        for (var i = 0; i < _toRemove.Count; ++i)
        {
            _existingPortraits.Remove(_toRemove[i]);
        }

        // Only the first count entries of the buffer are read.
        var currentSetOfClients = BoardSessionManager.ClientsPlayerGuids.GetBuffer(out var count);
        for (var i = 0; i < count; ++i)
        {
            var pair = currentSetOfClients[i];
            // The pair comes from the current list, so presence is assumed and only the
            // local-client rule is checked.
            if (ShouldShow(pair.Item1, true))
            {
                OnPlayerChange(pair);
            }
        }
    }

    private void OnPlayerChange((ClientGuid, PlayerGuid) pair)
    {
        var (clientId, playerId) = pair;
        if (!_existingPortraits.TryGetValue(clientId, out var item))
        {
            item = _factory.HireItem();
            _existingPortraits.Add(clientId, item);
        }
        item.SetIds(clientId, playerId);

        // The checkmark is set again from PartyManager.PartyGm on every refresh.
        item.SetPartyGmCheckmark(clientId == PartyManager.PartyGm);
    }

    public void OnPartyGmSet(ClientGuid newPartyGm)
    {
        // If the new party GM has no portrait here, no checkmark changes.
        if (_existingPortraits.TryGetValue(newPartyGm, out var gmPortraitButton))
        {
            SetPortraitAsPartyGmUiOnly(transform, gmPortraitButton);
        }
    }

    public static void SetPortraitAsPartyGmUiOnly(Transform parent, UIClientPortrait newPartyGm)
    {
        var existingCount = parent.childCount;
        for (var i = 0; i < existingCount; ++i)
        {
            if (parent.GetChild(i).GetComponent<UIClientPortrait>() is { } portrait)
            {
                // Only the matching portrait is checked; every other portrait under the parent is
                // cleared.
                portrait.SetPartyGmCheckmark(portrait == newPartyGm);
            }
        }
    }
}
