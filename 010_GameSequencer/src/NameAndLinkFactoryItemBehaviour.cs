/*
 * Pooled UI row that shows a name and toggles a link object; the text is cleared on return to the
 * factory.
 */
using TMPro;
using UnityEngine;

public class NameAndLinkFactoryItemBehaviour : FactoryItemBehaviour
{
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private GameObject _link;

    public void Set(string value, bool hasLink)
    {
        // A null name is shown as empty text.
        _name.SetText(value ?? "");
        _name.ForceMeshUpdate(true, true);

        _link.SetActive(hasLink);
    }

    protected override void OnReturnToFactory()
    {
        _name.SetText("");
    }
}
