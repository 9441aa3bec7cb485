/// <summary>
/// Centralised UI manager
/// </summary>
public class GameUIManager : SingletonBehaviour<GameUIManager>
{
}
