/*
 * Campaign member panel. Whenever player info updates, it rebuilds a name-sorted list of
 * MemberItem records from CampaignSessionManager.PlayersInfo. It then refills the UIList with one
 * UI_CampaignPlayerItem per record and hides the loading icon. Rows send role changes through
 * SetPermission, which builds new PlayerRights and pushes them to the backend. The record's Role
 * is updated only on success.
 */
using Bounce.Unmanaged;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_CampaignPlayers : MonoBehaviour, UIContainerContent.IOnOpen
{
    [SerializeField]
    UIList _list;
    [SerializeField]
    GameObject _loadingIcon;
    
    List<MemberItem> _memberItems = new List<MemberItem>();

    /// <summary>
    /// Plain data record per member. Rows keep a reference to it, so SetPermission's success
    /// callback updates the Role that the row compares against.
    /// </summary>
    public class MemberItem
    {
        public enum Roles
        {
            PLAYER,
            GM,
            OWNER,
            BANNED
        }

        public string Name;
        public Roles Role;
        public PlayerGuid UserGuid;
        public PlayerRights PlayerRights;
    }
    
    public void Awake()
    {
        CampaignSessionManager.OnPlayerInfoUpdated -= PopulateMembers;
        // Unsubscribing first stops a repeated Awake from adding a second handler.
        CampaignSessionManager.OnPlayerInfoUpdated += PopulateMembers;

        PopulateMembers();
    }

    public void OnDestroy()
    {
        CampaignSessionManager.OnPlayerInfoUpdated -= PopulateMembers;
    }

    public void OnOpen() { }

    void PopulateMembers()
    {
        // Without a session instance, the records and the list are left untouched and the loading
        // icon is not hidden.
        if (!CampaignSessionManager.HasInstance)
        {
            return;
        }

        _memberItems.Clear();

        foreach (var (playerGuid, playerInfo) in CampaignSessionManager.PlayersInfo)
        {
            PlayerGuid Guid = playerGuid;
            PlayerInfo Info = playerInfo;
            PlayerRights Rights = Info.Rights;
            // Role comes from rights: without play rights the member is BANNED whatever their GM
            // right; otherwise GM if CanGm, else PLAYER. OWNER is never produced here.
            MemberItem.Roles currentRole = Rights.CanPlay
                ? Rights.CanGm ? MemberItem.Roles.GM : MemberItem.Roles.PLAYER
                : MemberItem.Roles.BANNED;

            Debug.Log($"UI for {playerInfo.Name}");

            _memberItems.Add(new MemberItem
            {
                Name = Info.Name,
                Role = currentRole,
                UserGuid = Guid,
                PlayerRights = Rights
            });
        }

        // Records are sorted by name using string.CompareTo, which compares by culture.
        _memberItems.Sort((MemberItem x, MemberItem y) => { return x.Name.CompareTo(y.Name); });

        UpdateVisualList();
    }

    public void SetPermission(MemberItem member, MemberItem.Roles value)
    {
        // Example: GM sets isGm true and keeps canPlay true; BANNED keeps isGm false and sets
        // canPlay false. IsOwner is carried over unchanged, and isGm fills three of the five
        // PlayerRights arguments.
        bool isGm = false;
        bool canPlay = true;

        switch (value)
        {
            case MemberItem.Roles.PLAYER:
                isGm = false;
                break;
            case MemberItem.Roles.GM:
                isGm = true;
                break;
            case MemberItem.Roles.OWNER:
                isGm = true;
                break;
            case MemberItem.Roles.BANNED:
                canPlay = false;
                break;
        }

        var newPlayerRightsValue = new PlayerRights(
            member.PlayerRights.IsOwner,
            isGm,
            isGm,
            canPlay,
            isGm
        );

        CampaignSessionManager.PushPlayerRightsToBackend(member.UserGuid, newPlayerRightsValue, 
            () =>
            {
                member.Role = value;
                GUIManager.DisplayInfoText($"Set new Role for {member.Name}", 2.5f);
            }, 
            reason =>
            {
                GUIManager.DisplayInfoText($"Failed to set Role for {member.Name}", 2.5f);
            });
    }

    void UpdateVisualList()
    {
        _list.ClearList();

        for (int i = 0; i < _memberItems.Count; i++)
        {
            // Each entry from the UIList is cast with as, so an entry of another type comes back
            // null.
            var item = _list.AddToList() as UI_CampaignPlayerItem;
            item.SetupAndActivate(this, _memberItems[i]);
        }

        _list.gameObject.SetActive(true);
        _loadingIcon.SetActive(false);
    }

    public void SummonPlayers()
    {
        PartyManager.SummonAllOnlinePlayersToThisBoard();
    }
}
