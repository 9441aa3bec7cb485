/*
 * Displays one die of the formula view, with its icon, lowercased name and dice count, filled in
 * by UIDiceTray.SetDiceUrlGroup.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDiceUrlItem : FactoryItemBehaviour
{
    [SerializeField] private RawImage _iconImage = null;
    
    [SerializeField] private TMPro.TextMeshProUGUI _sidesText = null;
    [SerializeField] private TMPro.TextMeshProUGUI _countText = null;

    public void SetContent(Texture2D icon, string sides, int count)
    {
        _iconImage.texture = icon;
        _sidesText.text = sides;
        _countText.text = count.ToString();
    }
}
