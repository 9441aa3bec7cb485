/*
 * Builds one ring of a radial map menu from pooled items and lays out the active items around its
 * centre on each update. Setup fixes the menu type, the parent item and the sub-menu opener. The
 * Add methods hire items from the factories created in Awake and configure them, and
 * OnReturnToFactory sends them back. CallUpdate activates the menu and, when it has children, runs
 * BehaviourUpdate. That method spaces children by angle, places them at a radius that grows as the
 * spacing shrinks, and handles hover and left-click for the child under the mouse.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class MapMenu : FactoryItemBehaviour
{
    [SerializeField] private Transform _mapTransformParent;
    [SerializeField] private MapMenuItem _prefab;
    [SerializeField] private MapMenuStatItem _statPrefab;
    [SerializeField] private Transform _itemPool;
    [SerializeField] private Transform _statPool;
    private MapMenuItem _parentItem;
    private SpawnFactory<MapMenuItem> _factory;
    private SpawnFactory<MapMenuStatItem> _statFactory;
    /// <summary>
    /// Custom items come from an inspector-configured factory, and Awake calls its Setup with 2.
    /// </summary>
    [SerializeField] private FactoryInspectorSetup<MapMenuItemCustom> _customFactory;
    /// <summary>
    /// A reused rotation matrix. BehaviourUpdate overwrites it for each child before placing that
    /// child.
    /// </summary>
    private Matrix4x4 _mat;
    private MenuType _menuType;
    /// <summary>
    /// Remembered so EndHover can be called on it when the hover moves to another item or leaves
    /// the band.
    /// </summary>
    private MapMenuItem _hoverItem;



    /// <summary>
    /// Handed to items from AddMenuItem so that activating one can open a nested menu of a given
    /// type at a position.
    /// </summary>
    private Func<Vector3, MenuType, MapMenuItem, MapMenu> _openSubMenu;

    public void Setup(MenuType menyType, MapMenuItem parentItem, Func<Vector3, MenuType, MapMenuItem, MapMenu> openSubMenu)
    {
        _menuType = menyType;
        _parentItem = parentItem;
        _openSubMenu = openSubMenu;
    }

    public void AddStat(string title, CreatureGuid creatureId, int stat)
    {
        MapMenuStatItem item = _statFactory.HireItem(false);
        item.Setup(title, creatureId, stat);
        // Stat items start at the local origin. BehaviourUpdate moves them onto the ring later.
        item.transform.localPosition = Vector3.zero;
        item.gameObject.SetActive(true);
    }

    public void AddToggleItem(bool toggleValue, Action<MapMenuItem, object> action, string title, string valueText = "", string subValueText = "", Sprite icon = null, object obj = null, bool fadeName = true, float scale = 1f)
    {
        MapMenuItem item = _factory.HireItem(false);
        // Toggle items carry toggleValue, and their range value is fixed at 1.
        item.Setup(action, obj, icon, title, valueText, subValueText, MapMenuItem.Type.Toggle, toggleValue, fadeName, 1f, false, scale);
        item.gameObject.SetActive(true);
    }

    public void AddItem(Action<MapMenuItem, object> action, string title, string valueText = "", string subValueText = "", Sprite icon = null, object obj = null, bool fadeName = true, bool closeMenuOnActivate = false, float scale = 1f)
    {
        MapMenuItem item = _factory.HireItem(false);
        item.Setup(action, obj, icon, title, valueText, subValueText, MapMenuItem.Type.Normal, false, fadeName, 1f, closeMenuOnActivate, scale);
        item.gameObject.SetActive(true);
    }

    public void AddMenuItem(MenuType menuType, Action<MapMenu, object> action, string title, string valueText = "", string subValueText = "", Sprite icon = null, object obj = null, bool fadeName = true, bool closeMenuOnActivate = false, float scale = 1f)
    {
        MapMenuItem item = _factory.HireItem(false);
        // Sub-menu items also receive the opener and the menu type for the menu they open.
        item.Setup(_openSubMenu, menuType, action, obj, icon, title, valueText, subValueText, MapMenuItem.Type.Normal, false, fadeName, 1f, closeMenuOnActivate, scale);
        item.gameObject.SetActive(true);
    }
    /// <summary>
    /// Same as the overload above, except that the menu type is given as a function rather than a
    /// fixed value.
    /// </summary>
    public void AddMenuItem(Func<MenuType> menuType, Action<MapMenu, object> action, string title, string valueText = "", string subValueText = "", Sprite icon = null, object obj = null, bool fadeName = true, bool closeMenuOnActivate = false, float scale = 1f)
    {
        MapMenuItem item = _factory.HireItem(false);
        item.Setup(_openSubMenu, menuType, action, obj, icon, title, valueText, subValueText, MapMenuItem.Type.Normal, false, fadeName, 1f, closeMenuOnActivate, scale);
        item.gameObject.SetActive(true);
    }

    
    
    /// <summary>
    /// Takes the same settings as the parameter-list AddItem, bundled in an ItemArgs.
    /// </summary>
    public void AddItem(ItemArgs args)
    {
        MapMenuItem item = _factory.HireItem(false);
        item.Setup(args.Action, args.Obj, args.Icon, args.Title, args.ValueText, args.SubValueText, MapMenuItem.Type.Normal, false, args.FadeName, 1f, args.CloseMenuOnActivate, args.Scale);
        item.gameObject.SetActive(true);
    }

    public void AddCustomItem(MapMenuItemCustomBehaviour itemPrefab, CreatureGuid creatureId)
    {
        MapMenuItemCustom item = _customFactory.Hire(false);
        item.Setup("name", creatureId, itemPrefab);
        item.gameObject.SetActive(true);
    }

    public void AddRangeItem(float rangeValue, Action<MapMenuItem, object> action, string title, string valueText = "", string subValueText = "", Sprite icon = null, object obj = null, bool fadeName = false, float scale = 1f)
    {
        MapMenuItem item = _factory.HireItem(false);
        // Range items pass rangeValue where the other Add methods pass 1f.
        item.Setup(action, obj, icon, title, valueText, subValueText, MapMenuItem.Type.Range, false, fadeName, rangeValue, false,1f);
        item.gameObject.SetActive(true);
    }

    protected override void OnReturnToFactory()
    {
        // Only children carrying a MapMenuItem are returned. After each return, i is stepped back
        // because the loop relies on ForceReturnToFactory removing the child and shifting later
        // children down one index.
        for (int i = 0; i < _mapTransformParent.childCount; i++)
        {
            MapMenuItem item = _mapTransformParent.GetChild(i).GetComponent<MapMenuItem>();
            if (item != null)
            {
                item.ForceReturnToFactory();
                i--;
            }
        }

        _menuType = MenuType.NONE;
        _parentItem = null;
        base.OnReturnToFactory();
    }

    private void Awake()
    {
        // The factories are created here, so no Add method may be called before Awake has run.
        _factory = new SpawnFactory<MapMenuItem>(_prefab, _mapTransformParent, 6, false, _itemPool);
        _statFactory = new SpawnFactory<MapMenuStatItem>(_statPrefab, _mapTransformParent, 6, false, _statPool);
        _customFactory.Setup(2);
    }

    private void OnEnable()
    {
        // Each time the menu is enabled, every child snaps to the menu's centre.
        for (int i = 0; i < _mapTransformParent.childCount; i++)
        {
            _mapTransformParent.GetChild(i).position = this.transform.position;
        }
    }

    public void CallUpdate(bool recieveInput)
    {
        // CallUpdate activates the menu itself, so callers only need to call it each frame.
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }
        if (_mapTransformParent.childCount == 0)
        {
            return;
        }
        BehaviourUpdate(recieveInput);
    }

    public void BehaviourUpdate(bool recieveInput)
    {
        int count = _factory.GetActiveChildCount();
        // A full ring shares 360 degrees among the active items: 6 items are 60 degrees apart.
        float deg = 360f / count;

        if (_menuType == MenuType.BRANCH)
        {
            // Branch menus allow 30 degrees per item, up to 220 in total. Min works on ints here,
            // so the division truncates: 4 items get 120/4 = 30, and 9 items get 220/9 = 24, not
            // 24.4.
            deg = Mathf.Min(30 * count, 220) / count;
        }

        int i = 0;
        Transform closestItem = null;
        float closestDot = 0;

        Vector2 localPos;
        // Converts the mouse position into this menu's local space. diff is its direction from the
        // centre and dist its distance.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this.GetComponent<RectTransform>(), MouseManager.Position, null, out localPos);
        Vector2 diff = localPos.normalized;
        float dist = localPos.magnitude;

        float minDist = 58;
        // The radius scales inversely with the spacing: 58*58/60 is about 56 for 6 items, and
        // 58*58/30 is about 112 for 12.
        float z = minDist * (minDist / deg) ;


        // The zoom transition blends ROOT menus from z+50 down to z, while other types stay at z.
        // The result never drops below 58. Example: a ROOT menu with 6 items at transition 0 gets
        // about 106; a non-root menu gets 56, raised to 58.
        float dist2 = Mathf.Max(Mathf.Lerp(z + (this._menuType == MenuType.ROOT ? 50f : 0f), z, CameraController.GetZoomTransition()), minDist) ;


        // The direction away from the parent becomes the centre of a branch fan. When a parent
        // item exists, the direction is measured from that item's parent instead. Only BRANCH
        // menus use startAngle.
        Vector2 parentDiff = (Vector2)(this.transform.position - this.transform.parent.position).normalized;
        if (_parentItem != null)
        {
            parentDiff = (Vector2)(this.transform.position - _parentItem.transform.parent.position).normalized;
            Debug.DrawRay(this.transform.position, parentDiff * 200f, Color.red);
        }
        float startAngle = Vector2Extension.DirectionalAngle(Vector2.up, parentDiff);

        
        for (int childIndex = 0; childIndex < _mapTransformParent.childCount; childIndex++)
        {
            Transform t = _mapTransformParent.GetChild(childIndex);
            if (t.gameObject.activeSelf)
            {
                // A child can become the hover candidate only while input is received, when it is
                // the best match so far, and when it lies within about 41 degrees of the mouse
                // direction (dot above 0.75).
                float dot = Vector2.Dot(diff, (Vector2)((t.position - this.transform.position).normalized));

                if (dot > closestDot && recieveInput)
                {
                    closestDot = dot;
                    if (dot > 0.75f)
                    {
                        closestItem = t;
                    }
                }



                if (_menuType == MenuType.BRANCH)
                {
                    float angle = startAngle;
                    // Centres the fan on startAngle. Example: 3 items at 30 degrees apart land at
                    // -30, 0 and +30 from it.
                    angle -= (deg * ((count - 1) * 0.5f));
                    angle += deg * i;
                    _mat.SetTRS(Vector3.zero, Quaternion.identity * Quaternion.Euler(0, 0, angle), Vector3.one);



                }
                else
                {
                    // Other menu types spread items round the full circle, starting from the
                    // menu's own rotation.
                    _mat.SetTRS(Vector3.zero, this.transform.rotation * Quaternion.Euler(0, 0, deg * i), Vector3.one);
                }
                // A MapMenuItem gets a target position to move toward. Any other child is placed
                // at that position directly.
                if (t.GetComponent<MapMenuItem>() != null)
                {
                    t.GetComponent<MapMenuItem>().SetTargetPos(_mat.MultiplyPoint(
                        new Vector3(0, dist2, 0)));
                }
                else
                {

                    t.localPosition = _mat.MultiplyPoint(new Vector3(0, dist2, 0));

                }
                // Only active children advance i, so inactive children leave no gap in the
                // spacing.
                i++;
            }
        }




        if (closestItem != null && closestItem.GetComponent<MapMenuItem>() != null)
        {
            float dot = Vector2.Dot(diff, (Vector2)(closestItem.position - this.transform.position).normalized);

            
            // Hover needs the mouse within a band around the ring, from dist2-40 to dist2+50, and
            // a tighter alignment (dot above 0.82). Example: with dist2 = 106, the distance must
            // be between 66 and 156.
            if (dist > dist2 - 40f && dist < dist2 + 50f && dot > 0.82f)
            {
                MapMenuItem temp = closestItem.GetComponent<MapMenuItem>();
                if (temp != _hoverItem)
                {
                    if(_hoverItem != null)
                    {
                        _hoverItem.EndHover();
                    }

                    _hoverItem = temp;
                    _hoverItem.StartHover();
                }
                // A click counts only while the item meets the hover conditions in this same
                // frame.
                if (MouseManager.LeftButton.WasPressed())
                {
                    closestItem.GetComponent<MapMenuItem>().LeftClick();
                }
            }
            else
            {
                if (_hoverItem != null)
                {
                    _hoverItem.EndHover();
                    _hoverItem = null;
                }
            }


        }
    }

    /// <summary>
    /// Defaults match the optional parameters of the parameter-list AddItem.
    /// </summary>
    public class ItemArgs
    {
        public Action<MapMenuItem, object> Action;
        public string Title;
        public string ValueText = "";
        public string SubValueText = "";
        public Sprite Icon;
        public object Obj;
        public bool FadeName = true;
        public bool CloseMenuOnActivate = false;
        public float Scale = 1f;
    }

    /// <summary>
    /// In BehaviourUpdate, BRANCH fans items around the parent direction, and ROOT adds 50 to one
    /// end of the radius blend. OnReturnToFactory resets the type to NONE.
    /// </summary>
    public enum MenuType
    {
        NONE,
        ROOT,
        SUBROOT,
        BRANCH,
        LIST,
    }
}
