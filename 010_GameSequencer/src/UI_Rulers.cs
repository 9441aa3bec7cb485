/*
 * Connects the ruler UI controls to RulerBoardTool. EnableRulers either switches to the ruler
 * tool, resets it and syncs the switch group to the tool's current indicator, or returns to the
 * current tool's own default tool. ToggleRuler flips the state based on RulerBoardTool.IsActive
 * and updates the reveal button. While this component is enabled, it listens to the tool's static
 * events, mirroring indicator changes and clearing the reveal toggle when the rulers close.
 */
using System;
using UnityEngine;

public class UI_Rulers : MonoBehaviour
{
    [SerializeField] private UI_SwitchButtonGroup _switchGroup;
    [SerializeField] private UIReavealButtonGroup _revealGroup;

    public void EnableRulers(bool value)
    {
        if (value)
        {
	        BoardToolManager.Instance.SwitchToTool<RulerBoardTool>(BoardToolManager.Type.Normal);
	        BoardToolManager.Instance.GetTool<RulerBoardTool>().ResetState();
	        // Syncs the switch group without notifying, so SetRuler is not triggered again.
	        SetIndexWithoutNotify(RulerBoardTool.CurrentIndicatorIndex);
	        return;
        }
        
        BoardToolManager.CurrentTool.SwitchToOwnDefaultTool();
    }

    public void SetRuler(int index)
    {
	    BoardToolManager.Instance.GetTool<RulerBoardTool>().SetRulerMode(index);
    }

    public void SetIndexWithoutNotify(int index)
    {
	    _switchGroup.SetIndexWithoutNotify(index);
    }

    public void ToggleRuler()
    {
	    var newValue = !RulerBoardTool.IsActive;
	    EnableRulers(newValue);
	    _revealGroup.SetToggleState(newValue);
    }

    void OnEnable()
    {
	    // Removing the handler before adding it means repeated enables never subscribe twice.
	    RulerBoardTool.OnCloseRulers -= RulerBoardToolOnOnCloseRulers;
	    RulerBoardTool.OnCloseRulers += RulerBoardToolOnOnCloseRulers;
	    
	    RulerBoardTool.OnRulerIndicatorChange -= RulerBoardToolOnOnRulerIndicatorChange;
	    RulerBoardTool.OnRulerIndicatorChange += RulerBoardToolOnOnRulerIndicatorChange;
    }

	private void RulerBoardToolOnOnRulerIndicatorChange(int obj)
	{
		_switchGroup.SetIndexWithoutNotify(obj);
	}

	void OnDisable()
    {
	    // The events are static, so without this they would keep calling this component after it
	    // is disabled.
	    RulerBoardTool.OnCloseRulers -= RulerBoardToolOnOnCloseRulers;
	    RulerBoardTool.OnRulerIndicatorChange -= RulerBoardToolOnOnRulerIndicatorChange;
    }

    private void RulerBoardToolOnOnCloseRulers()
    {
		_revealGroup.SetToggleState(false);
    }
}
