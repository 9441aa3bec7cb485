/*
 * Base for tools that show a map menu. It notes the time it began, closes every menu on End, and
 * returns to its own default tool whenever the menu should go away. That happens on a right tap,
 * on a left release far from the menu, or when the menu panel ends up off screen.
 */
using DataModel;
using UnityEngine;

[CreateAssetMenu(fileName = "BoardToolMenu", menuName = "BoardTool/Menu", order = 999)]
public abstract class MenuBoardTool : BoardTool
{
    /// <summary>
    /// Pixels the menu panel may sit beyond any screen edge before CallUpdate closes it.
    /// </summary>
    private float _borderThreshould = 50f;
    private float _timeStamp;
    private float clickTimer;

    public override void End()
    {
        base.End();
        MapMenuManager.ForceCloseAll();
    }

    public override void Begin()
    {
        _timeStamp = Time.timeSinceLevelLoad;

        base.Begin();
    }

    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        // clickTimer restarts on right press and grows by frame time while the right button is
        // held.
        if (click.interactionType == CameraController.ClickEventInteraction.DOWN && click.buttonID == 1) clickTimer = 0f;

        if (click.interactionType == CameraController.ClickEventInteraction.WHILE_DOWN && click.buttonID == 1)
            clickTimer += Time.deltaTime;

        // A right tap within 0.02 seconds of Begin is ignored, so it cannot close the menu that
        // was just opened.
        if (click.buttonID == 1 && click.interactionType == CameraController.ClickEventInteraction.TAP && click.isClick && Time.timeSinceLevelLoad - _timeStamp > 0.02f)
        {
            MapMenuManager.ForceCloseAll();
            SwitchToOwnDefaultTool();
        }

        // A left release more than 400 pixels from the menu panel's position counts as a click
        // away from the menu.
        if (click.interactionType == CameraController.ClickEventInteraction.UP && click.buttonID == 0 &&
            Vector2.Distance(MouseManager.Position, MapMenuManager.Instance.transform.position) > 400f)
        {
            SwitchToOwnDefaultTool();
        }
    }

    public override void Back()
    {
        SwitchToOwnDefaultTool();
    }

    public override bool ShouldRightClickGoBack()
    {
        return false;
    }

    public override void OnSwitchToSelf()
    {
        base.OnSwitchToSelf();
        SwitchToOwnDefaultTool();
    }

    public override void CallUpdate()
    {
        // When the menu is open, but the board panel is moved.
        if (MapMenuManager.IsOpen && Time.timeSinceLevelLoad - _timeStamp > 0.2f)
        {
            // On a 1920-pixel-wide screen, a panel x of 1971 exceeds 1920 plus 50 and closes the
            // menu; an x of -40 is still inside the margin.
            var panel = MapMenuManager.Instance.transform.position;
            if (panel.x < -_borderThreshould ||
                panel.x > Screen.width + _borderThreshould ||
                panel.y < -_borderThreshould ||
                panel.y > Screen.height + _borderThreshould)
            {
                MapMenuManager.ForceCloseAll();
                SwitchToOwnDefaultTool();
            }
        }

        base.CallUpdate();
    }
}
