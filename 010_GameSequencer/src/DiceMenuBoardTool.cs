/*
 * Opens a radial menu half a unit above a die's location for the roll set by SetDiceRollData,
 * which must run before Begin. Remove clears that roll's dice; GMs also get a branch that clears
 * every die on the board.
 */
using UnityEngine;

public class DiceMenuBoardTool : MenuBoardTool
{
    int _diceRollId;
    Vector3 _location;

    public void SetDiceRollData(int diceRollId, Vector3 location)
    {
        _diceRollId = diceRollId;
        _location = location;
    }

    public override void Begin()
    {
        MapMenu menu = MapMenuManager.OpenMenu(_location + Vector3.up * 0.5f, true);
        // The roll id goes in as item data and comes back boxed as obj in RemoveDiceFromBoard.
        menu.AddItem(RemoveDiceFromBoard, "Remove", "", "", Icons.GetIconSprite("remove"), _diceRollId, true, true, 1f);
        if (LocalClient.IsInGmMode)
        {
            menu.AddMenuItem(MapMenu.MenuType.BRANCH, Menu_GMTools, "GM Tools", "", "", Icons.GetIconSprite("DungeonMaster"), null, true, false, 1f);
        }
    }


    void RemoveDiceFromBoard(MapMenuItem item, object obj)
    {
        PhotonSimpleSingletonBehaviour<DiceManager>.Instance.ClearAllDice((int)obj);
        BoardToolManager.Instance.SwitchToTool<DefaultBoardTool>();
    }

    void Menu_GMTools(MapMenu map, object obj)
    {
        map.AddItem(Action_ClearAllDiceByEveryone, "Request full Dice Clear", "", "", Icons.GetIconSprite("remove"), null, true, true, 1f);
    }

    void Action_ClearAllDiceByEveryone(MapMenuItem item, object obj)
    {
        DiceManager.Instance.RemoveAllDiceFromBoard();
        BoardToolManager.Instance.SwitchToTool<DefaultBoardTool>();
    }
}
