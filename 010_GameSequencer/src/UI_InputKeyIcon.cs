/*
 * Pooled key icon that shows a binding name, clears its text when returned to the factory, and
 * turns off text container auto-sizing on validate.
 */
using UnityEngine;
using TMPro;

public class UI_InputKeyIcon : FactoryItemBehaviour
{
    [SerializeField] TextMeshProUGUI text;

    private void OnValidate()
    {
        if (text != null)
            text.autoSizeTextContainer = false;
    }

    public void SetInputName(string value)
    {
        text.SetText(value);
    }

    protected override void OnReturnToFactory()
    {
        text.SetText("");
    }
}
