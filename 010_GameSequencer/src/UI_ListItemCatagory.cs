/*
 * A pooled, collapsible category that builds its rows on demand from an AssetDb group. Setup
 * stores the group and the factories. Expanding hires one UI_ListIconItem for each entry that is
 * not deprecated and stacks the rows 50 units apart; collapsing returns them all to their
 * factories. When hired, each change asks the enclosing UI_List to rearrange.
 */
using System.Text;
using Bounce.Unmanaged;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_ListItemCatagory : FactoryItemBehaviour
{
    [SerializeField] private TextMeshProUGUI _TXT_title;
    [SerializeField] private RectTransform _expandIcon;
    [SerializeField] private Transform _content;
    private SpawnFactory<UI_ListItemCatagory> _catagoryFactory;
    private SpawnFactory<UI_ListIconItem> _itemFactory;
    private AssetDb.DbGroup _group;
    private bool _isExpanded;
    
    private void Awake()
    {
        // The collapse path never touches _group, so this works before Setup, but expanding needs
        // Setup first.
        SetExpand(false);
    }

    public Transform GetContentParent()
    {
        return _content;
    }

    public void SetTitle(string title)
    {
        _TXT_title.text = title;
    }
    
    public void Setup(AssetDb.DbGroup group, SpawnFactory<UI_ListItemCatagory> catagoriesFactory, SpawnFactory<UI_ListIconItem> itemsFactory)
    {
        _itemFactory = itemsFactory;
        _catagoryFactory = catagoriesFactory;
        _group = group;
    }
    
    public void ToggleExpand()
    {
        SetExpand(!_isExpanded);
    }
    /// <summary>
    /// There is no same-state check, so each call with true fills the content again from the group.
    /// </summary>
    public void SetExpand(bool value)
    {
        _isExpanded = value;
        if (!_isExpanded)
        {
            _expandIcon.localRotation = Quaternion.Euler(0,0,0);
            GetComponent<RectTransform>().SetHeight(30);
            ClearContent();
            for (int i = 0; i < _content.childCount; i++)
            {
                _content.GetChild(i).gameObject.SetActive(false);
            }
        }
        else
        {
            _expandIcon.localRotation = Quaternion.Euler(0,0,-90);
            FillContent(_group);
            for (int i = 0; i < _content.childCount; i++)
            {
                _content.GetChild(i).GetComponent<RectTransform>().anchoredPosition = new Vector2(0,i*-50);
                _content.GetChild(i).gameObject.SetActive(true);
            }
            
            // 50 units per row plus 50 for the header: 3 rows give 200.
            GetComponent<RectTransform>().SetHeight(50*_content.childCount + 50);
        }

        // Only a hired category asks the UI_List above it to rearrange.
        if (IsHired)
        {
            GetComponentInParent<UI_List>().Arrange();
        }
    }
    private StringBuilder str = new StringBuilder();
    public void FillContent(AssetDb.DbGroup group)
    {
        for (int j = 0; j < group.Entries.Count; j++)
        {
            AssetDb.DbEntry entry = group.Entries[j];
            if (!entry.IsDeprecated)
            {
                UI_ListIconItem itm = 
                    _itemFactory.HireItem(false);
                itm.SetTitle(entry.Name);
                itm.SetDescription(entry.Description);
                itm.SetData(entry.Id);
                str.Clear();
                // Builds the description from at most the first three tags, each followed by two
                // spaces: tags a, b, c, d give "a  b  c  ". The shared str builder is cleared for
                // each entry.
                for (int i = 0; i < 3; i++)
                {
                    if (entry.Tags.Length > i)
                    {
                        str.Append(entry.Tags[i]);
                        str.Append("  ");
                    }
                }
                itm.SetDescription(str.ToString());
                itm.transform.SetParent(_content.transform, false);
            }
        }
    }

    protected override void OnReturnToFactory()
    {
        ClearContent();
        base.OnReturnToFactory();
    }

    public void ClearContent()
    {
        // Returns child 0 until _content is empty or 10000 passes have run.
        for (int i = 10000; _content.childCount > 0 && i > 0; i--)
        {
            _content.GetChild(0).GetComponent<FactoryItemBehaviour>().ForceReturnToFactory();
        }
    }
}
