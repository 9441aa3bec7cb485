/*
 * A pooled cell that shows one die result as a number beside that die's icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIDiceScoreItem : FactoryItemBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _text;

    [SerializeField]
    private RawImage _iconImage;

    public void SetResult(Texture2D icon, int result)
    {
        _text.text = result.ToString();
        _iconImage.texture = icon;
    }
}
