/*
 * Photo mode tool. Begin swaps the in-game map input for photo mode input, shows the photo GUI and
 * makes the photo camera active. It also records the atmosphere on first use, or reapplies the one
 * saved when photo mode last ended. End reverses these steps. While active, CallUpdate feeds move
 * and rotate input to the photo mode and CallLateUpdate moves the camera controller to the photo
 * camera's target.
 */
using Bounce.Singletons;
using Bounce.Unmanaged;
using DataModel;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;

[CreateAssetMenu(fileName = "PhotoMode", menuName = "BoardTool/Photo Mode", order = 999)]
public class PhotoModeBoardTool : BoardTool
{
    [SerializeField]
    private PhotoMode photoMode;

    [SerializeField]
    private GUIPhotoMode gui;

    /// <summary>
    /// Atmosphere captured when photo mode last ended; while it is still default, Begin records the
    /// current atmosphere instead of applying one.
    /// </summary>
    private AtmosphereData _atmosphereOnOpen;

    public override void Begin()
    {
        GmOverlayManager.Close();
        ControllerManager.GameInput.InGameMap.Disable();
        ControllerManager.GameInput.PhotoMode.Enable();
        // Removing before adding keeps exactly one subscription even if Begin runs again without
        // End.
        ControllerManager.ActEvLeftDoubleClick.OnPerformed -= LeftDoubleClickPerformed;
        ControllerManager.ActEvLeftDoubleClick.OnPerformed += LeftDoubleClickPerformed;
        photoMode.EnablePhotoMode(true);
        gui.gameObject.SetActive(true);
        if (_atmosphereOnOpen == default)
        {
            _atmosphereOnOpen = AtmosphereManager.GetCurrentReferenceData().GetAtmosphereData();
        }
        else
        {
            // Reapplies the atmosphere saved at the previous End, so changes made in photo mode
            // return on the next visit.
            AtmosphereManager.Instance.SetAtmosphere(_atmosphereOnOpen, false);
        }
        gui.SetUIValues();
        CameraController.SetHidePlaneSize(new float2(100f, 100f));
        CameraController.EnableCamCircleIndicator(false);
        SystemMessage.DisplayInfoText("Photo Mode", 2.5f);
        CameraController.Instance.ToggleCutBox(false);
        ActiveCameraManager.ActiveCamera = photoMode.GetCamera();
    }

    /// <summary>
    /// Double clicks over UI are ignored so they do not reach the photo mode.
    /// </summary>
    private void LeftDoubleClickPerformed(InputAction.CallbackContext obj)
    {
        if (MouseManager.IsHoveringOverUI)
        {
            return;
        }
        photoMode.OnDoubleLeftClick();
    }

    private void Awake()
    {
        gui.gameObject.SetActive(false);
    }

    /// <summary>
    /// Leaves photo mode through Back on key down only.
    /// </summary>
    private void DisablePhotoMode(InputAction.CallbackContext context, ControllerManager.Button.ButtonInputState state)
    {
        if (state == ControllerManager.Button.ButtonInputState.Down)
        {
            Back();
        }
    }
    public override bool ShouldRightClickGoBack() => false;

    public override void Back()
    {
        SwitchToOwnDefaultTool();
    }

    public override void CallUpdate()
    {
        var v2 = ControllerManager.CameraPhotoModeMove;
        photoMode.OnDirectionalKeys(v2);
        var rotation = ControllerManager.CameraPhotoRotate;
        photoMode.OnRotationalKeys(rotation);
    }
    public override bool IgnoreCameraZoom()
    {
        return true;
    }
    public override bool UseCameraZoomWithHideVolume()
    {
        return false;
    }
    public override void CallLateUpdate()
    {
        var camTargetPos = photoMode.cameraTargetPos;
        // The target's height goes to the controller clamped at zero, and the ground position is
        // sent with y zeroed; a target of (3, 5, 2) gives height 5 and position (3, 0, 2), while y
        // of -1 gives height 0.
        CameraController.SetHeight(Mathf.Max(camTargetPos.y, 0f));
        camTargetPos.y = 0f;

        CameraController.MoveToPosition(camTargetPos, false, false);
    }
    public override void End()
    {
        photoMode.EnablePhotoMode(false);
        ControllerManager.ActEvLeftDoubleClick.OnPerformed -= LeftDoubleClickPerformed;
        ControllerManager.GameInput?.InGameMap.Enable();
        ControllerManager.GameInput?.PhotoMode.Disable();
        gui.gameObject.SetActive(false);
        // Saves the photo mode atmosphere before reverting to the board session's own, so the next
        // Begin can restore it.
        _atmosphereOnOpen = AtmosphereManager.GetCurrentReferenceData().GetAtmosphereData();
        AtmosphereManager.RevertToCurrentBoardSessionAtmosphere();
        CameraController.SetHidePlaneSizeToDefault();
        CameraController.EnableCamCircleIndicator(true);
        ActiveCameraManager.ActiveCamera = CameraController.GetCamera();
    }

    public override bool HandleCameraMovement()
    {
        return true;
    }
}
