/*
 * A pooled label that shows text and an optional icon at a screen position. The icon starts hidden
 * and SetSprite shows it only for a non-null sprite. Returning the label to the factory clears the
 * text and hides the icon, so a reused label starts blank.
 */
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class UIIngameTextItem : FactoryItemBehaviour
{
    [SerializeField] 
    private TextMeshProUGUI text;

    [SerializeField] 
    private Image image;

    private RectTransform _rectTransform;
    void Awake()
    {
        image.gameObject.SetActive(false);
        _rectTransform = GetComponent<RectTransform>();
    }

    public void SetText(string text)
    {
        this.text.SetText(text);
    }

    public void SetScreenPosition(float2 screenPos)
    {
        // The screen point is written straight into the transform's world position, with z set to
        // 0.
        _rectTransform.position = new Vector3(screenPos.x, screenPos.y, 0);
    }

    public void SetSprite(Sprite sprite)
    {
        if (sprite != null)
        {
            image.sprite = sprite;
            image.gameObject.SetActive(true);
        }
        else
        {
            image.gameObject.SetActive(false);
        }
    }

    protected override void OnReturnToFactory()
    {
        text.SetText("");
        image.gameObject.SetActive(false);
        // The label is reset before the base return logic runs.
        base.OnReturnToFactory();
    }
}
