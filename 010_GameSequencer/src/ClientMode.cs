/// <summary>
/// Lists three client roles, spectator, player and game master, with fixed integer values 0 to 2.
/// </summary>
public enum ClientMode
{
    Spectator = 0,
    Player = 1,
    GameMaster = 2,
}
