/*
 * A pooled cell that displays an integer, such as a group total, as text.
 */
using TMPro;
using UnityEngine;

public class UIDiceTotalItem : FactoryItemBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _text;

    public void SetResult(int result)
    {
        _text.text = result.ToString();
    }
}
