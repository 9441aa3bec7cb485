/*
 * Shows one campaign marker as a clickable list entry. Setup stores the marker and shows its name,
 * and a click jumps to that marker. Hovering shows a hint on the map only when the marker belongs
 * to the board that is currently open.
 */
using Bounce.Singletons;
using TMPro;
using UnityEngine;

public class UIBoardPanelBookmarkItem : FactoryItemBehaviour
{
    [SerializeField] private TextMeshProUGUI _name;
    private CampaignMarker _data;

    public void Setup(in CampaignMarker marker)
    {
        _data = marker;
        _name.text = marker.Name;
    }

    public void OnClick()
    {
        MarkerManager.GotoBookmarkInCurrentCampaign(_data);
    }

    public void OnClickFocus()
    {
    }

    public void OnCursorEnter()
    {
        if (_data.BoardId == BoardSessionManager.CurrentBoardInfo.Id && SimpleSingletonBehaviour<MarkerManager>.HasInstance)
        {
            SimpleSingletonBehaviour<MarkerManager>.Instance.SetMarkerHint(in _data);
        }
    }

    public void OnCursorLeave()
    {
        if (SimpleSingletonBehaviour<MarkerManager>.HasInstance)
        {
            // Ends the hint by marker id without the board check used on enter.
            SimpleSingletonBehaviour<MarkerManager>.Instance.EndMarkerHint(_data.Id);
        }
    }
}
