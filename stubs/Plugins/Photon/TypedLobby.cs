// Stand-in for TypedLobby (PUN classic): the lobby a room is listed in; the rooms here are listed in none.
public class TypedLobby
{
    public string Name;
}
