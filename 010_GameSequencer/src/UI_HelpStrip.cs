/*
 * Builds one help strip row from pooled icon and text-button items placed under a shared parent,
 * next to a helper text label. Callers add items and then call Arrange, which gives each child a
 * negative x offset equal to the summed widths of the children before it. Returning the strip to
 * its factory also returns the active pooled items under the icon parent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;


public class UI_HelpStrip : FactoryItemBehaviour
{
    [SerializeField] private FactoryItemBehaviour _icon;
    [SerializeField] private FactoryItemBehaviour _textIcon;

    [SerializeField] private Transform _pool;
    [SerializeField] private Transform _iconParents;
    [SerializeField] private TextMeshProUGUI _helperText;

    [Header("Mouse icons")]
    [SerializeField] private Sprite _icon_leftMouse;
    [SerializeField] private Sprite _icon_middleMouse;
    [SerializeField] private Sprite _icon_rightMouse;

    [Header("Other icons")]
    [SerializeField] private Sprite _plus;

    private SpawnFactory<FactoryItemBehaviour> _iconFactory;
    private SpawnFactory<FactoryItemBehaviour> _textIconFactory;

    public class HelpGroup
    {
        public string title = "";
    }

    public enum MouseButton { LEFT, MIDDLE, RIGHT }

    

    void Awake()
    {
        // Both factories are given _pool; AddIcon and AddTextButton then reparent each hired item
        // under _iconParents.
        _iconFactory = new SpawnFactory<FactoryItemBehaviour>(_icon, _pool, 3);
        _textIconFactory = new SpawnFactory<FactoryItemBehaviour>(_textIcon, _pool, 3);
    }

    public void SetHelperText(string text)
    {
        _helperText.text = text;
    }

    public void AddTextButton(string text, float width)
    {
        FactoryItemBehaviour icon = _textIconFactory.HireItem();
        icon.GetComponentInChildren<TextMeshProUGUI>().text = text;
        // Only the width is replaced and the prefab's height is kept; the position is reset to
        // zero, so Arrange must run afterwards to place the item.
        Vector2 a = icon.GetComponent<RectTransform>().sizeDelta;
        a = new Vector2(width, a.y);
        icon.GetComponent<RectTransform>().sizeDelta = a;
        icon.transform.SetParent(_iconParents, false);
        icon.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        icon.gameObject.SetActive(true);
    }

    public void AddPluss()
    {
        // The plus glyph is 24 by 10, while mouse icons are 24 by 32.
        AddIcon(_plus, new Vector2(24, 10));
    }

    public void AddMouseButton(MouseButton button)
    {
        // s stays null for an enum value outside the three cases, which gives an icon with no
        // sprite.
        Sprite s = null;
        switch (button)
        {
            case MouseButton.LEFT:
                s = _icon_leftMouse;
                break;
            case MouseButton.MIDDLE:
                s = _icon_middleMouse;
                break;
            case MouseButton.RIGHT:
                s = _icon_rightMouse;
                break;
        }

        AddIcon(s, new Vector2(24, 32));
    }

    public void Arrange()
    {
        float offset = 0;
        // Starts at 1 so child 0 keeps its x; e.g. widths 24, 40 and 24 put children 1 and 2 at
        // -24 and -64, with y preserved.
        for (int i = 1; i < _iconParents.childCount; i++)
        {
            RectTransform prevT = _iconParents.GetChild(i - 1).GetComponent<RectTransform>();
            offset -= prevT.sizeDelta.x;

            RectTransform nowR = _iconParents.GetChild(i).GetComponent<RectTransform>();
            nowR.anchoredPosition = new Vector2(offset, nowR.anchoredPosition.y);
        }

    }

    protected override void OnReturnToFactory()
    {
        // Only active items are found, because GetComponentsInChildren skips inactive objects by
        // default.
        FactoryItemBehaviour[] children = _iconParents.gameObject.GetComponentsInChildren<FactoryItemBehaviour>();

        for (int i = 0; i < children.Length; i++)
        {
            children[i].ForceReturnToFactory();
        }

        // Child items are returned before the strip's own base return logic runs.
        base.OnReturnToFactory();
    }

    private void AddIcon(Sprite s, Vector2 outerSize)
    {
        FactoryItemBehaviour icon =  _iconFactory.HireItem();
        icon.GetComponentInChildren<Image>().sprite = s;
        Vector2 a = icon.GetComponent<RectTransform>().sizeDelta;
        a = new Vector2(outerSize.x, outerSize.y);
        icon.GetComponent<RectTransform>().sizeDelta = a;
        icon.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        // Reparenting with worldPositionStays false keeps the local values, so the zeroed anchored
        // position holds under the new parent.
        icon.transform.SetParent(_iconParents, false);
        icon.gameObject.SetActive(true);
    }

    void InputSetup(InputAction input)
    {
        input.GetBindingDisplayString(InputBinding.DisplayStringOptions.DontIncludeInteractions);
    }
}
