/*
 * Keeps a fixed array of stat name fields in sync with CampaignSessionManager. Names pushed from
 * the session fill the fields, and editing any one field sends the full set of field texts back.
 */
using UnityEngine;

public class UI_StatNames : MonoBehaviour, UIContainerContent.IOnOpen
{
    [SerializeField]
    private UI_StatName[] _statNames;

    public void Awake()
    {
        for (int i = 0; i < _statNames.Length; i++)
        {
            _statNames[i].Init(this);
        }

        CampaignSessionManager.OnStatNamesChange -= OnStatNamesChange;
        CampaignSessionManager.OnStatNamesChange += OnStatNamesChange; ;
        OnStatNamesChange(CampaignSessionManager.StatNames);
    }

    public void OnDestroy()
    {
        CampaignSessionManager.OnStatNamesChange -= OnStatNamesChange; ;

    }

    public void OnOpen() { }

    public void OnStatNamesChange(string[] statNames)
    {
        // Only the overlapping count is copied. For example, 4 fields and 6 names update four
        // fields, while 6 fields and 4 names leave the last two with their old text.
        for (int i = 0, l = Mathf.Min(_statNames.Length, statNames.Length); i < l; i++)
        {
            _statNames[i].SetName(statNames[i]);
        }
    }

    public void OnStatNameChanged(UI_StatName statName)
    {

        int l = _statNames.Length;
        string[] statNames = new string[l];

        for (int i = 0; i < l; i++)
        {
            statNames[i] = _statNames[i].Text;
        }

        CampaignSessionManager.SetCreatureStatNames(statNames);
    }
}
