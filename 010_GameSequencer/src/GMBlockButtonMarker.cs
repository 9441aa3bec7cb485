/*
 * Adds the interaction menu for a marker block. The entries depend on the marker's state at the
 * moment the menu opens. Fetch All Players is always offered. Named markers (bookmarks) get Rename
 * and Copy URL, while unnamed ones get Convert to bookmark. A Link submenu appears when the marker
 * has a link. Every edit goes through MarkerManager using the marker's id.
 */
using Bounce.Unmanaged;
using System;
using Unity.Mathematics;
using UnityEngine;
using TaleSpire.GameMaster.Blocks;

public class GMBlockButtonMarker : MonoBehaviour, IGMInteractMenu
{
    [SerializeField]
    private GMDataBlockBase _base;

    /// <summary>
    /// This is read through _base on each access, so it reflects the block's current marker.
    /// </summary>
    public MarkerBlock MarkerBlock => _base.MarkerBlock;

    public float3 WorldPosition => transform.position;

    public void OnDelete()
    {     
        _base.DeleteMarker();
    }

    /// <summary>
    /// When MarkerBlock is null, only the Fetch All Players entry is added.
    /// </summary>
    public void OnOpenMenu(MapMenu mapMenu)
    {
        mapMenu.AddItem(FetchAllPlayers, "Fetch All Players", "", "", Icons.GetIconSprite("creature"), null);

        var marker = _base.MarkerBlock;

        if (marker != null)
        {
            if (marker.GetIsBookmark())
            {
                mapMenu.AddItem(Rename, "Rename Bookmark", "", "", Icons.GetIconSprite("rename"), null);
                mapMenu.AddItem(CopyLink, "Copy 'Goto Bookmark' Url", "", "", Icons.GetIconSprite("copy"), null, true, true, 0.81f);
            }
            else
            {
                mapMenu.AddItem(ConvertToBookmark, "Convert to bookmark", "", "", Icons.GetIconSprite("rename"), null);
            }

            if (marker.Link != null)
            {
                // The submenu's items are built by AddLinkItems only when the submenu is opened.
                mapMenu.AddMenuItem(MapMenu.MenuType.SUBROOT, AddLinkItems, "Link", "", "", Icons.GetIconSprite("link"), null, true, false, 1f);
            }
        }
    }

    /// <summary>
    /// The link is read again here, so the Open label shows the marker's link at the time the
    /// submenu opens.
    /// </summary>
    private void AddLinkItems(MapMenu mapMenu, object obj)
    {
        var marker = _base.MarkerBlock;

        mapMenu.AddItem(OpenLink, "Open " + marker.Link, "", "", Icons.GetIconSprite("link"), null);
        mapMenu.AddItem(RemoveLink, "Remove Link", "", "", Icons.GetIconSprite("remove"), null);
    }

    private void OpenLink(MapMenuItem item, object obj)
    {
        AddLinkBoardTool.OpenLink(_base.MarkerBlock.Link);
    }

    private void RemoveLink(MapMenuItem item, object obj)
    {
        MarkerManager.SetLink(_base.MarkerBlock.Id, null);
    }

    /// <summary>
    /// All online players are summoned to this block's world position.
    /// </summary>
    private void FetchAllPlayers(MapMenuItem arg1, object arg2)
    {
        if (_base != null)
        {
            PartyManager.SummonAllOnlinePlayersToThisBoard(true, _base.WorldPosition);
        }
    }

    /// <summary>
    /// The id is captured before the prompt opens, so the callback renames that marker. The text
    /// field starts with the current name.
    /// </summary>
    private void Rename(MapMenuItem arg1, object arg2)
    {
        var id = _base.MarkerBlock.Id;
        SystemMessage.AskForTextInput("Rename Bookmark", "Choose a new name for the bookmark", 0, "Rename", newName => { MarkerManager.SetMarkerName(id, newName); }, () => { }, "Cancel", null, _base.MarkerBlock.Name);
    }

    /// <summary>
    /// A marker becomes a bookmark simply by getting a name. This shares the Rename call and
    /// differs only in its prompt text.
    /// </summary>
    private void ConvertToBookmark(MapMenuItem arg1, object arg2)
    {
        var id = _base.MarkerBlock.Id;
        SystemMessage.AskForTextInput("Convert to bookmark", "Choose a new name to turn this marker into a bookmark", 0, "OK", newName => { MarkerManager.SetMarkerName(id, newName); }, () => { }, "Cancel", null, _base.MarkerBlock.Name);
    }

    /// <summary>
    /// Bookmark status is checked again when the item is clicked. A marker with no name shows an
    /// explanatory message for 3 seconds instead of copying.
    /// </summary>
    private void CopyLink(MapMenuItem arg1, object arg2)
    {
        if(_base.MarkerBlock.GetIsBookmark())
        {
            DirtyClipboardHelper.PushToClipboard(_base.MarkerBlock.ToUrl());

            SystemMessage.DisplayInfoText("Link to bookmark copied to clipboard", 3f);
        }
        else
        {
            SystemMessage.DisplayInfoText("Sorry, but you can only makes links to bookmarks (markers with names).", 3f);
        }
    }

    public void ButtonPress(int index)
    {
        if(index == 1)
        {
            GMBlockInteractMenuBoardTool.block = this;
            BoardToolManager.Instance.SwitchToTool<GMBlockInteractMenuBoardTool>(BoardToolManager.Type.Normal);
        }
    }
}
