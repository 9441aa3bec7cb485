/*
 * A search results list backed by a pool. A search change clears the current rows and, for a
 * non-empty string, raises OnSearchChangeEvent so listeners can add rows through AddItem. Each row
 * is tracked in _itemsInUse until the next ClearList returns it to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISearchList : MonoBehaviour
{
	[SerializeField] private Transform _contentParent;
	[SerializeField] private UISearchListItem _prefab;
	
	private SpawnFactory<UISearchListItem> _factory;
	private readonly List<UISearchListItem> _itemsInUse = new List<UISearchListItem>();
	[Serializable] public class StringEvent : UnityEngine.Events.UnityEvent<string>{}
	
	public StringEvent OnSearchChangeEvent;

	void Awake()
	{
		_factory = new SpawnFactory<UISearchListItem>(_prefab, _contentParent, 10); 
	}

	public void OnSeachChange(string value)
	{
		ClearList();
		// A null or empty search only clears the list and raises no event.
		if (string.IsNullOrEmpty(value))
		{
			return;
		}
		
		OnSearchChangeEvent?.Invoke(value);
	}

	public void ClearList()
	{
		for (int i = 0; i < _itemsInUse.Count; i++)
		{
			_itemsInUse[i].ForceReturnToFactory();
		}
		_itemsInUse.Clear();
	}

	public UISearchListItem AddItem()
	{
		// The factory is created in Awake, so AddItem returns null before then.
		if (_factory != null)
		{
			var item = _factory.HireItem();
			item.transform.position = new Vector3(item.transform.position.x, item.transform.position.y, 0);
			// Each new row is placed after the existing ones.
			item.transform.SetAsLastSibling();
			item.gameObject.SetActive(true);
			_itemsInUse.Add(item);
			return item;
		}

		return null;
	}
}
