/*
 * Runs a photo mode tied to the game sequencer. Begin swaps the in-game input map for the
 * photo-mode map, shows the photo GUI, makes the photo camera active and opens the sequencer. Each
 * frame, movement and rotation input feed photoMode, and in late update its target position drives
 * the main CameraController. End reverses these steps. It also saves the current atmosphere and
 * reverts the board's own, so the next Begin can reapply the saved one. Begin goes straight back
 * to the default tool when no sequencer is assigned.
 */
using DataModel;
using GameSequencer;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;

public class CinemaBoardTool : BoardTool
{
    public PhotoMode photoMode;
    public GUIPhotoMode gui;
    public UI_GameSequencer sequencer;
    
    public Transform runCamTransform;
    public Transform captureCamTransform;

    public TS_CameraShaker cameraShaker;
    
    private AtmosphereData _atmosphereOnOpen;
    
    public override bool AllowOpenChatUI => false;

    public override void Begin()
    {
        if (sequencer == null)
        {
            SwitchToOwnDefaultTool();
            return;
        }
		
        GmOverlayManager.Close();

        ControllerManager.GameInput.InGameMap.Disable();
        ControllerManager.GameInput.PhotoMode.Enable();

        // Removing the handler before adding it keeps a single subscription across repeated
        // Begins; End removes it again.
        ControllerManager.ActEvLeftDoubleClick.OnPerformed -= LeftDoubleClickPerformed;
        ControllerManager.ActEvLeftDoubleClick.OnPerformed += LeftDoubleClickPerformed;
        
        photoMode.EnablePhotoMode(true);
        gui.gameObject.SetActive(true);

        // The first Begin records the atmosphere as it is. Later Begins reapply the one End saved,
        // so atmosphere changes made in this mode return when it reopens, while the board uses its
        // session atmosphere in between.
        if (_atmosphereOnOpen == default(AtmosphereData))
        {
            _atmosphereOnOpen = AtmosphereManager.GetCurrentReferenceData().GetAtmosphereData();
        }
        else
        {
            AtmosphereManager.Instance.SetAtmosphere(_atmosphereOnOpen, false);
        }
        
        gui.SetUIValues();

        CameraController.SetHidePlaneSize(new float2(100f, 100f));
        CameraController.EnableCamCircleIndicator(false);
        
        SystemMessage.DisplayInfoText("Photo Mode", 2.5f);
        CameraController.Instance.ToggleCutBox(false);
		
        ActiveCameraManager.ActiveCamera = photoMode.GetCamera();

        sequencer.Open();
    }
    
    private void LeftDoubleClickPerformed(InputAction.CallbackContext obj)
    {
        // Double clicks made over UI are not passed to photoMode, so clicks on GUI controls don't
        // act in the scene.
        if (!MouseManager.IsHoveringOverUI)
        {
            photoMode.OnDoubleLeftClick();
        }
    }

    /// <summary>
    /// The GUI stays hidden from load until Begin shows it.
    /// </summary>
    private void Awake()
    {
        gui.gameObject.SetActive(false);
    }

    private void DisablePhotoMode(InputAction.CallbackContext context,
        ControllerManager.Button.ButtonInputState state)
    {
        if (state == ControllerManager.Button.ButtonInputState.Down)
        {
            Back();
        }
    }

    public override bool ShouldRightClickGoBack()
    {
        return false;
    }

    public override void Back()
    {
        SwitchToOwnDefaultTool();
    }

    public override void CallUpdate()
    {
        // Input is forwarded every frame, and no base CallUpdate runs here.
        photoMode.OnDirectionalKeys(ControllerManager.CameraPhotoModeMove);
        photoMode.OnRotationalKeys(ControllerManager.CameraPhotoRotate);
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
        // The height is floored at zero and the position is flattened before the move. For
        // example, a target of (3, -2, 5) gives height 0 and a move to (3, 0, 5), and (3, 4, 5)
        // gives height 4 and the same move.
        var pos = photoMode.cameraTargetPos;

        CameraController.SetHeight(Mathf.Max(pos.y, 0));
        pos.y = 0f;
        CameraController.MoveToPosition(pos);
    }

    public override void End()
    {
        photoMode.EnablePhotoMode(false);
        ControllerManager.ActEvLeftDoubleClick.OnPerformed -= LeftDoubleClickPerformed;
        ControllerManager.GameInput?.InGameMap.Enable();
        ControllerManager.GameInput?.PhotoMode.Disable();
        gui.gameObject.SetActive(false);

        // Read before the revert, so it holds what this session left behind and not the board's
        // default.
        _atmosphereOnOpen = AtmosphereManager.GetCurrentReferenceData().GetAtmosphereData();
        AtmosphereManager.RevertToCurrentBoardSessionAtmosphere();
        CameraController.SetHidePlaneSizeToDefault();
        CameraController.EnableCamCircleIndicator(true);

        // Hands the active camera back to CameraController's camera; Begin had set photoMode's
        // camera.
        ActiveCameraManager.ActiveCamera = CameraController.GetCamera();

        if (sequencer != null)
        {
            sequencer.Close();
        }
    }

    public override bool HandleCameraMovement()
    {
        return true;
    }
}
