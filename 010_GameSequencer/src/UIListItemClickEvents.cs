/*
 * Animates a list entry between idle, hover and selected looks and reports clicks to a callback
 * registered with SetupClick. Four channels are animated: image color, text color, background
 * color and horizontal text offset, each with its own tween. Every state switch destroys a
 * channel's running tween and starts a new one from the value last written, so an interrupted
 * animation continues from where it stopped. The Set helpers both apply a value and record it as
 * current, which is where the next tween starts. Pointer enter and exit change the look only while
 * the item is not selected.
 */
using System;
using Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;

public class UIListItemClickEvents : FactoryItemBehaviour, IUISelect, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("Idle")]
    [SerializeField]
    private Color idleColor = Color.white;
    [SerializeField]
    private Color idleTextColor = Color.white;
    [SerializeField]
    private Color idleBGColor = Color.black;
    [Header("Hover")]
    [SerializeField]
    private Color hoverColor = Color.white;
    [SerializeField]
    private Color hoverTextColor = Color.white;
    [SerializeField]
    private Color hoverBGColor = Color.black;
    [Header("Selected")]
    [SerializeField]
    private Color selectedColor = Color.white;
    [SerializeField]
    private Color selectedTextColor = Color.white;
    [SerializeField]
    private Color selectedBGColor = Color.black;
    [Header("References")]
    [SerializeField]
    private Image image;
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private RectTransform textTransform;
    [SerializeField]
    private Image backgroundImage;
    /// <summary>
    /// Horizontal offsets, one per state, added to the text's starting x position.
    /// </summary>
    [SerializeField]
    private float idleOffset, hoverOffset, selectedOffset;
    /// <summary>
    /// Without this, a click never leaves the item selected: it fires the callback and fades back
    /// to idle.
    /// </summary>
    [SerializeField]
    private bool staySelected;
    /// <summary>
    /// Lets a second click clear the selection, but only takes effect together with staySelected.
    /// </summary>
    [SerializeField]
    private bool canDeselect;
    [SerializeField]
    private bool canClickToSelect=true;

    /// <summary>
    /// One running tween per animated channel, kept so the next state change can stop it first.
    /// </summary>
    private Tween _tweenOffsetCache, _tweenColorCache, _tweenTextColorCache, _tweenBGColorCache;
    private Color _currentColor, _currentTextColor, _currentBGColor;
    private float _currentOffset;
    private float _startingOffset;
    private Action<UIListItemClickEvents> _callback;
    private int _callbackId;
    private LocalizedString _localizedString;

    private bool _hovering;
    private bool _selected;
    public bool Selected
    {
        get { return _selected; }
    }

    public int CallbackID { get { return _callbackId; } }

    private void Awake()
    {
        // Offsets are relative to the text's position as laid out. For example, a start x of 20
        // and a hoverOffset of 5 put the hovered text at 25.
        _startingOffset = textTransform.anchoredPosition.x;
        SetColor(idleColor);
        SetOffset(idleOffset);
        SetTextColor(idleTextColor);
    }

    /// <summary>
    /// Runs the same path as a pointer click, so canClickToSelect, the toggle rules and the
    /// callback all apply.
    /// </summary>
    public void Select(bool value)
    {
        OnPointerClick(null);
    }

    /// <summary>
    /// Updates the stored selection and the look without invoking the click callback or checking
    /// canClickToSelect.
    /// </summary>
    public  void SelectWithoutNotification(bool value)
    {
        SetSelectValue(value);
        OnSelection();
    }

    public void SetTitle(string title)
    {
        text.text = title;
    }

    public void SetTitle(LocalizedString localizationString)
    {
        // The previous localized string is unsubscribed so that, when the locale changes, a
        // replaced title cannot overwrite the new one.
        if (_localizedString != null)
        {
            _localizedString.StringChanged -= LocalizedStringOnStringChanged;
        }
        _localizedString = localizationString;
        _localizedString.StringChanged += LocalizedStringOnStringChanged;
        // The current text is fetched asynchronously, so the title is set when the operation
        // completes. Later locale changes arrive through StringChanged.
        _localizedString.GetLocalizedString().Completed += op => { SetTitle(op.Result); };
    }

    private void LocalizedStringOnStringChanged(string value)
    {
        SetTitle(value);
    }

    public void SetupClick(int callbackId, Action<UIListItemClickEvents> callback)
    {
        _callbackId = callbackId;
        _callback = callback;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _hovering = true;
        if (!_selected)
        {
            SwitchToHover();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _hovering = false;
        if (!_selected)
        {
            SwitchToIdle();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!canClickToSelect)
        {
            return;
        }
        // Toggling is possible only when the item both stays selected and may be deselected.
        // Otherwise a click always requests selection.
        if (canDeselect && staySelected)
        {
            SetSelectValue(!Selected);
        }
        else
        {
            SetSelectValue(true);
        }

        // Items that do not stay selected go back to idle even if the pointer is still over them.
        if (staySelected)
        {
            OnSelection();
        }
        else
        {
            SwitchToIdle();
        }

        // The callback runs after the look has been updated and receives this item, whose
        // CallbackID identifies it.
        _callback?.Invoke(this);
    }
    private void SwitchToHover()
    {
        _tweenOffsetCache?.Destroy();
        // Hover moves the text and colors quickly while the background fades more slowly. Each
        // tween starts from the current value, not the idle one.
        _tweenOffsetCache = Tween.to(_currentOffset, hoverOffset, .015f, Tween.EaseType.easeInCubic, value => { SetOffset((float)value.Value); });

        _tweenColorCache?.Destroy();
        _tweenColorCache = Tween.to(_currentColor, hoverColor, .04f, Tween.EaseType.easeInCubic, value => { SetColor((Color)value.Value); });

        _tweenTextColorCache?.Destroy();
        _tweenTextColorCache = Tween.to(_currentTextColor, hoverTextColor, .015f, Tween.EaseType.easeInCubic, value => { SetTextColor((Color)value.Value); });

        _tweenBGColorCache?.Destroy();
        _tweenBGColorCache = Tween.to(_currentBGColor, hoverBGColor, .15f, Tween.EaseType.easeInCubic, value => { SetBGColor((Color)value.Value); });
    }
    private void SwitchToIdle()
    {
        _tweenOffsetCache?.Destroy();
        // Returning to idle uses the same duration on every channel, with an ease-out curve for
        // the offset.
        _tweenOffsetCache = Tween.to(_currentOffset, idleOffset, .15f, Tween.EaseType.easeOutCubic, value => { SetOffset((float)value.Value); });

        _tweenColorCache?.Destroy();
        _tweenColorCache = Tween.to(_currentColor, idleColor, .15f, Tween.EaseType.easeInCubic, value => { SetColor((Color)value.Value); });

        _tweenTextColorCache?.Destroy();
        _tweenTextColorCache = Tween.to(_currentTextColor, idleTextColor, .15f, Tween.EaseType.easeInCubic, value => { SetTextColor((Color)value.Value); });

        _tweenBGColorCache?.Destroy();
        _tweenBGColorCache = Tween.to(_currentBGColor, idleBGColor, .15f, Tween.EaseType.easeInCubic, value => { SetBGColor((Color)value.Value); });
    }
    private void SwitchToSelect()
    {
        _tweenOffsetCache?.Destroy();
        // The offset uses an elastic ease here, unlike the cubic curves of the other states.
        _tweenOffsetCache = Tween.to(_currentOffset, selectedOffset, .03f, Tween.EaseType.easeInElastic, value => { SetOffset((float)value.Value); });

        _tweenColorCache?.Destroy();
        _tweenColorCache = Tween.to(_currentColor, selectedColor, .03f, Tween.EaseType.easeInCubic, value => { SetColor((Color)value.Value); });

        _tweenTextColorCache?.Destroy();
        _tweenTextColorCache = Tween.to(_currentTextColor, selectedTextColor, .03f, Tween.EaseType.easeInCubic, value => { SetTextColor((Color)value.Value); });

        _tweenBGColorCache?.Destroy();
        _tweenBGColorCache = Tween.to(_currentBGColor, selectedBGColor, .03f, Tween.EaseType.easeInCubic, value => { SetBGColor((Color)value.Value); });
    }
    private void OnSelection()
    {
        // Selection takes precedence over hover, and hover over idle, so deselecting while under
        // the pointer returns to the hover look.
        if (Selected)
        {
            SwitchToSelect();
            return;
        }

        if (_hovering)
        {
            SwitchToHover();
            return;
        }

        SwitchToIdle();
    }

    private void SetSelectValue(bool value)
    {
        // Storing value && staySelected means an item without staySelected can never hold a
        // selected state.
        if (_selected != value)
        {
            _selected = value && staySelected;
        }
    }

    private void SetColor(Color color)
    {
        // When a reference is missing, the current value is not recorded either, so tweens on that
        // channel keep starting from its last stored value.
        if (image == null)
        {
            return;
        }

        image.color = color;
        _currentColor = color;
    }
    private void SetOffset(float offset)
    {
        if (textTransform == null)
        {
            return;
        }

        _currentOffset = offset;

        var pos = textTransform.anchoredPosition;
        pos.x = _startingOffset + offset;
        textTransform.anchoredPosition = pos;
    }
    private void SetTextColor(Color color)
    {
        if (text == null)
        {
            return;
        }

        _currentTextColor = color;
        text.color = color;
    }
    private void SetBGColor(Color color)
    {
        if (backgroundImage == null)
        {
            return;
        }

        _currentBGColor = color;
        backgroundImage.color = color;
    }

    private void OnDestroy()
    {
        // Stopping the tweens keeps them from writing to this destroyed object's components.
        // Unsubscribing keeps the localized string from calling back into it.
        Cleanup();
    }

    private void Cleanup()
    {
        _tweenOffsetCache?.Destroy();
        _tweenColorCache?.Destroy();
        _tweenTextColorCache?.Destroy();
        _tweenBGColorCache?.Destroy();

        if (_localizedString != null)
        {
            _localizedString.StringChanged -= LocalizedStringOnStringChanged;
            _localizedString = null;
        }
    }
}
