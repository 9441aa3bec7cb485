/*
 * Builds a dropdown of either music or ambient tracks, chosen by the serialized kind, from the
 * music asset database each time it is enabled. Option 0 is a fixed entry ("Default" for ambient,
 * "Silence" otherwise), and the options after it are the matching tracks sorted by name, so
 * dropdown index i maps to _guidList[i - 1]. The current atmosphere's track is preselected without
 * notify. SelectIndex turns index 0 into a stop and any other index into a play request.
 */
using System;
using System.Collections.Generic;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using TMPro;
using Unity.Collections;
using UnityEngine;

public class UI_MusicSelectionDropdown : MonoBehaviour
{
    [SerializeField]
    private TMP_Dropdown _dropdown;

    [SerializeField]
    private MusicData.MusicKind _type;

    readonly List<(NGuid nguid, string name)> _tmpPairs = new List<(NGuid nguid, string name)>();
    readonly List<NGuid> _guidList = new List<NGuid>();
    readonly List<string> _options = new List<string>();

    void OnEnable()
    {
        _dropdown.ClearOptions();
        _options.Clear();
        _guidList.Clear();
        _tmpPairs.Clear();

        // The arrays are freed when the using block ends, so blob data read from datas must not be
        // kept beyond it.
        using (var array = AssetDb.Music.GetKeyValueArrays(Allocator.TempJob))
        {
            var (ids, datas) = array;

            var selectedIndex = 0;
            var selectedId = default(NGuid);

            _options.Add(_type == MusicData.MusicKind.Ambient ? "Default" : "Silence");

            for (var i = 0; i < ids.Length; i++)
            {
                // A ref local reads the blob value in place instead of copying it.
                ref var data = ref datas[i].Value;
                if (data.Kind != _type)
                    continue;

                var id = data.Id;

                _tmpPairs.Add((id, data.Name.ToString()));

                var atmosphere = AtmosphereManager.GetCurrentReferenceData();

                // An unset atmosphere track never matches, because the default NGuid is excluded
                // before the id comparison.
                if (_type == MusicData.MusicKind.Music)
                {
                    if (atmosphere.Music != default(NGuid) && atmosphere.Music == id)
                    {
                        selectedId = id;
                    }
                }
                else
                {
                    if (atmosphere.AmbientMusic != default(NGuid) && atmosphere.AmbientMusic == id)
                    {
                        selectedId = id;
                    }
                }
            }

            // Sorting happens after the ids are collected, so the selection is found by id rather
            // than by loop position.
            _tmpPairs.Sort((x, y) => x.name.CompareTo(y.name));

            for (var i = 0; i < _tmpPairs.Count; i++)
            {
                var (id, name) = _tmpPairs[i];
                _guidList.Add(id);
                _options.Add(name);
            }

            if (selectedId != default(NGuid))
            {
                // The +1 accounts for the fixed first option. For example, if the current track
                // sorts third, IndexOf returns 2 and the dropdown index becomes 3.
                selectedIndex = _guidList.IndexOf(selectedId) + 1;
            }

            _tmpPairs.Clear();
            _dropdown.AddOptions(_options);

            // When nothing matches, the index stays 0 and the fixed first entry is shown.
            _dropdown.SetValueWithoutNotify(selectedIndex);
        }
    }

    public void SetValueBasedOnNGUIDWithoutNotify(NGuid nguid)
    {
        if (nguid == default(NGuid))
        {
            _dropdown.SetValueWithoutNotify(0);
            return;
        }

        for (int i = 0; i < _guidList.Count; i++)
        {
            if (_guidList[i] == nguid)
            {
                // i + 1 skips the fixed first option, matching the offset used in OnEnable.
                _dropdown.SetValueWithoutNotify(i + 1);
                return;
            }
        }
    }

    public void SelectIndex(int index)
    {
        // Index 0 is the fixed entry; even for ambient, where it is labeled "Default", choosing it
        // stops the current ambient tracks.
        if (index == 0)
        {
            switch (_type)
            {
                case MusicData.MusicKind.Music:
                    AtmosphereManager.Instance.StopCurrentMusicTracks();
                    break;
                case MusicData.MusicKind.Ambient:
                    AtmosphereManager.Instance.StopCurrentAmbientTracks();
                    break;
            }

            return;
        }

        // Both music and ambient ids go to TryPlayMusic, after removing the one-option offset.
        AtmosphereManager.Instance.TryPlayMusic(_guidList[index - 1]);
    }
}
