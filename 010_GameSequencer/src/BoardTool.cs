/*
 * Base class for the tools that take turns handling board input. The manager calls the non-virtual
 * CallBegin and CallEnd around a tool's time in a slot, CallUpdate and CallLateUpdate each frame,
 * and CallCameraClick for clicks. Subclasses override Begin, End, Back and the query methods,
 * whose defaults here do nothing or return fixed answers. CallBegin records which mouse buttons
 * were already held, so a tool can tell a click it saw start from one carried over from the
 * previous tool. An idle timer counts unscaled seconds since the tool began or was last reset.
 */
using System.Diagnostics.CodeAnalysis;
using Bounce;
using Bounce.Unmanaged;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public abstract class BoardTool : MonoBehaviour
{
    [SerializeField]
    private bool _clearHelperOnEnd = true;
    
    [SerializeField]
    private bool _showCursor = true;

    /// <summary>
    /// One flag per mouse button, indexed 0 left, 1 right, 2 middle; true means the button was down
    /// when this tool began and no UP click for it has arrived since.
    /// </summary>
    private bool[] _mouseButtonDownOnBegin = new bool[3];

    protected float idleTimer;

    /// <summary>
    /// Compares against the manager's normal slot only, so a tool in the camera or expander slot
    /// reports false here.
    /// </summary>
    public bool IsActiveTool
    {
        get { return BoardToolManager.CurrentTool == this; }
    }

    /// <summary>
    /// Ids outside 0 to 2 throw an index exception; the indexing matches the flags array.
    /// </summary>
    protected bool MouseIDHeldAtBegin(int id)
    {
        return _mouseButtonDownOnBegin[id];
    }

    public virtual bool AllowOpenChatUI
    {
        get
        {
            return false;
        }
    }

    public bool ShowCursor
    {
        get
        {
            return _showCursor;
        }
        protected set
        {
            _showCursor = value;
        }
    }

    public virtual string InternalState
    {
        get
        {
            return "";
        }
    }

    public virtual void Begin()
    {

    }

    public void CallBegin()
    {
        // Flags are sampled only when a MouseManager exists; otherwise they keep the false values
        // CallEnd left. The timer is reset before Begin, so an override of Begin may still set it
        // itself.
        if (MouseManager.HasInstance)
        {
            _mouseButtonDownOnBegin[0] = MouseManager.LeftButton.IsDown();
            _mouseButtonDownOnBegin[1] = MouseManager.RightButton.IsDown();
            _mouseButtonDownOnBegin[2] = MouseManager.MiddleButton.IsDown();
        }

        ResetIdleTimer();
        Begin();
    }

    public void CallEnd()
    {
        // The help bar is cleared only when the serialized flag allows it; all button flags are
        // dropped before End runs, so End sees them all false.
        if (_clearHelperOnEnd)
            GUIManager.HelpBar?.Clear();
        _mouseButtonDownOnBegin[0] = false;
        _mouseButtonDownOnBegin[1] = false;
        _mouseButtonDownOnBegin[2] = false;
        End();
    }

    public virtual void End()
    {

    }

    public virtual void Back()
    {

    }

    public virtual void OnSwitchToSelf()
    {

    }

    public virtual void OnLoseFocus()
    {

    }

    public virtual void OnGainFocus()
    {

    }

    public virtual bool OnReleaseCreatureBoardAsset(CreatureBoardAsset creatureBoardAsset)
    {
        return false;
    }

    public virtual void DrawShapes()
    {
    }

    public virtual void CallCameraClick(CameraController.CameraClickEvent click)
    {
        // OnCameraClick runs before the flag is cleared, so an override handling the UP click
        // still sees whether that button was held since Begin.
        OnCameraClick(click);
        
        if (click.interactionType == CameraController.ClickEventInteraction.UP)
        {
            switch (click.buttonID)
            {
                case (int)MouseManager.MouseButtonValue.Left:
                    _mouseButtonDownOnBegin[0] = false;
                    break;
                case (int)MouseManager.MouseButtonValue.Right:
                    _mouseButtonDownOnBegin[1] = false;
                    break;
                case (int)MouseManager.MouseButtonValue.Middle:
                    _mouseButtonDownOnBegin[2] = false;
                    break;
            }
        }
    }

    public virtual void OnCameraClick(CameraController.CameraClickEvent click)
    {

    }

    public virtual bool CheckForInGameGUI()
    {
        return false;
    }

    public virtual bool DisableUIInteraction()
    {
        return false;
    }

    /// <summary>
    /// Called by the game
    /// </summary>
    public virtual void CallUpdate()
    {
        // Unscaled time keeps counting when the time scale is zero; an override must call this
        // base method for the timer to advance.
        idleTimer += Time.unscaledDeltaTime;
    }

    public virtual void CallLateUpdate()
    {

    }

    public void ResetIdleTimer()
    {
        idleTimer = 0;
    }

    public virtual bool ReceiveEventsOnUIHover()
    {
        return false;
    }

    public virtual bool UseCameraZoomWithHideVolume() => true;

    public virtual bool IgnoreCameraZoom()
    {
        return false;
    }

    public virtual bool TrySwitch<T>()
    {
        return true;
    }

    public virtual bool HandleCameraMovement()
    {
        return false;
    }

    public virtual bool ShouldToggleExitMenu()
    {
        return false;
    }

    public virtual bool ShouldRightClickGoBack()
    {
        return true;
    }

    public virtual void SwitchToOwnDefaultTool()
    {
        // Picks the building default tool while builder mode is on, else the board default tool.
        if (BoardBuilder.InBuilderMode)
        {
            BoardToolManager.Instance.SwitchToTool<DefaultBuildingTool>();
        }
        else
        {
            BoardToolManager.Instance.SwitchToTool<DefaultBoardTool>();
        }
    }

    protected float3 SampleOnVerticalPlane(float3 planeOrigin, Ray sampleRay)
    {
        // The plane faces along the camera's forward axis through planeOrigin; if the ray is
        // parallel to it or meets it behind its start, the result is float3.zero, which a caller
        // cannot tell apart from a hit at the world origin.
        Plane xzPlane = new Plane(CameraController.Forward, planeOrigin);
        float distance;
        if (xzPlane.Raycast(sampleRay, out distance))
        {
            return sampleRay.GetPoint(distance);
        }

        return float3.zero;
    }

    public virtual UI_HelpBar.HelpCollection CallHelpBarCollection()
    {
        return new UI_HelpBar.HelpCollection();
    }

    protected void SetBuildMode(bool value)
    {
        // A mode message is sent only on a real change, so a call with the current value does
        // nothing.
        if (BoardBuilder.InBuilderMode == value)
        {
            return;
        }

        if (value)
        {
            BoardBuilder.State.Msg<BoardBuilder.Mode.Enable>();
        }
        else
        {
            BoardBuilder.State.Msg<BoardBuilder.Mode.Disable>();
        }
    }

    protected void Update()
    {
    }

    protected void LateUpdate()
    {
    }

    /// <summary>
    /// Removing first keeps the handler from being attached twice; passing unsubscribe only
    /// unsubscribes.
    /// </summary>
    protected void SubscribeButton(ControllerManager.Button button, System.Action<InputAction.CallbackContext, ControllerManager.Button.ButtonInputState> buttonCallback, bool unsubscribe = false)
    {
        button.OnButtonEvent -= buttonCallback;
        if(!unsubscribe) 
            button.OnButtonEvent += buttonCallback;
    }
    
    protected void SubscribeActionEvent(ControllerManager.ActionEvent actionEvent, System.Action<InputAction.CallbackContext> buttonCallback, bool unsubscribe = false)
    {
        actionEvent.OnPerformed -= buttonCallback;
        if(!unsubscribe) 
            actionEvent.OnPerformed += buttonCallback;
    }
    
    
}
