/// <summary>
/// Adds nothing of its own and behaves exactly as MapMenuItem.
/// </summary>
public class MapMenuListItem : MapMenuItem {

    
}
