// Stand-in for TypedLobby (PUN classic): the lobby a room is listed in; the one local room is listed in none.
public class TypedLobby
{
    public string Name;
}
