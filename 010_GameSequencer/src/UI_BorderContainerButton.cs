/*
 * A selectable, pooled button with an icon and hover text. A pointer click goes to the nearest
 * UI_SelectGroup above it, which calls Select on this button and its siblings; with no group the
 * button selects itself. Select stores the flag and forwards it to every UI_btnTween on the same
 * object. When the button goes back to its factory it clears both the group's selection and its
 * own.
 */
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_BorderContainerButton : FactoryItemBehaviour, IUISelect, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Handedness handedness;
    [SerializeField] private Image _icon;

    private bool _selected;
    public bool Selected => _selected;

    private Animator _animator;
    private UI_SelectGroup _selectGroup;

    /// <summary>
    /// Found among the parents on first use and cached; Unity's null check on a destroyed group
    /// makes it look the group up again.
    /// </summary>
    private UI_SelectGroup SelectGroup => _selectGroup ? _selectGroup : (_selectGroup = GetComponentInParent<UI_SelectGroup>());
    private MouseTextOnHover _mouseText;
    public string OptionalName { get; private set; }

    public enum Handedness
    {
        Left,
        Right
    }

    public void Awake()
    {
      _animator = GetComponent<Animator>();
      _mouseText = GetComponent<MouseTextOnHover>();
      // Ensures SetMouseText always has a component to write to.
      if (_mouseText == null)
      {
        _mouseText = gameObject.AddComponent<MouseTextOnHover>();
      }
    }

    void OnPointerExitEntry()
    {
        if (_selected)
        {
            return;
        }
    }
    
    void OnPointerEnterEntry()
    {
        if (_selected)
        {
            return;
        }
    }

    void OnClick()
    {
        if (SelectGroup != null)
        {
            SelectGroup.SelectObject(this);
            return;
        }

        // Without a group a click can only select, so repeated clicks never deselect.
        Select(true);
    }

    public void ButtonPress()
    {
        Debug.Log("ButtonWasPressed");
    }
    
    public void Select(bool value)
    {
        _selected = value;
        foreach (var btnTween in GetComponents<UI_btnTween>())
        {
          btnTween.Select(value);
        }
    }

    public void SelectWithoutNotification(bool value)
    {
        Select(value);
    }

  public void SetIcon(Sprite icon)
  {
    _icon.sprite = icon;
  }

  public void SetMouseText(string text)
  {
    _mouseText.mouseHoverText = text;
  }

  public void SetOptionalName(string name)
  {
    OptionalName = name;
  }

  protected override void OnReturnToFactory()
  {
    // The group is cleared before the local reset, so a pooled button returns with neither itself
    // nor its group holding a selection.
    if (SelectGroup != null)
    {
      SelectGroup.Deselect();
    }
    Select(false);
    base.OnReturnToFactory();
  }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnClick();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnPointerEnterEntry();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnPointerExitEntry();
    }
}
