using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A tag button whose colour shows whether its target is inside the visible strip; clicking reports
/// the item to the owner's callback.
/// </summary>
public class UIGroupTagItem : FactoryItemBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private RectTransform rect;
    [SerializeField] private TextMeshProUGUI tagText;
    [SerializeField] private Image bgImage;
    [SerializeField] private Color onScreenColor;
    [SerializeField] private Color offScreenColor;

    private RectTransform _targetLocationRef;
    private Action<UIGroupTagItem> _onClickCallback;

    public RectTransform Rect => rect;
    /// <summary>
    /// Throws if read before Setup or after the item has gone back to the factory, since the
    /// reference is then null.
    /// </summary>
    public float TargetPosition => _targetLocationRef.anchoredPosition.x;
    public float Width => Rect.sizeDelta.x;
    public string GroupTagName => _groupTagName;
    private string _groupTagName = "";

    private float Padding = 12f;

    /// <summary>
    /// Clears the callback, target and name so a pooled item hired again keeps nothing from its
    /// last use.
    /// </summary>
    protected override void OnReturnToFactory()
    {
        _onClickCallback = null;
        _targetLocationRef = null;
        _groupTagName = "";
        Rect.localScale = Vector3.one;
    }

    private void Awake()
    {
        tagText.autoSizeTextContainer = true;
    }

    public void OnScreen()
    {
        bgImage.color = onScreenColor;
    }

    public void OffScreen()
    {
        bgImage.color = offScreenColor;
    }

    public void Setup(string text, RectTransform targetLocationRef, Action<UIGroupTagItem> onClickCallback)
    {
        _groupTagName = text;
        _targetLocationRef = targetLocationRef;
        // The name is stored before substitution, so GroupTagName stays blank for an empty tag
        // while the label shows ". . .".
        if (string.IsNullOrWhiteSpace(text))
        {
            text = ". . .";
        }
        tagText.SetText(text);
        // Forces a mesh rebuild, even while the item is still hidden, so GetRenderedValues
        // measures the new text rather than the previous one.
        tagText.ForceMeshUpdate(true);

        Vector2 sizeDelta = rect.sizeDelta;
        // Width is the rendered text width plus Padding on both sides, e.g. 80 px of text gives 80
        // + 12*2 = 104.
        sizeDelta.x = tagText.GetRenderedValues(false).x + Padding * 2f;

        rect.sizeDelta = sizeDelta;

        _onClickCallback = onClickCallback;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        _onClickCallback?.Invoke(this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }
}
