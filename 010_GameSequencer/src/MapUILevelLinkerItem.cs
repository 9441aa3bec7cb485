/*
 * A pooled list entry that shows a level's title and description. When LinkLevel is called it
 * passes the stored file name to the callback given in Setup, and returning it to the factory
 * clears all of this so a reused entry carries nothing over.
 */
using System;
using Bounce;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapUILevelLinkerItem : UISearchListItem
{
    [SerializeField]
    private string _fileName = "";
    [SerializeField]
    private TextMeshProUGUI _title;
    [SerializeField]
    private TextMeshProUGUI _description;

    private Action<string> _onLinkLevel;

    public void Setup(string title, string description, string filename, Action<string> onLinkLevel)
    {
        _title.text = title;
        _description.text = description;
        _onLinkLevel = onLinkLevel;
        _fileName = filename;
    }

    protected override void OnReturnToFactory()
    {
        base.OnReturnToFactory();

        _title.text = "";
        _description.text = "";
        _onLinkLevel = null;
        _fileName = "";
    }

    public void LinkLevel()
    {
        _onLinkLevel?.Invoke(_fileName);
    }

}
