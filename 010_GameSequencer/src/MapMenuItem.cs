/*
 * Drives one button of a radial map menu. A Setup call stores its callbacks, labels and menu type,
 * and the matching type state shows either an icon or value text. Each LateUpdate animates the
 * button from near the menu centre out to its target position, places and fades its title label,
 * and scales it while hovered. A left click goes to the current type state, which either runs the
 * activation callback, optionally closing every menu, or opens a submenu through the stored
 * opener. Items are pooled, so OnReturnToFactory clears per-use state and the next Setup fills it
 * again.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MapMenuItem : FactoryItemBehaviour
{
    /// <summary>
    /// Selects which TypeState handles display and clicks; Normal and Toggle hide the radial fill
    /// ring, Range shows it and Custom leaves it as it was.
    /// </summary>
    public enum Type
    {
        Normal,
        Toggle,
        Range,
        Custom
    }

    #region States
    /// <summary>
    /// Shared behaviour for every item type; subclasses set the radial ring in their Begin and then
    /// call this one.
    /// </summary>
    private class TypeState : SimpleState<MapMenuItem>
    {
        public TypeState(string name, MapMenuItem owner) : base(name, owner) { }
        public override void Begin()
        {
            // Without an icon the circle shows the value text instead, with the sub value, when
            // present, on a second smaller line: value "5" and sub value "max" give
            // "5\n<size=14>max</size>".
            if(_owner._icon == null)
            {
                _owner._iconImage.gameObject.SetActive(false);
                _owner._circleContetText.gameObject.SetActive(true);
                if (String.IsNullOrEmpty(_owner._subValueText))
                {
                    _owner._circleContetText.text = _owner._valueText;
                }
                else
                {
                    _owner._circleContetText.text = string.Format("{0}\n<size=14>{1}</size>", _owner._valueText, _owner._subValueText);
                }
                
            }
            else
            {
                _owner._circleContetText.gameObject.SetActive(false);
                _owner._iconImage.gameObject.SetActive(true);
                _owner._iconImage.sprite = _owner._icon;
                // _scale is the icon's scale at Setup times the scale argument, and it is applied
                // only in this icon branch.
                _owner._iconImage.transform.localScale = _owner._scale;
            }
            base.Begin();
        }

        /// <summary>
        /// Reading every value into locals first means the later steps use what was set at click
        /// time, even though ForceCloseAll and the callbacks run in between.
        /// </summary>
        public virtual void LeftClick()
        {
            //ineffective, but we need to store all data
            MapMenuItem owner = _owner;
            // A menu-type getter from the third Setup overload wins over the fixed type, so the
            // target menu can be chosen at click time.
            MapMenu.MenuType menuType = owner._getMenuType != null ? owner._getMenuType() : owner._menuType;
            Vector3 position = owner.transform.position;
            object obj = owner._obj;
            bool closeOnActivate = owner._closeOnActivate;
            Func<Vector3, MapMenu.MenuType, MapMenuItem, MapMenu> openSubMenu = owner._openSubMenu;
            Action<MapMenuItem, object> onActivate = owner._onActivate;
            Action<MapMenu, object> onOpen = owner._onOpen;
            // NONE means a plain action: the callback gets a null item when the menus are about to
            // close, then every menu closes and the board tool returns to its default.
            if (menuType == MapMenu.MenuType.NONE)
            {
                if(onActivate != null)
                    onActivate(closeOnActivate? null: owner, obj);
                if (closeOnActivate)
                {
                    MapMenuManager.ForceCloseAll();
                    BoardToolManager.CurrentTool.SwitchToOwnDefaultTool();
                }
            }
            else
            {
                // ROOT and SUBROOT start a fresh stack: with every menu closed and a null parent,
                // the new menu becomes its bottom. Other types keep this item as parent, and
                // MapMenuManager pops back to this item's menu before pushing.
                if (menuType == MapMenu.MenuType.ROOT || menuType == MapMenu.MenuType.SUBROOT)
                {
                    MapMenuManager.ForceCloseAll();
                    owner = null; //we don't want to leave the root
                }
                MapMenu menu = openSubMenu(position, menuType, owner);

                if(onOpen != null)
                    onOpen(menu, obj);
            }
        }

        public virtual void RightClick()
        {
        }
    }

    private class NormalTypeState : TypeState
    {
        public NormalTypeState(MapMenuItem owner) : base("Normal", owner) { }

        public override void Begin()
        {
            _owner._radialCircle.gameObject.SetActive(false);
            base.Begin();
        }
    }

    private class ToggleTypeState : TypeState
    {
        public ToggleTypeState(MapMenuItem owner) : base("Toggle", owner) { }

        public override void Begin()
        {
            _owner._radialCircle.gameObject.SetActive(false);
            base.Begin();
        }

        /// <summary>
        /// The toggle flips before the shared click logic, so the highlight colour has already
        /// changed when the callback runs.
        /// </summary>
        public override void LeftClick()
        {
            _owner.SwitchToggle(!_owner._toggleOn);
            base.LeftClick();
        }
    }

    private class RangeTypeState : TypeState
    {
        public RangeTypeState(MapMenuItem owner) : base("Scaler", owner) { }

        public override void Begin()
        {
            _owner._radialCircle.gameObject.SetActive(true);
            base.Begin();
        }

        public override void LeftClick()
        {
            base.LeftClick();
        }

        public override void RightClick()
        {
            base.RightClick();
        }
    }

    private class CustomTypeState : TypeState
    {
        public CustomTypeState(MapMenuItem owner) : base("Custom", owner) { }

        public override void Begin()
        {
            base.Begin();
        }

        public override void LeftClick()
        {
            base.LeftClick();
        }

        public override void RightClick()
        {
            base.RightClick();
        }
    }
    #endregion

    /// <summary>
    /// Holds one TypeState per Type, registered in Awake; each Setup switches to the requested one
    /// and runs its Begin.
    /// </summary>
    private SimpleStateMachine<TypeState, Type> _typeState = new SimpleStateMachine<TypeState, Type>();

    [SerializeField]
    private AnimationCurve _appearCurve;
    [SerializeField]
    private Image _iconImage;
    [SerializeField]
    private TextMeshProUGUI _textMesh;
    [SerializeField]
    private TextMeshProUGUI _circleContetText;

    /// <summary>
    /// Highlight circle colours for toggle on and off, applied by SwitchToggle.
    /// </summary>
    [SerializeField]
    private Color _offColor;
    [SerializeField]
    private Color _onColor;
    [SerializeField]
    private Color _ringColor;

    [SerializeField]
    private Image _highlightCircle;
    [SerializeField]
    protected Image _radialCircle;

    /// <summary>
    /// Speed factor for the appear curve; OnEnable replaces this default with a random 2.7 to 4.5,
    /// so items in one menu finish their entry at slightly different times.
    /// </summary>
    private float _moveMult = 50;
    private bool _fadeName = true;

    private Action<MapMenuItem, object> _onActivate;
    private Action<MapMenu, object> _onOpen;

    private object _obj;

    private MapMenu.MenuType _menuType;
    private Func<MapMenu.MenuType> _getMenuType;

    private string _title;
    private string _valueText;
    private string _subValueText;
    private Sprite _icon;

    private Vector3 _origScale;
    private Vector3 _scale;
    protected Vector3 _targetPositon;
    /// <summary>
    /// Current title alpha, eased toward 1 while hovered and toward 0 otherwise in LateUpdate.
    /// </summary>
    private float textAlphaAmount = 0;

    private bool _isToggleButton = false;
    private bool _toggleOn = false;

    private bool _closeOnActivate = false;
    private Action _onCloseOnActive;

    private Func<Vector3, MapMenu.MenuType, MapMenuItem, MapMenu> _openSubMenu;

    protected virtual float HoverScale()
    {
        return 1.25f;
    }

    public MapMenu GetMapMenu()
    {
        return GetComponentInParent<MapMenu>();
    }

    /// <summary>
    /// Setup for an action item: the menu type is NONE, so a click runs action and no submenu
    /// opens. rangeValue is clamped into the ring's 0 to 1 fill, so 1.5 fills it fully.
    /// </summary>
    public void Setup(Action<MapMenuItem, object> action, object obj, Sprite icon, string title, string valueText = "", string subValueText = "", Type type = Type.Normal, bool toggleValue = false, bool fadeName = true, float rangeValue = 1f, bool closeOnActivate = false, float scale = 1f)
    {
        _fadeName = fadeName;
        _onActivate = action;

        _menuType = MapMenu.MenuType.NONE;
        _title = title;
        _valueText = valueText;
        _subValueText = subValueText;
        _icon = icon;
        _obj = obj;

        _closeOnActivate = closeOnActivate;

        _radialCircle.fillAmount = Mathf.Clamp01(rangeValue);

        // The icon's current scale is the base, and OnReturnToFactory restores it, so a reused
        // item does not compound the multiplier: base 1 and scale 0.8 give 0.8 each time.
        _origScale = _iconImage.transform.localScale;
        _scale = _origScale * scale;
        // Begin reads _icon, _valueText, _subValueText and _scale, so it must run after they are
        // stored.
        UpdateTitleText(_title);
        SwitchToggle(toggleValue);
        _typeState.SwitchState(type);
        _typeState.GetState().Begin();

        // As the last sibling the item draws above earlier ones, and a zero timer restarts the
        // appear animation.
        transform.SetAsLastSibling();
        animTimer = 0;
    }

    /// <summary>
    /// Setup for an item that opens a submenu of a fixed menuType through openSubMenu; action
    /// receives the opened menu.
    /// </summary>
    public void Setup(Func<Vector3, MapMenu.MenuType, MapMenuItem, MapMenu> openSubMenu, MapMenu.MenuType menuType, Action<MapMenu, object> action, object obj, Sprite icon, string title, string valueText = "", string subValueText = "", Type type = Type.Normal, bool toggleValue = false, bool fadeName = true, float rangeValue = 1f, bool closeOnActivate = false, float scale = 1f)
    {
        _openSubMenu = openSubMenu;

        _fadeName = fadeName;
        _onOpen = action;

        _menuType = menuType;
        _title = title;
        _valueText = valueText;
        _subValueText = subValueText;
        _icon = icon;
        _obj = obj;

        _closeOnActivate = closeOnActivate;

        _radialCircle.fillAmount = Mathf.Clamp01(rangeValue);

        _origScale = _iconImage.transform.localScale;
        _scale = _origScale * scale;
        UpdateTitleText(_title);
        SwitchToggle(toggleValue);
        _typeState.SwitchState(type);
        _typeState.GetState().Begin();

        transform.SetAsLastSibling();
        animTimer = 0;
    }

    /// <summary>
    /// Like the previous overload, but getMenuType is called on each click to choose the menu type.
    /// </summary>
    public void Setup(Func<Vector3, MapMenu.MenuType, MapMenuItem, MapMenu> openSubMenu, Func<MapMenu.MenuType> getMenuType, Action<MapMenu, object> action, object obj, Sprite icon, string title, string valueText = "", string subValueText = "", Type type = Type.Normal, bool toggleValue = false, bool fadeName = true, float rangeValue = 1f, bool closeOnActivate = false, float scale = 1f)
    {
        _openSubMenu = openSubMenu;

        _fadeName = fadeName;
        _onOpen = action;

        _getMenuType = getMenuType;
        _title = title;
        _valueText = valueText;
        _subValueText = subValueText;
        _icon = icon;
        _obj = obj;

        _closeOnActivate = closeOnActivate;

        _radialCircle.fillAmount = Mathf.Clamp01(rangeValue);

        _origScale = _iconImage.transform.localScale;
        _scale = _origScale * scale;
        UpdateTitleText(_title);
        SwitchToggle(toggleValue);
        _typeState.SwitchState(type);
        _typeState.GetState().Begin();

        transform.SetAsLastSibling();
        animTimer = 0;
    }

    /// <summary>
    /// Clears per-use data before the item goes back to the pool and resets the icon scale to the
    /// base captured by the last Setup.
    /// </summary>
    protected override void OnReturnToFactory()
    {
        _onActivate = null;
        _onOpen = null;
        _menuType = MapMenu.MenuType.NONE;
        _getMenuType = null;
        _title = "";
        _icon = null;
        _textMesh.text = "";
        _isToggleButton = false;
        _onCloseOnActive = null;
        _closeOnActivate = false;
        _iconImage.transform.localScale = _origScale;
    }

    /// <summary>
    /// Forcing the mesh update makes GetRenderedValues measure the new text, and the label's rect
    /// is then sized to the rendered width and height.
    /// </summary>
    public void UpdateTitleText(string text)
    {
        _textMesh.SetText(text, true);
        _textMesh.ForceMeshUpdate(true, true);
        Vector2 renderValues = _textMesh.GetRenderedValues(false);
        _textMesh.GetComponent<RectTransform>().sizeDelta = renderValues;
        _textMesh.GetComponent<RectTransform>().ForceUpdateRectTransforms();
    }

    private void SwitchToggle(bool value)
    {
        _toggleOn = value;
        if (value)
        {
            _highlightCircle.color = _onColor;
        }
        else
        {
            _highlightCircle.color = _offColor;
        }
    }

    private void OnEnable()
    {
        _moveMult = UnityEngine.Random.Range(2.7f, 4.5f);
        animTimer = 0;
    }

    public void SetTargetPos(Vector3 pos)
    {
        _targetPositon = pos;
    }

    protected virtual Vector3 GetTargetPosition()
    {
        return _targetPositon;
    }

    /// <summary>
    /// Items start a quarter of the way from the menu centre to their target; a target of (100, 0)
    /// starts at (25, 0).
    /// </summary>
    protected virtual Vector3 GetStartPosition()
    {
        return Vector3.Lerp(Vector3.zero, _targetPositon, 0.25f);
    }

    /// <summary>
    /// Unit direction from the menu centre to this item's current anchored position.
    /// </summary>
    protected Vector2 GetGetItemMoveDirection()
    {
        return GetComponent<RectTransform>().anchoredPosition.normalized;
    }

    /// <summary>
    /// Per-frame hook called from LateUpdate before the position is animated; subclasses refresh
    /// their visuals here.
    /// </summary>
    public virtual void OnUpdate()
    {
    }

    private float animTimer = 0;
    private void LateUpdate()
    {
        // The label sits on the far side of the item from the centre. For direction (1, 0) the
        // pivot is (0, 0.5) and the anchor lies half the item width plus 10 to the right, so the
        // text grows outward. A zero target gives pivot (0.5, 0.5) at the item centre.
        Vector2 itemPosNorm = GetTargetPosition();
        itemPosNorm.Normalize();
        _textMesh.GetComponent<RectTransform>().pivot = (-itemPosNorm + Vector2.one) * 0.5f;
        _textMesh.GetComponent<RectTransform>().anchoredPosition = itemPosNorm * (GetComponent<RectTransform>().rect.width * 0.5f + 10);

        OnUpdate();

        // LerpUnclamped lets the appear curve overshoot the target; the curve is sampled at
        // elapsed time times _moveMult, so 0.2 s at 3 reads it at 0.6.
        animTimer += Time.deltaTime;
        GetComponent<RectTransform>().anchoredPosition = Vector3.LerpUnclamped(GetStartPosition(), GetTargetPosition(), _appearCurve.Evaluate(animTimer * _moveMult));

        if (_isHovering)
        {
            // Hovering fades the title in at 10 per second, about 0.1 s; leaving fades it out at 2
            // per second, 0.5 s.
            float scale = HoverScale();
            transform.localScale = new Vector3(scale, scale, scale);

            if (_fadeName)
            {
                textAlphaAmount = Mathf.Clamp01(textAlphaAmount + Time.deltaTime * 10);
            }
        }
        else
        {
            transform.localScale = Vector3.one;

            if (_fadeName)
            {
                textAlphaAmount = Mathf.Clamp01(textAlphaAmount - Time.deltaTime * 2);
            }
        }
        // With fading off the title stays fully visible.
        if(!_fadeName)
        {
            textAlphaAmount = 1;
        }
        _textMesh.alpha = textAlphaAmount;
    }

    private bool _isHovering = false;
    public void StartHover()
    {
        _isHovering = true;
    }

    public void EndHover()
    {
        _isHovering = false;
    }

    /// <summary>
    /// The active type state decides what a click does.
    /// </summary>
    public void LeftClick()
    {
        _typeState.GetState().LeftClick();
    }

    public void RightClick()
    {
    }

    /// <summary>
    /// States are registered here, before any Setup can switch to them.
    /// </summary>
    private void Awake()
    {
        _typeState.AddState(Type.Normal, new NormalTypeState(this));
        _typeState.AddState(Type.Toggle, new ToggleTypeState(this));
        _typeState.AddState(Type.Range, new RangeTypeState(this));
        _typeState.AddState(Type.Custom, new CustomTypeState(this));
    }
}
