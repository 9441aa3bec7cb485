/// <summary>
/// One place to reach the scene's managers from code that holds no reference of its own.
/// </summary>
public class ReferenceManager : SingletonBehaviour<ReferenceManager>
{
    public GUIManager GUIManagerRef => GUIManager.Instance;
}
