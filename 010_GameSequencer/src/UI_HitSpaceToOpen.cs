/*
 * A hint that asks the player to press the bound key to open menus. OnEnable writes the action's
 * binding display string into the text, and Update pulses the scale from a curve over time.
 * ShouldShow returns false once the static flag is set; otherwise it shows the hint only on the
 * board, while not loading and not expanded.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class UI_HitSpaceToOpen : GUIDisplayItemBase
{
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private InputActionReference actionRef;

    [SerializeField]
    private AnimationCurve _curve; 
    [SerializeField]
    private RectTransform rect;

    /// <summary>
    /// Static, so one press counts for every instance; this class only reads it.
    /// </summary>
    public static bool _hasBeenPressed = false;

    private void OnEnable()
    {
        if (actionRef != null)
        {
            SetText();
        }
    }

    private void SetText()
    {
        // Interaction names are left out of the displayed binding.
        text.SetText($"Press <color=white>{actionRef.action.GetBindingDisplayString(InputBinding.DisplayStringOptions.DontIncludeInteractions)}</color> to open Menus");
    }

    private void Update()
    {
        // Time.time counts from startup, so the curve's wrap mode decides whether the pulse
        // repeats.
        var scale = _curve.Evaluate(Time.time);
        rect.localScale = new Vector3(scale, scale, scale);
    }
    
    public override bool ShouldShow(Roles role, bool isLoading, Modes mode, bool inBoard, bool building, bool expanded, bool leftExpanded, bool rightExpanded, bool canGM, bool GMOverlay, bool UIOverride)
    {
        if (_hasBeenPressed)
        {
            return false;
        }
        return !expanded && inBoard && !isLoading;
    }

    public override void GUIShow()
    {
        gameObject.SetActive(true);
    }

    public override bool IsShowing()
    {
        return gameObject.activeSelf;
    }

    public override void GUIHide()
    {
        gameObject.SetActive(false);
    }
}
