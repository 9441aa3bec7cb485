/*
 * Builds the tutorial browser from a TutorialCollection, with one expandable category per
 * collection category, each filled with a click item per tutorial. Item ids encode position as
 * category * 100 + index, and both Callback and HighlightTutorial decode them to look up the
 * tutorial. Selecting an item deselects the others and opens the display, while deselecting closes
 * it. Listening to UITutorialDisplay.OnTutorialChange keeps the list's selection and expanded
 * category in step with whatever the display shows.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITutorialPanel : MonoBehaviour
{
    [SerializeField, Header("References")]
    private TutorialCollection tutorialCollection;

    [SerializeField] private UI_List categorylist;
    [SerializeField] private UITutorialDisplay Display;

    [SerializeField, Header("Factories")] 
    private UI_GenericListCatagory categoryPrefab;
    [SerializeField] private UIListItemClickEvents tutorialItemPrefab;
    [SerializeField] private Transform pool;
    [SerializeField] private Transform tempParent;

    [SerializeField, Header("Content parents")]
    private Transform categoryParent;
    
    private SpawnFactory<UI_GenericListCatagory> _categoryFactory;
    private SpawnFactory<UIListItemClickEvents> _tutorialItemFactory;
    private List<UIListItemClickEvents> _clickEvents = new List<UIListItemClickEvents>();
    private List<UI_GenericListCatagory> _categories = new List<UI_GenericListCatagory>();

    private void Awake()
    {
        // The category factory gets the category count, and the item factory below gets the total
        // tutorial count, matching how many items SetupContent hires.
        int maxCategoryCount = tutorialCollection.Categories.Count;
        
        _categoryFactory = new SpawnFactory<UI_GenericListCatagory>(categoryPrefab,
            tempParent, 
            maxCategoryCount,
            false, pool);
        
        int tutorialsCount = 0;
        for (int i = 0; i < tutorialCollection.Categories.Count; i++)
        {
            tutorialsCount += tutorialCollection.Categories[i].Tutorials.Count;
        }
        
        _tutorialItemFactory = new SpawnFactory<UIListItemClickEvents>(tutorialItemPrefab,
            tempParent, 
            tutorialsCount,
            false, pool);
    }

    private void Start()
    {
        SetupContent();
    }

    private void SetupContent()
    {
        for (int i = 0; i < tutorialCollection.Categories.Count; i++)
        {
            var cat = tutorialCollection.Categories[i];

            var category = _categoryFactory.HireItem(false);
            // Every expand or collapse re-arranges the outer list through OnCategoryExpand.
            category.OnExpand += OnCategoryExpand;   
            category.SetTitle(cat.Title);
            category.transform.SetParent(categoryParent, false);
            category.gameObject.SetActive(true);
            _categories.Add(category);

            List<GameObject> items = new List<GameObject>();
            
            for (int j = 0; j < cat.Tutorials.Count; j++)
            {
                var item = _tutorialItemFactory.HireItem(false);
                // Tutorial 5 of category 2 gets id 205.
                item.SetupClick(i * 100 + j, Callback);
                item.SetTitle(cat.Tutorials[j].Title);
                items.Add(item.gameObject);
                _clickEvents.Add(item);
            }
            
            category.FillContent(items);
        }
        
        categorylist.Arrange();
    }

    private void Callback(UIListItemClickEvents obj)
    {
        for (int i = 0; i < _clickEvents.Count; i++)
        {
            var evnt = _clickEvents[i];
            // The clicked item keeps its own state; all others are cleared without raising their
            // callbacks.
            if (evnt != obj)
            {
                evnt.SelectWithoutNotification(false);
            }
        }

        if (obj.Selected)
        {
            // Decodes the id: 205 / 100 gives category 2, leaving item 5. Ids under 100 are
            // category 0.
            int catSelectID = obj.CallbackID / 100;
            int itemSelectedID = Mathf.RoundToInt(obj.CallbackID - catSelectID * 100);
            if (obj.CallbackID < 100)
            {
                catSelectID = 0;
                itemSelectedID = obj.CallbackID;
            }
            
            var tutorial = tutorialCollection.Categories[catSelectID].Tutorials[itemSelectedID];
            Display.Open();
            Display.DisplayTutorial(tutorial);
        }
        else
        {
            // An item whose click left it unselected closes the display.
            Display.Close();
        }
    }

    private void UnSelectAll()
    {
        for (int i = 0; i < _clickEvents.Count; i++)
        {
            var evnt = _clickEvents[i];
            evnt.SelectWithoutNotification(false);
        }
    }

    /// <summary>
    /// Selects the item whose decoded id leads to this tutorial and expands its category.
    /// _categories was filled in collection order, so the decoded category index also indexes it.
    /// </summary>
    private void HighlightTutorial(TutorialItemAsset tutorial)
    {
        UnSelectAll();

        for (int i = 0; i < _clickEvents.Count; i++)
        {
            var evnt = _clickEvents[i];
            int catSelectID = evnt.CallbackID / 100;
            int itemSelectedID = Mathf.RoundToInt(evnt.CallbackID - catSelectID * 100);
            if (evnt.CallbackID < 100)
            {
                catSelectID = 0;
                itemSelectedID = evnt.CallbackID;
            }

            var selectItem = tutorialCollection.Categories[catSelectID].Tutorials[itemSelectedID];
            
            if (selectItem == tutorial)
            {
                evnt.SelectWithoutNotification(true);
                _categories[catSelectID].SetExpand(true, false);
            }
        }
    }

    private void OnEnable()
    {
        // Remove-then-add keeps a single subscription across repeated enables.
        UITutorialDisplay.OnTutorialChange -= UITutorialDisplayOnOnTutorialChange;
        UITutorialDisplay.OnTutorialChange += UITutorialDisplayOnOnTutorialChange;
    }

    private void OnDisable()
    {
        UITutorialDisplay.OnTutorialChange -= UITutorialDisplayOnOnTutorialChange;
    }

    private void UITutorialDisplayOnOnTutorialChange(TutorialItemAsset tutorial)
    {
        // Null arrives when the display finishes closing, so every item is deselected.
        if(tutorial == null)
        {
            UnSelectAll();
            return;
        }
        
        HighlightTutorial(tutorial);
    }

    /// <summary>
    /// Whether the category expanded or collapsed, the list is re-arranged to fit the new heights.
    /// </summary>
    private void OnCategoryExpand(bool obj)
    {
        categorylist.Arrange();
    }
}
