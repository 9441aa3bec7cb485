/*
 * Fills a dropdown with the post-effect names from the effect database each time it is enabled,
 * then shows the effect in use without firing the change event. Option i matches entry i of the
 * parallel NGuid list and the index that SelectIndex passes to SetPostEffect, so the database
 * order must not change between filling and selecting.
 */
using System.Collections.Generic;
using Bounce.Unmanaged;
using TaleSpire.Atmosphere;
using TMPro;
using UnityEngine;

public class UI_AtmosphereEffectDropdown : MonoBehaviour
{
    [SerializeField]
    private TMP_Dropdown _dropdown;

    readonly private List<string> _options = new List<string>();
    readonly private List<NGuid> _guidList = new List<NGuid>();

    void OnEnable()
    {
        // With no atmosphere manager this returns early, and the options from the previous enable
        // stay in place.
        if (!Bounce.Singletons.SimpleSingletonBehaviour<AtmosphereManager>.HasInstance)
            return;

        _dropdown.ClearOptions();
        _options.Clear();
        _guidList.Clear();

        var list = AtmosphereManager.EffectDatabase.GetList();
        for (var i = 0; i < list.Count; i++)
        {
            _options.Add(list[i].Name);
            _guidList.Add(list[i].nGUID);
        }

        _dropdown.AddOptions(_options);

        if (AtmosphereManager.GetCurrentReferenceData().Posteffect != null)
        {
            SetValueBasedOnNGUIDWithoutNotify(AtmosphereManager.GetCurrentReferenceData().Posteffect.nGUID);
        }
    }

    public void SetValueBasedOnNGUIDWithoutNotify(NGuid nguid)
    {
        // The default NGuid selects option 0; an id that is not in the list leaves the current
        // selection unchanged.
        if (nguid == default(NGuid))
        {
            _dropdown.SetValueWithoutNotify(0);
            return;
        }

        for (int i = 0; i < _guidList.Count; i++)
        {
            if (_guidList[i] == nguid)
            {
                _dropdown.SetValueWithoutNotify(i);
                return;
            }
        }
    }

    public void SelectIndex(int index)
    {
        AtmosphereManager.Instance.SetPostEffect(index);
    }
}
