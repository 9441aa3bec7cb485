/*
 * Drives the build-tools panel. It mirrors the active board tool into a three-slot switch group:
 * slot 0 for the default or building tool, slot 1 for tile selection, slot 2 for the build plane.
 * HandleClick maps those slots back to tool switches, and tool hotkeys reach the group through
 * SelectOption. Toggles for the build plane, camera light, height lock and water display are
 * synced from their sources without firing their callbacks. Subscriptions exist only while the
 * component is enabled, and Awake disables it, so they wait until something else enables it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPanel_buildTools : MonoBehaviour
{
    [SerializeField] private UI_SwitchButtonGroup _group;
    [SerializeField] private Toggle _buildPlaneToggle;
    [SerializeField] private Toggle _buildLightToggle;

    [SerializeField] private Toggle _lockHeightPlane;
    [SerializeField] private Toggle _waterBuildDisplayToggle;

    [SerializeField] private UIReavealButtonGroup copyPasteGroup;

    public void OnCopy()
    {
        TilesSelectionBoardTool.CopySelection();
        MouseManager.ShowMouseText("");
    }
    public void OnCut()
    {
        TilesSelectionBoardTool.CutSelection();
        MouseManager.ShowMouseText("");
    }
    public void OnPaste()
    {
        if(BoardBuilder.TryPaste(out Slab slab))
        {
            SlabBuilderBoardTool.SpawnSlab(slab);
        }
    }

    private void Awake()
    {
        this.enabled = false;
    }

    private void BoardToolManager_OnSwitchTool(BoardTool tool)
    {
        // Both default tools share slot 0. Any tool not listed here leaves the group's selection
        // unchanged.
        if(tool is DefaultBoardTool || tool is DefaultBuildingTool)
        {
            // Setting the index without notify reflects the tool in the group without running its
            // click handling again.
            _group.SetIndexWithoutNotify(0);
        }
        else if(tool is TilesSelectionBoardTool)
        {
            _group.SetIndexWithoutNotify(1);
        }
        else if(tool is BuildPlaneTool)
        {
            _group.SetIndexWithoutNotify(2);
        }

        // Copy and paste controls are revealed only while the tile selection tool is active.
        copyPasteGroup.SetToggleState(tool is TilesSelectionBoardTool);
    }

    private void OnEnable()
    {
        if (ControllerManager.HasInstance)
        {
            ControllerManager.OnToolHotKeyPush += SelectOption;
        }
        if (BoardToolManager.HasInstance)
        {
            EnableBuildPlane(BoardToolManager.BuildPlane.IsInUse);
        }
        if (CameraController.HasInstance)
        {
            // Reads the camera light's current state. EnableBuildLight writes the same value back
            // and syncs the toggle.
            EnableBuildLight(CameraController.CameraLight.GetComponent<Light>().enabled);
        }
        BoardToolManager.OnSwitchTool -= BoardToolManager_OnSwitchTool;
        BoardToolManager.OnSwitchTool += BoardToolManager_OnSwitchTool;

        if(BoardToolManager.HasInstance && BoardToolManager.BuildPlane != null)
        {
            // The height-lock toggle takes the build plane's LockToCamera value without raising
            // its change callback.
            _lockHeightPlane.SetIsOnWithoutNotify(BoardToolManager.BuildPlane.LockToCamera);
            EnableBuildPlane(BoardToolManager.BuildPlane.IsInUse);
        }

        _waterBuildDisplayToggle.SetIsOnWithoutNotify(WaterPlane.UseBuildDisplay);
    }

    private void OnDisable()
    {
        if (ControllerManager.HasInstance)
        {
            ControllerManager.OnToolHotKeyPush -= SelectOption;
        }
        BoardToolManager.OnSwitchTool -= BoardToolManager_OnSwitchTool;
    }

    /// <summary>
    /// Works both as a toggle callback and as a direct call. The toggle is updated without notify,
    /// and only when it differs, so this is not invoked again.
    /// </summary>
    public void EnableBuildPlane(bool value)
    {
        BoardToolManager.BuildPlane.EnableBuildPlane(value);

        if (_buildPlaneToggle.isOn != value)
        {
            _buildPlaneToggle.SetIsOnWithoutNotify(value);
        }
    }
    public void EnableBuildLight(bool value)
    {
        CameraController.CameraLight.GetComponent<Light>().enabled = value;

        if (_buildLightToggle.isOn != value)
        {
            _buildLightToggle.SetIsOnWithoutNotify(value);
        }
    }

    public void ToggleWaterBuildDisplay(bool value)
    {
        WaterPlane.ToggleBuildDisplay(value);
    }

    public void ToggleBuildPlaneToCameraLock(bool value)
    {
        BoardToolManager.BuildPlane.LockToCamera = value;
    }

    public void SampleBuildPlane()
    {
        BoardToolManager.Instance.SwitchToTool<BuildPlaneTool>(BoardToolManager.Type.Normal);
    }

    public void HandleClick(int index)
    {
        switch (index)
        {
            case 0:
                // Slot 0 picks the building tool in builder mode and the plain board tool
                // otherwise.
                if (BoardBuilder.InBuilderMode)
                {
                    BoardToolManager.Instance.SwitchToTool<DefaultBuildingTool>(BoardToolManager.Type.Normal);
                }
                else
                {
                    BoardToolManager.Instance.SwitchToTool<DefaultBoardTool>(BoardToolManager.Type.Normal);
                }
                break;
            case 1:
                BoardToolManager.Instance.SwitchToTool<TilesSelectionBoardTool>(BoardToolManager.Type.Normal);
                break;
            case 2:
                BoardToolManager.Instance.SwitchToTool<BuildPlaneTool>(BoardToolManager.Type.Normal);
                break;
            default:
                break;
        }
    }

    public void MoveBuildPlaneToCam()
    {
        if (BoardToolManager.BuildPlane != null)
        {
            // Sets the build plane's height to the camera controller's y position.
            BoardToolManager.BuildPlane.SetHeight(CameraController.ControllerPosition.y);
        }
    }

    public void Undo()
    {
        BoardBuilder.Undo();
    }

    public void Redo()
    {
        BoardBuilder.Redo();
    }

    //we know the option begins on 1, and we also know that since we start counting at 0, we have to shift the values down at least one
    private void SelectOption(int index)
    {
        // Tool hotkeys are ignored while the ruler tool is active or a text input has focus.
        if (RulerBoardTool.IsActive)
        {
            return;
        }

        if(MouseManager.IsInputFieldActive())
        {
            return;
        }

        // For example, hotkey 2 clicks slot 1, which is tile selection.
        _group.Click(index - 1);
    }
}
