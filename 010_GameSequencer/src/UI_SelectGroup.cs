/*
 * Keeps at most one selected child among its children that carry an IUISelect and tracks it by
 * child index in _selectionId, with -1 for none. SelectObject walks every child, selects the match
 * and deselects the rest. When notify is set it raises OnSelectionChange with the selected
 * GameObject, or with null on deselection.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class UI_SelectGroup : MonoBehaviour
{
    [SerializeField] private bool allowDeselection;
    [Serializable]
    public class OnChangeEvent : UnityEvent<GameObject>
    {
    }

    public OnChangeEvent OnSelectionChange;
    private int _selectionId = -1;
    
    public void SelectIndexWithoutNotification(int index, bool value)
    {
    }
    
    public void SelectIndex(int index, bool notify = true)
    {
        // Only an upper bound is checked, so index must not be negative.
        if (index < transform.childCount)
        {
            IUISelect selectObject = transform.GetChild(index).GetComponent<IUISelect>();
            if (selectObject != null)
            {
                SelectObject(selectObject, notify);
            }
        }
    }
    
    public void Deselect()
    {
        _selectionId = -1;
        // Without allowDeselection only the index is reset, and the children keep their selected
        // state.
        if (allowDeselection)
        {
            SelectObject(null, false);
        }
    }

    public void SelectObject(IUISelect uISelect, bool notify = true)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            IUISelect selectObject = transform.GetChild(i).GetComponent<IUISelect>();
            if (selectObject != null)
            {
                if (uISelect == selectObject)
                {
                    // Choosing the selected child again clears it only when deselection is allowed
                    // and notify is set; otherwise nothing changes.
                    if (allowDeselection && _selectionId == i && notify)
                    {
                        _selectionId = -1;
                        selectObject.Select(false);
                        if (notify)
                        {
                            OnSelectionChange?.Invoke(null);
                        }
                    }
                    else if (_selectionId != i)
                    {
                        selectObject.Select(true);
                        _selectionId = i;
                        if (notify)
                        {
                            OnSelectionChange?.Invoke(transform.GetChild(i).gameObject);
                        }
                    }
                }
                else
                {
                    selectObject.Select(false);
                }
            }
        }
    }

}
