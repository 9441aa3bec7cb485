/*
 * A pooled portrait for a campaign player rather than a client. It shows the player's name and the
 * name of a creature selected by one of the player's clients, or "Game Master" if any of the
 * player's clients is in GM mode. Selection toggling works the same way as on the client portrait
 * and only when CanBeSelected is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Bounce.Unmanaged;
using System;

public class UIPlayerPortaits : FactoryItemBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _txtUserName;
    [SerializeField]
    private TextMeshProUGUI _txtCharacterName;
    [SerializeField]
    private Image _highLightRingImage;
    [SerializeField]
    private Color _highLightRingNormalColor;
    [SerializeField]
    private Color _highLightRingColor;
    [SerializeField]
    private UIEventMessage _uiEventMessage;

    public bool CanBeSelected = false;
    public bool ShowGM = false;

    public bool Selected { get { return _selected; } }
    private bool _selected = false;

    public PlayerGuid PlayerGuid {
        get; private set;
    }

    void OnEnable()
    {
        if (CanBeSelected)
        {
            _highLightRingImage.CrossFadeColor(_highLightRingNormalColor, 0, true, false);
            _selected = false;
        }
    }

    public void SetPlayerID(PlayerGuid playerGuid)
    {
        PlayerGuid = playerGuid;
        if (CampaignSessionManager.PlayersInfo.TryGetValue(playerGuid, out var playerInfo))
        {
            // The local player is labelled "YOU" in green, and a null name shows "<unknown>".
            _txtUserName.text = playerGuid == LocalPlayer.Id ? "<color=green>YOU</color>" : playerInfo.Name ?? "<unknown>";
        }
        else
        {
            _txtUserName.text = "<unknown>";
        }

        ClientGuid clientGuid = ClientGuid.Empty;
        var boardSession = BoardSessionManager.PlayersClientsGuids;
        // A player can have several clients, so they are sorted by Value to make the choice
        // stable. The first client in ascending order that has a selected creature wins: with
        // clients 3 and 7 where only 7 has one, 7 is used; if both do, 3 is used.
        if (boardSession.TryGetValue(playerGuid, out var listClientGuid) && listClientGuid.Count > 0 )
        {
            var sortedClientGuids = listClientGuid.ToArray();
            Array.Sort(sortedClientGuids, (x, y) => x.Value.CompareTo(y.Value));

            // If no client has a selected creature, Array.Find returns default(ClientGuid).
            clientGuid = Array.Find(sortedClientGuids, x => BoardSessionManager.GetLastSelectedCreatureGuid(x) != default);
        }

        if(clientGuid == ClientGuid.Empty) 
        { 
            // "Character*" is shown when no client was found, including when the player has no
            // clients on the board.
            _txtCharacterName.text = "Character*"; 
        }
        else 
        {
            var creatureGuid = BoardSessionManager.GetLastSelectedCreatureGuid(clientGuid);
            // A creature that can no longer be found shows "Unknown Creature".
            _txtCharacterName.text = CreatureManager.TryGetCreatureData(creatureGuid, out var characterInfo) ? CreatureManager.AliasOrAssetName(in characterInfo) : "Unknown Creature";
        }

        // GM mode on any of the player's clients overrides the character name.
        var isGm = CampaignSessionManager.AreAnyOfPlayersClientsInGmMode(playerGuid);
        if(isGm)
        {
            _txtCharacterName.text = "Game Master";
        }

        this.gameObject.SetActive(true);
    }

    public void ToggleSelection()
    {
        if (!CanBeSelected)
        {
            return;
        }

        _selected = !_selected;
        if(_selected)
        {
            _highLightRingImage.CrossFadeColor(_highLightRingColor, 0.1f, true, false);
        }
        else
        {
            _highLightRingImage.CrossFadeColor(_highLightRingNormalColor, 0.1f, true, false);
        }
    }

    private void Update()
    {
        // The null-conditional allows a portrait without an event message.
        _uiEventMessage?.UpdateStatus();
    }
}
