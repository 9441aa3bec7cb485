/*
 * Binds a fixed array of distance unit editors to CampaignSessionManager. Awake initialises each
 * editor, subscribes to unit changes and loads the current units. Any edit sends every editor's
 * value back as a new array.
 */
using UnityEngine;

public class UI_WorldUnits : MonoBehaviour, UIContainerContent.IOnOpen
{
    [SerializeField]
    private UI_DistanceUnit[] _distanceUnits;

    public void Awake()
    {
        for (int i = 0; i < _distanceUnits.Length; i++)
        {
            _distanceUnits[i].Init(this);
        }

        CampaignSessionManager.OnDistanceUnitsChanged -= OnDistanceUnitsChanged;
        CampaignSessionManager.OnDistanceUnitsChanged += OnDistanceUnitsChanged;
        OnDistanceUnitsChanged(CampaignSessionManager.DistanceUnits);
    }

    public void OnDestroy()
    {
        CampaignSessionManager.OnDistanceUnitsChanged -= OnDistanceUnitsChanged;
    }

    public void OnOpen() { }

    void OnDistanceUnitsChanged(DistanceUnit[] distanceUnits)
    {
        // Only the overlapping count is copied, so editors beyond the session's units keep their
        // old text.
        for (int i = 0, l = Mathf.Min(_distanceUnits.Length, distanceUnits.Length); i < l; i++)
        {
            _distanceUnits[i].Set(distanceUnits[i]);
        }
    }

    public void OnDistanceUnitChanged(UI_DistanceUnit distanceUnit)
    {
        int l = _distanceUnits.Length;
        // The array is sized by the number of editors, not the session's count, so every shown
        // unit is replaced together.
        DistanceUnit[] distanceUnits = new DistanceUnit[l];

        for (int i = 0; i < l; i++)
        {
            distanceUnits[i] = _distanceUnits[i].Value;
        }

        CampaignSessionManager.SetDistanceUnits(distanceUnits);
    }
}
