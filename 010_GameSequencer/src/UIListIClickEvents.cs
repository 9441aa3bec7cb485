/*
 * Drives a clickable row's look across idle, hover and selected states by tweening a text offset
 * and three colours, and reports clicks to the one callback registered with SetupClick. Pointer
 * enter and exit set the hover state, and clicks set selection through SetSelectValue, which lets
 * a row hold selection only when staySelected is set. Each state switch destroys the running tween
 * for each property and starts a new one from the last applied value, so an interrupted transition
 * continues from where it was. SelectWithoutNotification updates the look without calling the
 * callback, and the title can follow a LocalizedString across locale changes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Tween = Tweening.Tween;


public class UIListIClickEvents : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IUISelect
{
    [Header("References")]
    
    [SerializeField]
    private Image image;
    [SerializeField]
    private TextMeshProUGUI text;
    
    [SerializeField]
    private RectTransform textTransform;
    
    [SerializeField]
    private Image backgroundImage;

    [SerializeField]
    private float idleOffset;
    
    [SerializeField]
    private float hoverOffset;
    
    [SerializeField]
    private float selectedOffset;
    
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

    [SerializeField]
    private bool staySelected;
    
    [SerializeField]
    private bool canClickToSelect = true;
    
    [SerializeField]
    private bool canDeselect;
    
    /// <summary>
    /// One tween per animated property; each new transition destroys the previous one, so two
    /// tweens never drive the same value.
    /// </summary>
    private Tween _tweenOffsetCache;
    private Tween _tweenColorCache;
    private Tween _tweenTextColorCache;
    private Tween _tweenBGColorCache;
    /// <summary>
    /// Last applied values, used as tween start points so a transition begins from wherever an
    /// interrupted one stopped.
    /// </summary>
    private Color _currentColor;
    private Color _currentTextColor;
    private Color _currentBGColor;
    
    private float _currentOffset;
    /// <summary>
    /// Text x position captured in Awake; offsets are applied relative to it.
    /// </summary>
    private float _startingOffset;
    
    private Action<UIListIClickEvents> _callback;
    
    private int _callbackId;
    private LocalizedString _localizedString;

    private bool _hovering;

    private bool _selected;
    public bool Selected => _selected;
    
    public int CallbackID => _callbackId;

    private void Awake()
    {
        // Captured before SetOffset so that offsets add to the laid-out position.
        _startingOffset = textTransform.anchoredPosition.x;
        SetColor(idleColor);
        SetOffset(idleOffset);
        SetTextColor(idleTextColor);
    }

    
    public void Select(bool value)
    {
        // Behaves as a pointer click, so the selection rules and the callback both apply.
        OnPointerClick(null);
    }

    public void SelectWithoutNotification(bool value)
    {
        // Same state change as a click, but the callback is not invoked and canClickToSelect is
        // not checked.
        SetSelectValue(value);
        OnSelection();
    }

    public void SetTitle(string title)
    {
        text.text = title;
    }

    public void SetTitle(LocalizedString localizationString)
    {
        // Unsubscribes the previous string so it no longer overwrites the title.
        if (_localizedString != null)
        {
            _localizedString.StringChanged -= LocalizedStringOnStringChanged;
        }
        
        _localizedString = localizationString;
        _localizedString.StringChanged += LocalizedStringOnStringChanged;
        // Fetches the current text once; StringChanged covers later locale changes.
        _localizedString.GetLocalizedString().Completed += op =>
        {
            SetTitle(op.Result);
        };
    }

    private void LocalizedStringOnStringChanged(string value)
    {
        SetTitle(value);
    }

    public void SetupClick(int callbackId, Action<UIListIClickEvents> callback)
    {
        _callbackId = callbackId;
        _callback = callback;
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        _hovering = true;
        // While the row is selected, hovering does not change its look, but _hovering is still
        // tracked so that deselecting can return to the hover look.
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
        
        // Only rows that both stay selected and allow deselect toggle; any other click requests
        // selection, which only rows that stay selected keep.
        if (canDeselect && staySelected)
        {
            // Toggle case: a selected row clicked again becomes unselected.
            SetSelectValue(!Selected);
        }
        else
        {
            SetSelectValue(true);
        }

        // Rows that do not stay selected go back to idle after a click, since SetSelectValue never
        // keeps them selected.
        if (staySelected)
        {
            OnSelection();
        }
        else
        {
            SwitchToIdle();
        }
        // Invoked on every accepted click, including clicks that deselect.
        _callback?.Invoke(this);
    }

    private void SwitchToHover()
    {
        _tweenOffsetCache?.Destroy();
        // Hover moves the offset and text colour quickly and fades the background more slowly.
        _tweenOffsetCache = Tween.to(_currentOffset, hoverOffset, 0.015f, Tween.EaseType.easeInCubic, tween => { SetOffset((float)tween.Value); });
        
        _tweenColorCache?.Destroy();
        _tweenColorCache = Tween.to(_currentColor, hoverColor, 0.04f, Tween.EaseType.easeInCubic, tween => { SetColor((Color)tween.Value); });
        
        _tweenTextColorCache?.Destroy();
        _tweenTextColorCache = Tween.to(_currentTextColor, hoverTextColor, 0.015f, Tween.EaseType.easeInCubic, tween => { SetTextColor((Color)tween.Value); });
        
        _tweenBGColorCache?.Destroy();
        _tweenBGColorCache = Tween.to(_currentBGColor, hoverBGColor, 0.15f, Tween.EaseType.easeInCubic, tween => { SetBGColor((Color)tween.Value); });
    }

    private void SwitchToIdle()
    {
        _tweenOffsetCache?.Destroy();

        // Idle eases out on the offset, so the text slows as it settles back.
        _tweenOffsetCache = Tween.to(_currentOffset, idleOffset, 0.15f, Tween.EaseType.easeOutCubic, tween => { SetOffset((float)tween.Value); });
        
        _tweenColorCache?.Destroy();
        _tweenColorCache = Tween.to(_currentColor, idleColor, 0.15f, Tween.EaseType.easeInCubic, tween => { SetColor((Color)tween.Value); });
        
        _tweenTextColorCache?.Destroy();
        _tweenTextColorCache = Tween.to(_currentTextColor, idleTextColor, 0.15f, Tween.EaseType.easeInCubic, tween => { SetTextColor((Color)tween.Value); });
        
        _tweenBGColorCache?.Destroy();
        _tweenBGColorCache = Tween.to(_currentBGColor, idleBGColor, 0.15f, Tween.EaseType.easeInCubic, tween => { SetBGColor((Color)tween.Value); });
    }
    
    private void SwitchToSelect()
    {
        _tweenOffsetCache?.Destroy();
        
        _tweenOffsetCache = Tween.to(_currentOffset, selectedOffset, 0.03f, Tween.EaseType.easeInElastic, tween => { SetOffset((float)tween.Value); });
        
        _tweenColorCache?.Destroy();
        _tweenColorCache = Tween.to(_currentColor, selectedColor, 0.03f, Tween.EaseType.easeInCubic, tween => { SetColor((Color)tween.Value); });
        
        _tweenTextColorCache?.Destroy();
        _tweenTextColorCache = Tween.to(_currentTextColor, selectedTextColor, 0.03f, Tween.EaseType.easeInCubic, tween => { SetTextColor((Color)tween.Value); });
        
        _tweenBGColorCache?.Destroy();
        _tweenBGColorCache = Tween.to(_currentBGColor, selectedBGColor, 0.03f, Tween.EaseType.easeInCubic, tween => { SetBGColor((Color)tween.Value); });
    }

    private void OnSelection()
    {
        // Picks the look from the current state: selected, else hover if the pointer is over the
        // row, else idle.
        if (Selected)
        {
            SwitchToSelect();
        }
        else
        {
            if (_hovering)
            {
                SwitchToHover();
            }
            else
            {
                SwitchToIdle();
            }
        }
    }

    private void SetSelectValue(bool value)
    {
        // Changes only on a difference, and the stored value is true only with staySelected; e.g.
        // with staySelected false, passing true leaves _selected false.
        if (_selected != value)
        {
            _selected = value && staySelected;
        }
    }

    private void SetColor(Color color)
    {
        // A missing reference is skipped, and _currentColor is then left unchanged as well.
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
        var anchored = textTransform.anchoredPosition;
        // The offset is relative: a starting x of 10 and an offset of 5 put the text at 15.
        anchored.x = _startingOffset + offset;
        textTransform.anchoredPosition = anchored;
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
        Cleanup();
    }

    private void Cleanup()
    {
        // Stops running tweens so they no longer drive this object's components.
        _tweenOffsetCache?.Destroy();
        _tweenColorCache?.Destroy();
        _tweenTextColorCache?.Destroy();
        _tweenBGColorCache?.Destroy();
        
        if (_localizedString != null)
        {
            // Unsubscribes so that locale changes no longer call into this object.
            _localizedString.StringChanged -= LocalizedStringOnStringChanged;
            _localizedString = null;
        }
    }
}
