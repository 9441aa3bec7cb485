/*
 * Shows and edits one numbered stat of a creature as a Range menu item. Two number inputs hold the
 * current and maximum values, the radial ring shows their ratio, and a coloured swatch marks the
 * stat index. Finite edits are written to the creature through CreatureManager and cached as the
 * last valid values, while non-finite input resets the field. The title follows stat name changes
 * from CampaignSessionManager while the item is in use.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Bounce.Singletons;
using System;

public class MapMenuStatItem : MapMenuItem
{
    [SerializeField]
    private UINumberInput current;

    [SerializeField]
    private UINumberInput maxNumber;

    [SerializeField]
    private Image _color;
    [SerializeField]
    private Color[] _statColors;

    private CreatureGuid _creatureGuid;
    private int _statIndex;

    private float _lastValidVal;
    private float _lastValidMax;
    
    public void Setup(string title, CreatureGuid creatureId, int stat)
    {
        // Base setup as a Range item with no action, no icon and a label that never fades.
        Setup(null, null, null, title, "", "", Type.Range, false, false, 1, false);

        SetupStat(creatureId, stat);

        // Indices outside the colour array get a transparent swatch.
        if (stat < _statColors.Length && stat >= 0)
        {
            _color.color = _statColors[stat];
        }
        else
        {
            _color.color = new Color(0, 0, 0, 0);
        }

        // Removing before adding keeps a reused item subscribed only once.
        CampaignSessionManager.OnStatNamesChange -= OnStatNamesChange;
        CampaignSessionManager.OnStatNamesChange += OnStatNamesChange;
    }

    private void SetupStat(CreatureGuid creatureGuid, int stat)
    {
        _creatureGuid = creatureGuid;
        _statIndex = stat;
        
        // A creature that is not found yields a default stat.
        CreatureStat dataStat = GetStat(_statIndex);

        maxNumber.SetValueSilentNoEval(dataStat.Max);
        current.SetValueSilentNoEval(dataStat.Value);

        _lastValidMax = dataStat.Max;
        _lastValidVal = dataStat.Value;
    }

    public override void OnUpdate()
    {
        // The fill is current over max, so 5 of 20 gives 0.25; values above max fill fully, and a
        // max of 0 gives an empty ring.
        _radialCircle.fillAmount = Mathf.InverseLerp(0, _lastValidMax, _lastValidVal);
        base.OnUpdate();
    }

    /// <summary>
    /// The fill shows the scrubbed result relative to the current value, so current 10 and a scrub
    /// of -4 give 0.6.
    /// </summary>
    public void OnScrub(float value)
    {
        if(IsValidForStat(value))
            _radialCircle.fillAmount = Mathf.InverseLerp(0, _lastValidVal, _lastValidVal + value);
    }

    private void OnStatNamesChange(string[] names)
    {
        // Ignores name lists too short for this index.
        if (_statIndex >= 0 && _statIndex < names.Length)
        {
            UpdateTitleText(names[_statIndex]);
        }
    }

    /// <summary>
    /// Non-finite input puts the field back to the last accepted value instead of writing it.
    /// </summary>
    public void UpdateCurrent(float f)
    {
        if (IsValidForStat(f))
        {
            SetStat(_statIndex, f);
            _lastValidVal = f;
        }
        else
        {
            current.SetValue(_lastValidVal);
        }
    }

    public void UpdateMax(float f)
    {
        if (IsValidForStat(f))
        {
            SetMaxStat(_statIndex, f);
            _lastValidMax = f;
        }
        else
        {
            maxNumber.SetValue(_lastValidMax);
        }
    }

    protected override void OnReturnToFactory()
    {
        base.OnReturnToFactory();
        _creatureGuid = default(CreatureGuid);
        
        CampaignSessionManager.OnStatNamesChange -= OnStatNamesChange;
    }

    /// <summary>
    /// Keeps the creature's current value and replaces only its max; nothing happens if the
    /// creature is not found.
    /// </summary>
    void SetMaxStat(int index, float newMaxValue)
    {
        CreatureDataV2 creature;
        if (CreatureManager.TryGetCreatureData(_creatureGuid, out creature))
        {
            CreatureStat stat = creature.StatByIndex(index);

            CreatureStat newStat = new CreatureStat(stat.Value, newMaxValue);

            CreatureManager.SetCreatureStatByIndex(_creatureGuid, newStat, index);
        }
    }

    /// <summary>
    /// Keeps the stored max and replaces only the value.
    /// </summary>
    void SetStat(int index, float value)
    {
        CreatureDataV2 creature;
        if (IsValidForStat(value) && CreatureManager.TryGetCreatureData(_creatureGuid, out creature))
        {
            CreatureStat stat = creature.StatByIndex(index);

            CreatureStat newStat = new CreatureStat(value, stat.Max);

            CreatureManager.SetCreatureStatByIndex(_creatureGuid, newStat, index);
        }
    }

    CreatureStat GetStat(int index)
    {
        CreatureDataV2 creature;
        if (CreatureManager.TryGetCreatureData(_creatureGuid, out creature))
        {
            return creature.StatByIndex(index);
        }

        return default(CreatureStat);
    }

    /// <summary>
    /// Only NaN and infinities are rejected; negatives and values above max pass.
    /// </summary>
    private static bool IsValidForStat(float value)
    {
        return !Single.IsInfinity(value) && !Single.IsNaN(value);
    }

}
