/*
 * Keeps a switch button group and the active board tool in step in both directions. While enabled,
 * it listens to BoardToolManager.OnSwitchTool and highlights the button for the current tool,
 * showing the hide-volume buttons for the two hide-volume tools and the GM block buttons for the
 * rest. Clicks come back through HandleClick, which switches to the tool for that index. The two
 * index tables must stay identical: 0 default, 1 edit hide volume, 2 create hide volume, 3
 * atmosphere, 4 marker, 5 cinematic and 6 prop to creature.
 */
using UnityEngine;

public class UI_GMOverlayTools : MonoBehaviour
{
    [SerializeField] private UI_SwitchButtonGroup _group;

    [SerializeField] private GameObject _HideVolumeButtons;
    [SerializeField] private GameObject _GMBlockButtons;

    private void Awake()
    {
        // Disabling in Awake keeps OnEnable from running at load, so the subscription and the
        // first sync happen only when something enables this component.
        this.enabled = false;
    }

    public void OnEnable()
    {
        // Removing before adding keeps a repeated enable from subscribing the handler twice. The
        // direct call then syncs to whichever tool is already active.
        BoardToolManager.OnSwitchTool -= BoardToolManager_OnSwitchTool;
        BoardToolManager.OnSwitchTool += BoardToolManager_OnSwitchTool;
        BoardToolManager_OnSwitchTool(BoardToolManager.CurrentTool);
    }

    public void OnDisable()
    {
        BoardToolManager.OnSwitchTool -= BoardToolManager_OnSwitchTool;
    }

    private void BoardToolManager_OnSwitchTool(BoardTool obj)
    {
        // DefaultBuildingTool shares index 0 with DefaultBoardTool, but clicking 0 switches to
        // DefaultBoardTool. A tool that matches none of the branches leaves both panels and the
        // highlight as they were.
        if (obj is DefaultBoardTool || obj is DefaultBuildingTool)
        {
            _HideVolumeButtons.SetActive(false);
            _GMBlockButtons.SetActive(true);
            _group.SetIndexWithoutNotify(0);
        }
        else if (obj is AtmosphereGMBlockPlacerBoardTool)
        {
            _HideVolumeButtons.SetActive(false);
            _GMBlockButtons.SetActive(true);
            _group.SetIndexWithoutNotify(3);
        }
        else if (obj is MarkerGMBlockPlacerBoardTool)
        {
            _HideVolumeButtons.SetActive(false);
            _GMBlockButtons.SetActive(true);
            _group.SetIndexWithoutNotify(4);
        }
        else if (obj is CinematicGMBlockPlacerBoardTool)
        {
            _HideVolumeButtons.SetActive(false);
            _GMBlockButtons.SetActive(true);
            _group.SetIndexWithoutNotify(5);
        }
        else if (obj is GMEditHideVolumeBoardTool)
        {
            _HideVolumeButtons.SetActive(true);
            _GMBlockButtons.SetActive(false);
            _group.SetIndexWithoutNotify(1);
        }
        else if (obj is GMCreateHideVolumeBoardTool)
        {
            _HideVolumeButtons.SetActive(true);
            _GMBlockButtons.SetActive(false);
            _group.SetIndexWithoutNotify(2);
        }     
        else if (obj is PropToCreatureBoardTool)
        {
            _HideVolumeButtons.SetActive(false);
            _GMBlockButtons.SetActive(true);
            _group.SetIndexWithoutNotify(6);
        }
    }

    public void HandleClick(int index)
    {
        switch (index)
        {
            case 0:
                BoardToolManager.Instance.SwitchToTool<DefaultBoardTool>(BoardToolManager.Type.Normal);
                break;
            case 1:
                BoardToolManager.Instance.SwitchToTool<GMEditHideVolumeBoardTool>(BoardToolManager.Type.Normal);
                break;
            case 2:
                BoardToolManager.Instance.SwitchToTool<GMCreateHideVolumeBoardTool>(BoardToolManager.Type.Normal);
                break;
            case 3:
                BoardToolManager.Instance.SwitchToTool<AtmosphereGMBlockPlacerBoardTool>(BoardToolManager.Type.Normal);
                break;
            case 4:
                BoardToolManager.Instance.SwitchToTool<MarkerGMBlockPlacerBoardTool>(BoardToolManager.Type.Normal);
                break;
            case 5:
                BoardToolManager.Instance.SwitchToTool<CinematicGMBlockPlacerBoardTool>(BoardToolManager.Type.Normal);
                break;
            case 6:
                BoardToolManager.Instance.SwitchToTool<PropToCreatureBoardTool>(BoardToolManager.Type.Normal);
                break;
            // Indices outside 0 to 6 do nothing.
            default:
                break;
        }
    }

    public void CloseGMOverlay()
    {
        GmOverlayManager.Close();
    }
}
