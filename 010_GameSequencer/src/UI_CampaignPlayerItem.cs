/*
 * One row in the campaign member list, showing a name and a role dropdown whose options and
 * interactivity depend on whether the member is the owner. Dropdown changes are mapped through
 * _choices to a role and passed to the owning UI_CampaignPlayers panel. Removal asks for
 * confirmation before calling CampaignSessionManager. References are cleared when the row returns
 * to its pool.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class UI_CampaignPlayerItem : UIListItem
{
    [SerializeField]
    TextMeshProUGUI _userName;
    [SerializeField]
    TMP_Dropdown _dropdown;
    [SerializeField]
    GameObject _dropdownArrow;
    [SerializeField]
    GameObject _ownerTab;
    [SerializeField]
    GameObject _removeFromCampaignButton;

    UI_CampaignPlayers _ownerPanel;
    UI_CampaignPlayers.MemberItem _member;
    PlayerGuid _memberGUID;

    /// <summary>
    /// Maps dropdown indices to roles: 0 is PLAYER, 1 is GM and 2 is BANNED, in the same order as
    /// _normalOptions.
    /// </summary>
    static readonly UI_CampaignPlayers.MemberItem.Roles[] _choices = new[]
    {
        UI_CampaignPlayers.MemberItem.Roles.PLAYER,
        UI_CampaignPlayers.MemberItem.Roles.GM,
        UI_CampaignPlayers.MemberItem.Roles.BANNED
    };

    private static List<TMP_Dropdown.OptionData> _ownerOptions = new()
    {
        new TMP_Dropdown.OptionData("Owner"),
    };

    private static List<TMP_Dropdown.OptionData> _normalOptions = new()
    {
        new TMP_Dropdown.OptionData("Player"),
        new TMP_Dropdown.OptionData("GM"),
        new TMP_Dropdown.OptionData("Banned")
    };

    public void SetupAndActivate(UI_CampaignPlayers owner, UI_CampaignPlayers.MemberItem member)
    {
        _ownerPanel = owner;
        _member = member;

        bool isOwner = member.PlayerRights.IsOwner;

        _removeFromCampaignButton.SetActive(!isOwner);
        _dropdownArrow.SetActive(!isOwner);
        _dropdown.interactable = !isOwner;
        // The owner gets a single "Owner" entry. Both option lists are static and shared by every
        // row.
        _dropdown.options = isOwner ? _ownerOptions : _normalOptions;

        if (member.Role != UI_CampaignPlayers.MemberItem.Roles.OWNER)
        {
            _ownerTab.SetActive(false);
            _dropdown.gameObject.SetActive(true);
            _dropdown.value = (int)member.Role;
        }
        else
        {
            _dropdown.gameObject.SetActive(false);
            _ownerTab.SetActive(true);
        }

        _userName.text = member.Name;
        _memberGUID = member.UserGuid;
    }

    protected override void OnReturnToFactory()
    {
        _memberGUID = default;
        _member = null;

        _ownerPanel = null;

        base.OnReturnToFactory();
    }

    public void OnDropDownChange(int value)
    {
        // Owner rows ignore dropdown events. An out-of-range index, or choosing the member's
        // current role, also skips the backend push.
        if (_member.PlayerRights.IsOwner) return;

        int length = _choices.Length;
        if (value >= 0 && value < length)
        {
            var role = _choices[value];

            if (role != _member.Role)
            {
                _ownerPanel.SetPermission(_member, role);
            }
        }
    }

    public void RemovePlayer()
    {
        // The GUID is copied to a local before the dialog opens. This keeps the Yes callback
        // working after the row has returned to its pool and _member has been nulled.
        var userGuid = _member.UserGuid;
        SystemMessage.SendSystemMessage("Remove Player", 
            $"Remove {_member.Name} from the campaign?", "Yes", 
            () =>
            {
                CampaignSessionManager.RemovePlayer(userGuid);
            }, 
            "No", null);
    }
}
