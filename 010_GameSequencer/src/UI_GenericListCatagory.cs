/*
 * A pooled, collapsible list category with a title and a content area of child objects. SetExpand
 * is the single switch: collapsing hides the children and shrinks the category to 30 units, while
 * expanding shows them, has the content's UI_List arrange them and sizes the category to fit.
 * Listeners get OnPreExpand before the state changes and OnExpand after it. Returning to the
 * factory drops all listeners, collapses without raising events and sends every child back to its
 * own factory.
 */
using System;
using System.Collections.Generic;
using Bounce.Unmanaged;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;

public class UI_GenericListCatagory : FactoryItemBehaviour
{
    [SerializeField] private float _contentSpacing = 4f;
    [SerializeField] private TextMeshProUGUI _TXT_title;
    [SerializeField] private RectTransform _expandIcon;
    [SerializeField] private Transform _content;
    private bool _isExpanded;
    public RectTransform rect;
    public NGuid Id;
    public int Index;
    private LocalizedString _localizedString;
    public event Action<UI_GenericListCatagory, bool> OnPreExpand;
    public bool IsExpanded
    {
        get { return _isExpanded;}
    }

    public event Action<bool> OnExpand;

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
        // force is needed because _isExpanded already starts false, and without it the early
        // return would skip hiding the children.
        SetExpand(false, true);
    }

    public Transform GetContentParent()
    {
        return _content;
    }

    public void SetTitle(string title)
    {
        _TXT_title.text = title;
    }

    public void SetTitle(LocalizedString localizationString)
    {
        // Unhooks the previous string so only the latest one can overwrite the title.
        if (_localizedString != null)
        {
            _localizedString.StringChanged -= LocalizedStringOnStringChanged;
        }

        _localizedString = localizationString;
        // A null argument throws here.
        _localizedString.StringChanged += LocalizedStringOnStringChanged;
        // The async lookup sets the first value; StringChanged covers later changes.
        _localizedString.GetLocalizedString().Completed += (op) => SetTitle(op.Result);
    }

    void LocalizedStringOnStringChanged(string value)
    {
        SetTitle(value);
    }
    
    public void ToggleExpand()
    {
        SetExpand(!_isExpanded);
    }
    public void SetExpand(bool value, bool force = false)
    {
        // A call with the current state does nothing and raises no events unless force is set.
        if (value == _isExpanded && !force)
        {
            return;
        }
        
        OnPreExpand?.Invoke(this, value);
        _isExpanded = value;
        if (!_isExpanded)
        {
            _expandIcon.localRotation = Quaternion.Euler(0,0,0);
            GetComponent<RectTransform>().SetHeight(30);
            
            for (int i = 0; i < _content.childCount; i++)
            {
                _content.GetChild(i).gameObject.SetActive(false);
            }
        }
        else
        {
            _expandIcon.localRotation = Quaternion.Euler(0,0,-90);
            for (int i = 0; i < _content.childCount; i++)
            {
                _content.GetChild(i).gameObject.SetActive(true);
            }

            // Requires a UI_List on _content; Arrange runs on the now-visible children before the
            // content height is read.
            _content.GetComponent<UI_List>().Arrange();
            
            // Adds room for the header: a content height of 200 gives a category height of 238.
            GetComponent<RectTransform>().SetHeight(_content.GetComponent<RectTransform>().GetHeight() + 38);
        }
        OnExpand?.Invoke(_isExpanded);
    }

    public void FillContent(List<GameObject> group)
    {
        for (int i = 0; i < group.Count; i++)
        {
            group[i].transform.SetParent(_content.transform, false);
        }
    }

    public void SilentlyAddContent(GameObject go)
    {
        go.transform.SetParent(_content.transform, false);
    }
    protected override void OnReturnToFactory()
    {
        Cleanup();
        CloseAndClear();
        base.OnReturnToFactory();
    }
    public void ClearContent()
    {
        // Each pass returns the first child, which must carry a FactoryItemBehaviour; the loop
        // relies on that removing it from _content and stops after 10000 passes regardless.
        for (int i = 10000; _content.childCount > 0 && i > 0; i--)
        {
            _content.GetChild(0).GetComponent<FactoryItemBehaviour>().ForceReturnToFactory();
        }
    }

    public void CloseAndClear()
    {
        // Collapses directly rather than through SetExpand, so no OnPreExpand or OnExpand fires,
        // and the children are returned instead of hidden.
        _expandIcon.localRotation = Quaternion.Euler(0,0,0);
        GetComponent<RectTransform>().SetHeight(30);
        _isExpanded = false;
        ClearContent();
    }

    void Cleanup()
    {
        if (_localizedString != null) {
            _localizedString.StringChanged -= LocalizedStringOnStringChanged;
            _localizedString = null;
        }
        OnPreExpand = null;
        OnExpand = null;
    }

    private void OnDestroy()
    {
        Cleanup();
    }
}
