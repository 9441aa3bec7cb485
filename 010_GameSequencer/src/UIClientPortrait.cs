/*
 * A pooled portrait for one connected client, showing the player's name, the creature that client
 * last selected, and party GM controls. SetId or SetIds resolves client to player to player info
 * through the session managers' dictionaries, then fills in the labels and the avatar.
 * UpdateAvatarAndCreatureName can be run again on its own when the selection changes. The creature
 * whose icon is shown is remembered, so FocusCreature can aim the camera at it. Selection toggling
 * only works when CanBeSelected is set.
 */
using Bounce.Unmanaged;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIClientPortrait : FactoryItemBehaviour
{
    public ClientGuid ClientId { get; private set; }

    [SerializeField]
    private TextMeshProUGUI _txtUserName;

    [SerializeField]
    private TextMeshProUGUI _txtCreatureName;

    [SerializeField]
    private Image _highLightRingImage;

    [SerializeField]
    private Image _playerAvatar;

    [SerializeField]
    private Image _creatureAvatar;

    [SerializeField]
    private Color _highLightRingNormalColor;

    [SerializeField]
    private Color _highLightRingColor;

    [SerializeField]
    private UIEventMessage _uiEventMessage;

    [SerializeField]
    private GameObject _partyGmSlot;

    [SerializeField]
    private GameObject _partyGmCheckmark;

    [SerializeField]
    private bool _showGmSlot = true;

    public bool CanBeSelected = false;

    public bool ShowGM = false;

    public bool Selected { get { return _selected; } }
    private bool _selected = false;
    /// <summary>
    /// Set only while a creature icon is shown; otherwise it is default, which FocusCreature treats
    /// as nothing to look at.
    /// </summary>
    private CreatureGuid _avatarCreatureId;

    void OnEnable()
    {
        // A pooled portrait is reused, so its selection is cleared and the ring is reset
        // instantly, with a duration of 0.
        if (CanBeSelected)
        {
            _selected = false;
            _highLightRingImage.CrossFadeColor(_highLightRingNormalColor, 0, true, false);
        }
    }

    public void SetId(ClientGuid clientId)
    {
        var boardSession = BoardSessionManager.ClientsPlayerGuids;
        // If the client has no player entry, nothing changes and the portrait is not activated.
        if (boardSession.TryGetValue(clientId, out var playerId))
        {
            SetIds(clientId, playerId);
        }
    }

    public void SetIds(ClientGuid clientId, PlayerGuid playerId)
    {
        // ClientId must be set before the avatar update, because that update looks up the last
        // selected creature and the mode by ClientId.
        ClientId = clientId;

        var campaignSession = CampaignSessionManager.PlayersInfo;
        if (campaignSession.TryGetValue(playerId, out var playerInfo))
        {
            // The GM slot shows only when the inspector allows it, the player has GM rights, and
            // more than one client can GM; with a single GM-capable client it stays hidden.
            _partyGmSlot.SetActive(_showGmSlot && playerInfo.Rights.CanGm && BoardSessionManager.NumberOfClientsThatCanGm > 1);
            _txtUserName.text = clientId == LocalClient.Id ? "<color=green>YOU</color>" : playerInfo.Name ?? "<unknown>";
        }
        else
        {
            _txtUserName.text = "<unknown>";
            _partyGmSlot.SetActive(false);
        }

        UpdateAvatarAndCreatureName();
        // The portrait is activated last, so it appears only once it is filled in.
        this.gameObject.SetActive(true);
    }

    public void UpdateAvatarAndCreatureName()
    {
        UpdateAvatarAndCreatureName(BoardSessionManager.GetLastSelectedCreatureGuid(ClientId));
    }

    public void UpdateAvatarAndCreatureName(CreatureGuid selectedCreatureId)
    {
        // Without a board, the labels and avatar keep whatever they showed before.
        if (BoardSessionManager.Board == null)
        {
            return;
        }

        var hasCharacter = false;

        // isGm describes the portrait's client, not the local one.
        var isGm = BoardSessionManager.ClientsModes.TryGetValue(ClientId, out var mode) && mode == ClientMode.GameMaster;
        if (CreatureManager.TryGetCreatureData(selectedCreatureId, out var data))
        {
            // Because && binds tighter than ||, a local GM sees any creature; otherwise the
            // creature is named only if the portrait's client is not a GM and the creature is not
            // explicitly hidden. For example, a local player looking at another player's hidden
            // creature sees "Player".
            if (LocalClient.IsInGmMode || !isGm && (!data.ExplicitlyHidden))
            {
                hasCharacter = true;
                _txtCreatureName.text = CreatureManager.AliasOrAssetName(in data);
            }
            else
            {
                _txtCreatureName.text = "Player";
            }
        }
        else
        {
            _txtCreatureName.text = "Player";
        }

        if (hasCharacter)
        {
            var icon = CreatureManager.GetIconForCreature(selectedCreatureId);
            // If the creature has no icon, its name is still shown but the player avatar is used.
            if (icon != null)
            {
                _avatarCreatureId = selectedCreatureId;
                _creatureAvatar.sprite = icon;
                _creatureAvatar.gameObject.SetActive(true);
                _playerAvatar.gameObject.SetActive(false);
            }
            else
            {
                _avatarCreatureId = default;
                _creatureAvatar.sprite = null;
                _creatureAvatar.gameObject.SetActive(false);
                _playerAvatar.gameObject.SetActive(true);
            }
        }
        else
        {
            _avatarCreatureId = default;
            _creatureAvatar.sprite = null;
            _creatureAvatar.gameObject.SetActive(false);
            _playerAvatar.gameObject.SetActive(true);
        }
        
        // For a GM client, "Game Master" replaces any creature name, while the avatar stays as
        // chosen above.
        if (isGm)
        {
            _txtCreatureName.text = "Game Master";
        }
    }

    public void ToggleSelection()
    {
        if (!CanBeSelected)
        {
            return;
        }

        _selected = !_selected;
        if (_selected)
        {
            // The fade takes 0.1 s and ignores time scale.
            _highLightRingImage.CrossFadeColor(_highLightRingColor, 0.1f, true, false);
        }
        else
        {
            _highLightRingImage.CrossFadeColor(_highLightRingNormalColor, 0.1f, true, false);
        }
    }

    public void OnPartyGmToggle()
    {
        // The checkmark is not changed here; SetPartyGmCheckmark sets it.
        PartyManager.SetClientAsPartyGm(ClientId);
    }

    public void SetPartyGmCheckmark(bool state)
    {
        _partyGmCheckmark.SetActive(state);
    }

    private void Update()
    {
        _uiEventMessage.UpdateStatus();
    }

    public void FocusCreature()
    {
        if (_avatarCreatureId != default)
        {
            CameraController.LookAtCreature(_avatarCreatureId);
        }
    }
}
