/*
 * Keeps a list of UIListItem rows spawned from a prefab through a SpawnFactory, and tracks at most
 * one selected row. Rows are hired by AddToList and returned by ClearList, and an optional
 * arranger lays them out again after each add and on every frame. Rows call SelectUIListItem on
 * click; it switches the selection or toggles off the same row, and raises OnSelect or OnDeselect.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;


public class UIList : MonoBehaviour
{
    [SerializeField]
    private UIListItem _item;

    [SerializeField]
    private bool _canDeselect;

    private SpawnFactory<UIListItem> _factory;

    private UIListItem _selected;
	
    public event Action<UIListItem> OnSelect;
    public event Action OnDeselect;

    [SerializeField]
	private UI_List _listArrenger;

    [SerializeField, FormerlySerializedAs("_poolParent"), Header("Factory Pool")]
    private Transform spawnParent;

    [SerializeField]
    private Transform pool;

    private void Awake()
    {
	    if (pool == null)
	    {
		    // A missing pool gets an inactive sibling object, so items parked there are hidden.
		    var newPool = new GameObject("pool");
		    newPool.transform.SetParent(transform.parent, false);
		    newPool.SetActive(false);
		    pool = newPool.transform;
	    }
        if (_factory == null)
        {
	        _factory = new SpawnFactory<UIListItem>(_item, spawnParent == null ? transform : spawnParent, 5, false, pool);
        }
    }

    public UIListItem AddToList()
    {
	    if (_factory == null)
	    {
		    // Fallback for when AddToList runs before Awake; this factory gets no pool transform.
		    _factory = new SpawnFactory<UIListItem>(_item, spawnParent == null ? transform : spawnParent, 5);
	    }
        UIListItem listItem = _factory.HireItem();

        if (_listArrenger != null)
        {
	        _listArrenger.Arrange();
        }
        return listItem;
    }

    public void ClearList()
    {
	    // Inactive rows are included, so hidden items under the list are returned too.
	    var children = GetComponentsInChildren<UIListItem>(true);

	    if (_selected != null)
	    {
		    _selected.Deselect();
		    _selected = null;
	    }

	    foreach (var child in children)
	    {
		    child.ForceReturnToFactory();
	    }

    }

    private void Update()
    {
	    if (_listArrenger != null)
	    {
	    	_listArrenger.Arrange();
	    }
    }

    public void SelectUIListItem(UIListItem item)
	{
		if (item != _selected)
		{
			if (_selected != null)
			{
				_selected.Deselect();
			}

			_selected = item;
			_selected.Select();
			OnSelect?.Invoke(_selected);
		}
		else
		{
		    // Clicking the selected row again deselects it and raises OnDeselect.
		    if (item != null)
		    {
			    _selected.Deselect();
			    _selected = null;
			    OnDeselect?.Invoke();
		    }
		}
	}
}
