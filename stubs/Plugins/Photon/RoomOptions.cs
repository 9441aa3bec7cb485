// Stand-in for RoomOptions (PUN classic): the options a room is made with; kept, the rooms here do not enforce them.
public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public bool PublishUserId;
}
