/*
 * Default tool of the expanded UI: Begin shows the hidden UI and starts a timer, and a release of
 * the expand button can switch to the expander tool.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The default tool in Expanded UI mode.
/// </summary>
public class ExpandedUIBoardTool : BoardTool
{
    private float _timer;

    // Special case for people who NEED to enter expanded UI without workaround
    private bool _pressedOnce;


    public override void Begin()
    {
        SubscribeButton(ControllerManager.Modifiers.BtnExpandMenu, ExpandButtonClick, false);

        _timer = 0;
        GUIManager.Instance.ShowHiddenUI();
        _pressedOnce = false;
 
        base.Begin();
    }

    public override void End()
    {
        SubscribeButton(ControllerManager.Modifiers.BtnExpandMenu, ExpandButtonClick, true);

        if (GUIManager.HasInstance) GUIManager.Instance.HideHiddenUI();

        base.End();
    }

    private void OnDisable()
    {
        // Mirrors End's button call so that it also runs when the component is disabled.
        SubscribeButton(ControllerManager.Modifiers.BtnExpandMenu, ExpandButtonClick, true);
    }

    private void ExpandButtonClick(InputAction.CallbackContext context, ControllerManager.Button.ButtonInputState value)
    {
        if (value == ControllerManager.Button.ButtonInputState.Up) {
            // The first release within 0.3 s of Begin is ignored. Releasing at 0.1 s only sets
            // _pressedOnce; any later release, or a first one after 0.3 s, switches tools.
            if (_timer > 0.3f || _pressedOnce) {
                BoardToolManager.Instance.SwitchToTool<ExpanderDefaultBoardTool>(BoardToolManager.Type.Expander);
            }
            _pressedOnce = true;
        }
    }

    public override void CallUpdate()
    {
        _timer += Time.unscaledDeltaTime;

        base.CallUpdate();
    }



}
