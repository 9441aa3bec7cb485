/// <summary>
/// Adds nothing to FactoryItemBehaviour; it gives UISearchList a distinct pooled row type.
/// </summary>
public class UISearchListItem : FactoryItemBehaviour
{
}
