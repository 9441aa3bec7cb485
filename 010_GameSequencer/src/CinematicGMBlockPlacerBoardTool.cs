/*
 * Placer variant that creates a cinematic block with a new id. While the static flag
 * _copyCutscenesIntoBlock is set, the cutscenes currently held by CutsceneManager are copied into
 * the block. The manager's list is cleared once the block is stored. End resets the flag, so it
 * applies only to the current placement session.
 */
using System;
using System.Collections.Generic;
using DataModel;
using TaleSpire.GameMaster.Blocks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Video;

public class CinematicGMBlockPlacerBoardTool : GMBlockPlacerBoardTool
{
	/// <summary>
	/// Set from outside before this tool begins, and cleared again in End.
	/// </summary>
	public static bool _copyCutscenesIntoBlock;

	public override void Begin()
	{
		base.Begin();
		_GMBlock.CinematicBlock = new CinematicBlock
		{
			Id = new Bounce.Unmanaged.NGuid(Guid.NewGuid())
		};
	}

	protected override void AddToBlock(GMDataBlockBase block)
	{
		_GMBlock.CinematicBlock.Position = block.WorldPosition;
		if (_copyCutscenesIntoBlock)
		{
			// The copy goes into a new list sized to the current count, so clearing
			// CutsceneManager.Cutscenes later does not empty the block's list.
			_GMBlock.CinematicBlock.Cutscenes = new List<CutsceneData>(CutsceneManager.Cutscenes.Count);
			for (int i = 0; i < CutsceneManager.Cutscenes.Count; i++)
			{
				_GMBlock.CinematicBlock.Cutscenes.Add(CutsceneManager.Cutscenes[i]);
			}
		}
		if (block.TryAddingCinematic(_GMBlock.CinematicBlock))
		{
			// The manager's cutscenes are cleared only when the hovered block accepted the
			// cinematic; if it is refused, they stay in the manager.
			if (_copyCutscenesIntoBlock)
			{
				CutsceneManager.Cutscenes.Clear();
			}
			CutsceneManager.OpenGMBlock(_GMBlock.CinematicBlock);
		}
	}

	protected override void AddBlock(Vector3 pos)
	{
		_GMBlock.CinematicBlock.Position = pos;
		if (_copyCutscenesIntoBlock)
		{
			_GMBlock.CinematicBlock.Cutscenes = new List<CutsceneData>(CutsceneManager.Cutscenes.Count);
			for (int i = 0; i < CutsceneManager.Cutscenes.Count; i++)
			{
				_GMBlock.CinematicBlock.Cutscenes.Add(CutsceneManager.Cutscenes[i]);
			}
			// When a new block is created, the cutscenes are always cleared after copying, because
			// the add that follows is unconditional.
			CutsceneManager.Cutscenes.Clear();
		}
		GmBlockManager.AddCinematicBlock(_GMBlock.CinematicBlock);
		CutsceneManager.OpenGMBlock(_GMBlock.CinematicBlock);
	}

	public override void End()
	{
		base.End();
		_copyCutscenesIntoBlock = false;
	}
}
