/*
 * Keeps a stack of open map menus hired from a pool of MapMenu instances. OpenMenu closes
 * everything and opens a root menu, and items open further menus through OpenSubMenu. Back and
 * ForceCloseAll pop menus, returning them to the pool and showing the menu beneath. The manager's
 * own transform anchors the root menu on screen and tracks a world point each frame when one was
 * given. It also lends out one shared instance per custom item prefab.
 */
using Bounce.Singletons;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapMenuManager : SingletonBehaviour<MapMenuManager>
{
    [SerializeField]
    private MapMenu _prefab;
    [SerializeField]
    private Transform poolParent;
    [SerializeField]
    private Transform menuParent;

    /// <summary>
    /// The top of the stack is the current menu; the list below holds the same menus so Update can
    /// reach every open one.
    /// </summary>
    private Stack<MapMenu> _menuStack = new Stack<MapMenu>();

    private SpawnFactory<MapMenu> _factory;

    private List<MapMenu> _allOpenMenus = new List<MapMenu>();

    [SerializeField]
    private Transform customItemPool;

    private Vector3 _position = Vector3.zero;
    private bool _isWorldPos = true;

    /// <summary>
    /// Always starts from an empty stack, which is why the parent item can be null.
    /// </summary>
    public static MapMenu OpenMenu(Vector3 pos, bool isWorldPosition = true)
    {
        Instance.CloseAll();
        return Instance.OpenUpMapMenu(pos, isWorldPosition, MapMenu.MenuType.ROOT, null);
    }

    private static MapMenu OpenSubMenu(Vector3 position, MapMenu.MenuType menuType, MapMenuItem parentItem)
    {
        return Instance.OpenUpMapMenu(position, false, menuType, parentItem);
    }

    public static void ForceCloseAll()
    {
        Instance.CloseAll();
    }

    public static void Back()
    {
        Instance.GoBack();
    }

    public static bool IsOpen
    {
        get
        {
            return Instance._menuStack.Count > 0;
        }
    }

    /// <summary>
    /// parentItem may be null only when the stack is empty, because otherwise the pop loop calls
    /// parentItem.GetMapMenu().
    /// </summary>
    private MapMenu OpenUpMapMenu(Vector3 pos, bool isWorldPosition, MapMenu.MenuType type, MapMenuItem parentItem)
    {
        MapMenu mapMenu = _factory.HireItem();

        // The first menu sits at the manager's origin. For screen positions the manager itself
        // moves to pos, while for world positions Update keeps it on the point's screen
        // projection.
        if (_menuStack.Count == 0)
        {
            mapMenu.transform.localPosition = Vector3.zero;

            if (!isWorldPosition)
            {
                transform.position = pos;
            }
            
            _position = pos;
            _isWorldPos = isWorldPosition;
        }
        else
        {
            // Later menus are placed directly, with a world point converted to screen space first.
            if(isWorldPosition)
            {
                mapMenu.transform.position = RectTransformUtility.WorldToScreenPoint(CameraController.GetCamera(), pos);
            }
            else
            {
                mapMenu.transform.position = pos;
            }
        }
        
        // Opening anything but a BRANCH hides the current top menu.
        if (_menuStack.Count > 0 && type != MapMenu.MenuType.BRANCH)
        {
            _menuStack.Peek().gameObject.SetActive(false);
        }

        // Menus above the parent item's menu are popped so the new menu stacks right on it; the
        // counter caps this at 10 pops.
        int loopCheck = 10;
        while (_menuStack.Count > 0 && _menuStack.Peek() != parentItem.GetMapMenu() && loopCheck > 0)
        {
            RemoveFromStack();
            loopCheck--;
        }

        if(loopCheck <= 0)
        {
            Debug.LogWarning("Menus went on a loop");
        }

        _menuStack.Push(mapMenu);
        _allOpenMenus.Add(mapMenu);

        mapMenu.Setup(type, parentItem, OpenSubMenu);

        LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
        // The new menu is returned inactive.
        mapMenu.gameObject.SetActive(false);

        return mapMenu;
    }

    private void GoBack()
    {
        if(_menuStack.Count > 0)
        {
            RemoveFromStack();
        }
    }

    /// <summary>
    /// Pops the top menu back to the pool and shows the one beneath it again.
    /// </summary>
    private void RemoveFromStack()
    {
        MapMenu menu = _menuStack.Pop();
        menu.ForceReturnToFactory();
        _allOpenMenus.Remove(menu);

        if (_menuStack.Count > 0)
        {
            _menuStack.Peek().gameObject.SetActive(true);
        }
    }

    private void CloseAll()
    {
        while (_menuStack.Count > 0)
        {
            GoBack();
        }
    }

    /// <summary>
    /// The manager starts at screen centre; the factory parents menus under menuParent and keeps
    /// pooled ones under poolParent.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _factory = new SpawnFactory<MapMenu>(_prefab, menuParent, 3, poolParent: poolParent);
        transform.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);
    }
    // Start is called before the first frame update
    void Start()
    {
    }

    private Dictionary<GameObject, MapMenuItemCustomBehaviour> _customItemInstances = new Dictionary<GameObject, MapMenuItemCustomBehaviour>();

    // Update is called once per frame
    void Update()
    {
        // Follows the world anchor each frame so the root menu stays over it as the camera moves.
        if(_isWorldPos)
        {
            transform.position = RectTransformUtility.WorldToScreenPoint(CameraController.GetCamera(), _position);
        }
        // Hidden menus lower in the stack are updated too.
        for(int i = 0; i < _allOpenMenus.Count; i++)
        {
            _allOpenMenus[i].CallUpdate(true);
        }
    }

    /// <summary>
    /// One instance per prefab: created on the first request, deactivated in the pool and
    /// initialised once with OnCreateInstance. Later calls return that same instance.
    /// </summary>
    public MapMenuItemCustomBehaviour GetCustomInstance(GameObject prefab)
    {
        if (!_customItemInstances.ContainsKey(prefab))
        {
            GameObject newInstance = Instantiate(prefab, customItemPool, false);
            MapMenuItemCustomBehaviour behaviour = newInstance.GetComponent<MapMenuItemCustomBehaviour>();
            _customItemInstances.Add(prefab, behaviour);
            newInstance.SetActive(false);
            behaviour.OnCreateInstance();
        }
        return _customItemInstances[prefab];
    }

    /// <summary>
    /// The instance stays in the dictionary, so it is reused rather than destroyed.
    /// </summary>
    public void ReturnCustomInstance(MapMenuItemCustomBehaviour instance)
    {
        GameObject go = instance.gameObject;
        go.SetActive(false);
        go.transform.SetParent(customItemPool, false);
    }
}
