/*
 * Board tool with no members of its own; all of its behaviour is inherited from BoardTool.
 */
using DataModel;
using UnityEngine;

public class FloorBoardTool : BoardTool
{
}
