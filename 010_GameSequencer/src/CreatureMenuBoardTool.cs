/*
 * Builds a radial map menu for one creature, chosen by SetCreature, and opens it above that
 * creature when Begin runs. Begin also subscribes to line-of-sight updates. In GM mode
 * OnLineOfSightUpdated rents eye icons over other creatures the selected one can see, and
 * CallUpdate keeps those icons shown and active each frame. Callbacks passed to AddMenuItem
 * receive a MapMenu and fill it with items, and item callbacks act on _selectedCreature through
 * CreatureManager. SetCreature must come before Begin, since Begin dereferences _selectedCreature.
 * End unsubscribes, force-closes every menu and clears the selection.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreatureMenuBoardTool : MenuBoardTool
{
    /// <summary>
    /// Emotes listed in the Emotes branch; the count also picks the menu style in EmoteMenuStyle
    /// and AttackMenuStyle.
    /// </summary>
    [SerializeField] private List<ActionTimeline> _emotes = new List<ActionTimeline>();

    /// <summary>
    /// Status emotes, shown as toggle items reflecting the creature's current persistent emote
    /// state.
    /// </summary>
    [SerializeField] private List<ActionTimeline> _statusEmotes = new List<ActionTimeline>();

    /// <summary>
    /// Custom item that BaseColor_Menu adds, handing it the selected creature's id.
    /// </summary>
    [SerializeField] private MapMenuItemCustomBehaviour creatureBaseColorCustomItem;

    /// <summary>
    /// Icons rented from UIWorldIcons and handed back to their factory each time line of sight is
    /// recomputed for the selected creature.
    /// </summary>
    private readonly List<UIWorldIconItem> _creatureVisabilityIcons = new List<UIWorldIconItem>();

    private Creature _selectedCreature;

    /// <summary>
    /// Vertical offset added to the creature's position to place the menu.
    /// </summary>
    private float _hitHeightDif;

    /// <summary>
    /// Must be called before Begin, which reads both values.
    /// </summary>
    public void SetCreature(Creature creature, float hitHeightDif)
    {
        _selectedCreature = creature;
        _hitHeightDif = hitHeightDif;
    }

    public override void Begin()
    {
        base.Begin();
        _creatureVisabilityIcons.Clear();
        CreatureBoardAsset boardAsset = _selectedCreature.BoardAsset;
        // Removing before adding keeps the handler registered once, even if Begin runs twice
        // without End.
        CreatureManager.OnLineOfSightUpdated -= OnLineOfSightUpdated;
        CreatureManager.OnLineOfSightUpdated += OnLineOfSightUpdated;
        // When UpdatePerception returns false, the handler is invoked directly with the result it
        // gave, so the icons are still built.
        if (!CreatureManager.UpdatePerception(boardAsset.Creature.CreatureId, out var los))
        {
            OnLineOfSightUpdated(boardAsset.Creature.CreatureId, los);
        }

        // Menu anchor is the creature position raised by the offset, e.g. a creature at y = 0 with
        // an offset of 1.5 opens the menu at y = 1.5.
        MapMenu mapMenu = MapMenuManager.OpenMenu(_selectedCreature.transform.position + (Vector3.up * _hitHeightDif), true);
        // Attacks are offered only when the local client already has a different creature
        // selected, which becomes the attacker.
        if (LocalClient.SelectedCreatureId != default && LocalClient.SelectedCreatureId != _selectedCreature.CreatureId)
        {
            mapMenu.AddMenuItem(AttackMenuStyle, Attack_Menu, "Attacks", "", "", Icons.GetIconSprite("Attacks"));
        }

        // Every remaining entry, stats included, needs the local player to control this creature.
        if (CreatureManager.PlayerCanControlCreature(LocalPlayer.Id, _selectedCreature.CreatureId))
        {
            mapMenu.AddMenuItem(EmoteMenuStyle, Emote_Menu, "Emotes", "", "", Icons.GetIconSprite("emote"));
            mapMenu.AddMenuItem(StatusEmoteMenuStyle, StatusEmote_Menu, "Status", "", "", Icons.GetIconSprite("status_emote"));
            // Label and action follow the current torch state, so the item always switches it to
            // the opposite state.
            if (_selectedCreature.TorchEnabled)
            {
                mapMenu.AddItem(Menu_DisableTorch, "Disable Torch", "", "", Icons.GetIconSprite("torch"));
            }
            else
            {
                mapMenu.AddItem(Menu_EnableTorch, "Enable Torch", "", "", Icons.GetIconSprite("torch"));
            }

            if (_selectedCreature.Link != null)
            {
                mapMenu.AddMenuItem(MapMenu.MenuType.SUBROOT, LinkMenu, "Link", "", "", Icons.GetIconSprite("link"));
            }

            // Hide or Reveal, the GM tools, kill and fly entries appear only in GM mode.
            if (LocalClient.IsInGmMode)
            {
                mapMenu.AddItem(HideCreature, _selectedCreature.IsExplicitlyHidden ? "Reveal" : "Hide", "", "", Icons.GetIconSprite("creaturehide"));
                mapMenu.AddMenuItem(MapMenu.MenuType.SUBROOT, Menu_GMTools, "GM Tools", "", "", Icons.GetIconSprite("dungeonmaster"));
                mapMenu.AddMenuItem(MapMenu.MenuType.BRANCH, Menu_KillMenu, "KillMenu", "", "", Icons.GetIconSprite("remove"));
                mapMenu.AddItem(EnableFlying, "Fly Toggle", "", "", Icons.GetIconSprite("fly"));
            }

            AddStats(mapMenu);
        }
    }

    /// <summary>
    /// Toggles flying; turning it off also drops the creature at its current location.
    /// </summary>
    void EnableFlying(MapMenuItem arg1, object arg2)
    {
        if (!_selectedCreature.Flying)
        {
            CreatureManager.SetCreatureFlyingState(_selectedCreature.CreatureId, true);
        }
        else
        {
            CreatureManager.SetCreatureFlyingState(_selectedCreature.CreatureId, false);
            // Make the creatures drop to the ground when disabling flying.
            _selectedCreature.BoardAsset.DropAtCurrentLocation();
        }
    }

    /// <summary>
    /// HP is shown at the top level with index -1; the numbered stats live in the Stats submenu.
    /// </summary>
    void AddStats(MapMenu mapMenu)
    {
        mapMenu.AddStat("HP", _selectedCreature.CreatureId, -1);
        mapMenu.AddMenuItem(MapMenu.MenuType.SUBROOT, Menu_Stats, "Stats", "", "", Icons.GetIconSprite("stats"));
    }

    void LinkMenu(MapMenu mapMenu, object obj)
    {
        // The link text is passed through MarkerManager before it is used in the label.
        string text = MarkerManager.TreatNameForIndicator(_selectedCreature.Link);
        mapMenu.AddItem(OpenLink, "Open " + text, "", "", Icons.GetIconSprite("link"));
        mapMenu.AddItem(RemoveLink, "Remove Link", "", "", Icons.GetIconSprite("remove"));
    }

    void OpenLink(MapMenuItem item, object obj)
    {
        AddLinkBoardTool.OpenLink(_selectedCreature.Link);
    }

    void RemoveLink(MapMenuItem item, object obj)
    {
        CreatureManager.SetLink(_selectedCreature.CreatureId, null);
    }

    /// <summary>
    /// Reads indices 0 to 7, so StatNames needs at least eight entries or the array access throws.
    /// </summary>
    void Menu_Stats(MapMenu map, object obj)
    {
        string[] statNames = CampaignSessionManager.StatNames;
        map.AddStat(statNames[0], _selectedCreature.CreatureId, 0);
        map.AddStat(statNames[1], _selectedCreature.CreatureId, 1);
        map.AddStat(statNames[2], _selectedCreature.CreatureId, 2);
        map.AddStat(statNames[3], _selectedCreature.CreatureId, 3);
        map.AddStat(statNames[4], _selectedCreature.CreatureId, 4);
        map.AddStat(statNames[5], _selectedCreature.CreatureId, 5);
        map.AddStat(statNames[6], _selectedCreature.CreatureId, 6);
        map.AddStat(statNames[7], _selectedCreature.CreatureId, 7);
    }

    /// <summary>
    /// Casting to object compares references rather than using Unity's overloaded equality; true
    /// only for the selected creature's own board asset.
    /// </summary>
    public override bool OnReleaseCreatureBoardAsset(CreatureBoardAsset creatureBoardAsset)
    {
        return (object)_selectedCreature?.BoardAsset == creatureBoardAsset;
    }

    public override void End()
    {
        base.End();
        // Unsubscribes only when a creature was set, matching the subscription made in Begin.
        if (_selectedCreature != null)
        {
            CreatureManager.OnLineOfSightUpdated -= OnLineOfSightUpdated;
        }

        MapMenuManager.ForceCloseAll();
        _selectedCreature = null;
    }

    /// <summary>
    /// Detaches the handler when the component is disabled so it stops receiving line-of-sight
    /// events.
    /// </summary>
    void OnDisable()
    {
        if (_selectedCreature != null)
        {
            CreatureManager.OnLineOfSightUpdated -= OnLineOfSightUpdated;
        }
    }

    void OnLineOfSightUpdated(CreatureGuid creatureId, LineOfSightManager.LineOfSightResult los)
    {
        // The event fires for any creature; only the selected one's results are used.
        if (creatureId != _selectedCreature.CreatureId)
        {
            return;
        }

        // Earlier icons go back to the factory before the list is rebuilt, so stale eyes do not
        // linger.
        for (int i = 0; i < _creatureVisabilityIcons.Count; i++)
        {
            _creatureVisabilityIcons[i].ForceReturnToFactory();
        }

        _creatureVisabilityIcons.Clear();
        // Outside GM mode the list stays empty and no icons are shown.
        if (LocalClient.IsInGmMode)
        {
            CreatureBoardAsset boardAsset = _selectedCreature.BoardAsset;
            IReadOnlyList<CreatureBoardAsset> assets = CreaturePresenter.AllCreatureAssets;
            if (los != null)
            {
                for (int i = 0; i < assets.Count; i++)
                {
                    CreatureBoardAsset other = assets[i];
                    // Skips the selected creature itself, creatures not yet dropped in, and those
                    // out of sight.
                    if (other != boardAsset && other.HasDroppedIn && los.HasLineOfSightTo(other))
                    {
                        UIWorldIconItem uIWorldIconItem = UIWorldIcons.RentIcon();
                        // Eye is placed one unit above the seen creature.
                        uIWorldIconItem.SetIcon(other.transform.position + (Vector3.up * 1f), Icons.GetIcon("Eye"));
                        _creatureVisabilityIcons.Add(uIWorldIconItem);
                    }
                }
            }
        }
    }

    void Menu_KillMenu(MapMenu map, object obj)
    {
        map.AddItem(Action_Kill, "Kill Creature", "", "", Icons.GetIconSprite("remove"));
    }

    void Action_Kill(MapMenuItem item, object obj)
    {
        _selectedCreature.BoardAsset.RequestDelete();
    }

    void Menu_EnableTorch(MapMenuItem item, object obj)
    {
        CreatureManager.SetCreatureTorchState(_selectedCreature.CreatureId, state: true);
    }

    void Menu_DisableTorch(MapMenuItem item, object obj)
    {
        CreatureManager.SetCreatureTorchState(_selectedCreature.CreatureId, state: false);
    }

    void HideCreature(MapMenuItem item, object obj)
    {
        GmOverlayManager.ForceClear();
        CreatureManager.SetCreatureExplicitHideState(_selectedCreature.CreatureId, !_selectedCreature.IsExplicitlyHidden);
    }

    /// <summary>
    /// Twenty or more emotes give a SUBROOT, fewer a BRANCH: 25 emotes open a subroot, 5 a branch.
    /// </summary>
    MapMenu.MenuType EmoteMenuStyle()
    {
        if (_emotes.Count >= 20)
        {
            return MapMenu.MenuType.SUBROOT;
        }

        return MapMenu.MenuType.BRANCH;
    }

    MapMenu.MenuType StatusEmoteMenuStyle()
    {
        if (_statusEmotes.Count >= 20)
        {
            return MapMenu.MenuType.SUBROOT;
        }

        return MapMenu.MenuType.BRANCH;
    }

    void Emote_Menu(MapMenu map, object obj)
    {
        for (int i = 0; i < _emotes.Count; i++)
        {
            ActionTimeline actionTimeline = _emotes[i];
            // The timeline's asset name travels as the item's data, and CallEmote reads it back as
            // a string.
            map.AddItem(CallEmote, actionTimeline.DisplayName, "", "", Icons.GetIconSprite(actionTimeline.IconName), actionTimeline.name, false, false, 1f);
        }
    }

    void StatusEmote_Menu(MapMenu map, object obj)
    {
        for (int i = 0; i < _statusEmotes.Count; i++)
        {
            ActionTimeline actionTimeline = _statusEmotes[i];
            // The toggle starts from the creature's persistent emote state, and the timeline
            // itself is passed as data for CallStatusEmote.
            bool enabled = _selectedCreature.IsPersistantEmoteEnabled(_statusEmotes[i].ActionTimelineId);
            map.AddToggleItem(enabled, CallStatusEmote, actionTimeline.DisplayName, "", "", Icons.GetIconSprite(actionTimeline.IconName), _statusEmotes[i], false, 1f);
        }
    }

    void BaseColor_Menu(MapMenu map, object obj)
    {
        map.AddCustomItem(creatureBaseColorCustomItem, _selectedCreature.CreatureId);
    }

    void CallEmote(MapMenuItem item, object obj)
    {
        // A non-string data value becomes null through the as cast.
        _selectedCreature.GetComponent<Creature>().PlayEmote(obj as string);
    }

    void CallStatusEmote(MapMenuItem item, object obj)
    {
        ActionTimeline timeline = obj as ActionTimeline;
        _selectedCreature.GetComponent<Creature>().ToggleStatusEmote(timeline);
    }

    /// <summary>
    /// Style is decided by the emote count, not by the two attack entries.
    /// </summary>
    MapMenu.MenuType AttackMenuStyle()
    {
        if (_emotes.Count >= 20)
        {
            return MapMenu.MenuType.SUBROOT;
        }

        return MapMenu.MenuType.BRANCH;
    }

    void Attack_Menu(MapMenu map, object obj)
    {
        // Both entries carry the selected creature as the target.
        map.AddItem(AttackPlayer, "Attack", "", "", Icons.GetIconSprite("Attacks"), _selectedCreature);
        map.AddItem(MagicMissile, "Magic Missile", "", "", Icons.GetIconSprite("MagicMissile"), _selectedCreature);
    }

    void Stats()
    {
    }

    private void Menu_GMTools(MapMenu map, object obj)
    {
        map.AddMenuItem(PermissionMenuStyle, Menu_SetCreaturePlayerPermission, "Player Permission", "", "", Icons.GetIconSprite("permission"));
        map.AddItem(Menu_RenameCreature, "Rename", "", "", Icons.GetIconSprite("rename"), null, true, false, 1f);
        if (_selectedCreature.IsUnique)
        {
            map.AddItem(Menu_MakeNotUnique, "Make Not Unique", "", "", Icons.GetIconSprite("dungeonmaster"));
        }
        else
        {
            map.AddItem(Menu_MakeUnique, "Make Unique", "", "", Icons.GetIconSprite("dungeonmaster"));
        }

        map.AddMenuItem(MapMenu.MenuType.BRANCH, Menu_SetSize, "Set Size", "", "", Icons.GetIconSprite("creaturesize"));
        map.AddMenuItem(MapMenu.MenuType.BRANCH, BaseColor_Menu, "BaseColor", "", "", Icons.GetIconSprite("basecolor"));
    }

    private void Menu_SetSize(MapMenu map, object obj)
    {
        // Each size is boxed as a float and unboxed by Menu_Scale's cast, which throws if any
        // other type arrives.
        map.AddItem(Menu_Scale, "0.5x0.5", "", "", Icons.GetIconSprite("05x05"), 0.5f);
        map.AddItem(Menu_Scale, "1x1", "", "", Icons.GetIconSprite("1x1"), 1f);
        map.AddItem(Menu_Scale, "2x2", "", "", Icons.GetIconSprite("2x2"), 2f);
        map.AddItem(Menu_Scale, "3x3", "", "", Icons.GetIconSprite("3x3"), 3f);
        map.AddItem(Menu_Scale, "4x4", "", "", Icons.GetIconSprite("4x4"), 4f);
    }

    private void Menu_Scale(MapMenuItem item, object obj)
    {
        CreatureManager.SetCreatureScale(_selectedCreature.CreatureId, 0, (float)obj);
    }

    private void Menu_RenameCreature(MapMenuItem item, object obj)
    {
        // The creature is captured now, so the rename applies to it even after the selection is
        // cleared before the text is confirmed.
        Creature creature = _selectedCreature;
        // Cancel does nothing, and the current name prefills the input.
        SystemMessage.AskForTextInput("Rename Creature", "Choose a new name for the creature", 0, "Rename", delegate (string name)
        {
            CreatureManager.SetCreatureName(creature.CreatureId, name);
        }, delegate
        {
        }, "Cancel", null, creature.Name);
    }

    void AttackPlayer(MapMenuItem item, object obj)
    {
        Creature creature = obj as Creature;
        // Needs a selected creature and an asset for the local client's selected creature, which
        // acts as the attacker.
        if ((bool)_selectedCreature && CreaturePresenter.TryGetAsset(LocalClient.SelectedCreatureId, out var asset))
        {
            // Attacker is the local client's selected creature and the target is the creature
            // passed as data, each with its current position.
            CreatureManager.AttackCreature(LocalClient.SelectedCreatureId, asset.transform.position, creature.CreatureId, creature.BoardAsset.Transform.position);
        }
    }

    void MagicMissile(MapMenuItem item, object obj)
    {
        Creature creature = obj as Creature;
        if ((bool)_selectedCreature && CreaturePresenter.TryGetAsset(LocalClient.SelectedCreatureId, out var asset))
        {
            // The attacker's creature plays the named target emote against the clicked creature.
            asset.Creature.StartTargetEmote(creature, "TLA_MagicMissileAttack");
        }
    }

    /// <summary>
    /// Twenty or more players in the session switch the permission menu to a SUBROOT.
    /// </summary>
    MapMenu.MenuType PermissionMenuStyle
    {
        get
        {
            if (CampaignSessionManager.PlayersInfo.Count >= 20)
            {
                return MapMenu.MenuType.SUBROOT;
            }

            return MapMenu.MenuType.BRANCH;
        }
    }

    void Menu_SetCreaturePlayerPermission(MapMenu map, object obj)
    {
        foreach (KeyValuePair<PlayerGuid, PlayerInfo> playersInfo in CampaignSessionManager.PlayersInfo)
        {
            // Only players whose rights allow play are listed.
            if (playersInfo.Value.Rights.CanPlay)
            {
                // Key and id are copied into locals so each toggle's closure keeps its own player.
                PlayerGuid key = playersInfo.Key;
                CreatureGuid creatureId = _selectedCreature.CreatureId;
                bool selected = CreatureManager.PlayerOwnsCreature(key, creatureId);
                map.AddToggleItem(selected, delegate (MapMenuItem itemButton, object obj2)
                {
                    // Ownership is checked again at click time, so the toggle flips the current
                    // state rather than the state at build time.
                    if (CreatureManager.PlayerOwnsCreature(key, creatureId))
                    {
                        CreatureManager.RevokePlayerControlOfCreature(LocalPlayer.Id, key, creatureId);
                    }
                    else
                    {
                        CreatureManager.GivePlayerControlOfCreature(LocalPlayer.Id, key, creatureId);
                    }
                }, playersInfo.Value.Name, "", "", null, 0, false, 1f);
            }
        }
    }

    void Menu_MakeUnique(MapMenuItem item, object obj)
    {
        CreatureManager.MakeCreatureUnique(_selectedCreature.CreatureId);
    }

    void Menu_MakeNotUnique(MapMenuItem item, object obj)
    {
        CreatureManager.MakeCreatureNonUnique(_selectedCreature.CreatureId);
    }

    /// <summary>
    /// Every frame each rented icon is shown and reactivated if something deactivated its
    /// GameObject.
    /// </summary>
    public override void CallUpdate()
    {
        base.CallUpdate();
        for (int i = 0; i < _creatureVisabilityIcons.Count; i++)
        {
            _creatureVisabilityIcons[i].Show();
            if (!_creatureVisabilityIcons[i].gameObject.activeSelf)
            {
                _creatureVisabilityIcons[i].gameObject.SetActive(value: true);
            }
        }
    }
}
