/*
 * Shows a horizontal strip of pooled items and slides it so the selected item comes into view.
 * Items come from a SpawnFactory created on first use and are parented under the list. SelectIndex
 * sets a target x of index times -38 and rescales the children, and Update eases the mover toward
 * that target every frame.
 */
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

public class UIScrollableList : MonoBehaviour
{
    [SerializeField] 
    private Transform _poolParent;
    [SerializeField] 
    private UI_List _listParent;
    [SerializeField] 
    private RectTransform _moverRect;
    [SerializeField]
    private FactoryItemBehaviour prefab;
	[SerializeField]
	private int _visibleIcons = 3;

    private Vector2 targetLocation = Vector3.zero;
    private int _selectedIndex;
    private SpawnFactory<FactoryItemBehaviour> _factory;

    private SpawnFactory<FactoryItemBehaviour> Factory
    {
        get
        {
            if (_factory == null)
            {
                _factory = new (prefab, _listParent.transform, 10, poolParent:_poolParent);
            }
            return _factory;
        }
    }

    public void Arrange()
    {
        _listParent.Arrange();
    }

    private void Update()
    {
        // Moves a deltaTime*10 fraction of the remaining distance each frame, about a sixth at 60
        // frames per second, so the slide slows as it nears the target. The y position is kept.
        _moverRect.anchoredPosition = Vector2.Lerp(_moverRect.anchoredPosition, new Vector2(targetLocation.x, _moverRect.anchoredPosition.y), Time.deltaTime * 10f);
    }

    public T HireItem<T>(bool setActive = false)
        where T : Component
    {
        var result = Factory.HireItem(setActive);
        var comp = result.GetComponent<T>();
        // A hired item without the requested component is returned to the pool, and null is
        // returned.
        if (comp == null)
        {
            result.ForceReturnToFactory();
            return null;
        }

        return comp;
    }
    public void ClearAll()
    {
        var stuffies = _listParent.GetComponentsInChildren<FactoryItemBehaviour>();
        foreach (var stuffie in stuffies)
        {
            stuffie.ForceReturnToFactory();
        }
    }
    
    public void SelectIndex(int index)
    {
        targetLocation = new Vector2(index * -38, _moverRect.anchoredPosition.y);
        for (var i = 0; i < _listParent.transform.childCount; i++)
        {
            var rect_transform = _listParent.transform.GetChild(i);
            if (i == index)
            {
                // Children are matched to indices by hierarchy order. The chosen child is scaled
                // to 1.5 and the rest to 0.85; for example, index 2 also moves the strip to x =
                // -76.
                rect_transform.localScale = Vector3.one * 1.5f;
                continue;
            }

            rect_transform.localScale = Vector3.one * .85f;
		}
    }
}
