using System;
using UnityEngine;

/// <summary>
/// Measures on the board with one ruler at a time, made from the indicator picked by the ruler
/// buttons or the quick tool keys 1 to 3. Left clicks place the handles, a right click that is
/// no camera pan cancels the ruler and starts a new one.
/// </summary>
public class RulerBoardTool : BoardTool
{
    public static bool IsActive { get; private set; }

    public static int CurrentIndicatorIndex { get; private set; }

    /// <summary>
    /// Raised when the tool ends, so the ruler buttons close.
    /// </summary>
    public static event Action OnCloseRulers;

    public static event Action<int> OnRulerIndicatorChange;

    [SerializeField] private RulerIndicator[] _indicatorPrefabs;

    private Ruler _ruler;

    public override void Begin()
    {
        base.Begin();
        IsActive = true;
        ControllerManager.OnToolHotKeyPush -= HotKeyPush;
        ControllerManager.OnToolHotKeyPush += HotKeyPush;
        ResetState();
    }

    public override void End()
    {
        ControllerManager.OnToolHotKeyPush -= HotKeyPush;
        ClearRuler();
        IsActive = false;
        OnCloseRulers?.Invoke();
        base.End();
    }

    /// <summary>
    /// Drops the ruler on the board and starts a new one of the current kind.
    /// </summary>
    public void ResetState()
    {
        ClearRuler();
        _ruler = new Ruler(Instantiate(_indicatorPrefabs[CurrentIndicatorIndex], transform));
    }

    public void SetRulerMode(int index)
    {
        CurrentIndicatorIndex = index;
        if (IsActive)
        {
            ResetState();
        }
        OnRulerIndicatorChange?.Invoke(index);
    }

    private void ClearRuler()
    {
        _ruler?.Destroy();
        _ruler = null;
    }

    /// <summary>
    /// Keys count from 1, indicators from 0; a key past the last indicator does nothing.
    /// </summary>
    private void HotKeyPush(int key)
    {
        if (key - 1 < _indicatorPrefabs.Length)
        {
            SetRulerMode(key - 1);
        }
    }

    public override void CallUpdate()
    {
        base.CallUpdate();
        _ruler?.Update();
    }

    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        if (_ruler == null)
        {
            return;
        }
        // Left acts on press; the others on release, and a right release ending a pan is no click.
        if (click.buttonID == 0 ? click.interactionType != CameraController.ClickEventInteraction.DOWN : click.interactionType != CameraController.ClickEventInteraction.UP)
        {
            return;
        }
        if (click.buttonID == 1 && CameraController.IsPanning)
        {
            return;
        }
        if (_ruler.Click(click.buttonID) == Ruler.ClickResponse.Cancel)
        {
            ResetState();
        }
    }

    public override bool ShouldRightClickGoBack()
    {
        return false;
    }

    public override UI_HelpBar.HelpCollection CallHelpBarCollection()
    {
        return HelpBarCollection.RulerHelp;
    }
}
