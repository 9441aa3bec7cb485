/*
 * Pooled UI text item that sets its text and rebuilds the mesh at once; the text is cleared on
 * return to the factory.
 */
using TMPro;
using UnityEngine;

public class TextFactoryItemBehaviour : FactoryItemBehaviour
{
    [SerializeField] private TextMeshProUGUI text;
    public RectTransform Rect;

    private void Awake()
    {
        Rect = GetComponent<RectTransform>();
    }

    public void SetText(string value)
    {
        text.SetText(value);
        text.ForceMeshUpdate(true, true);
    }

    protected override void OnReturnToFactory()
    {
        text.SetText("");
    }
}
