// Stand-in for Room (PUN classic): the room joined, by name, with the options it was made with.
public class Room
{
    public Room(string name, RoomOptions options)
    {
        Name = name;
        Options = options ?? new RoomOptions();
    }

    public string Name { get; }

    public RoomOptions Options { get; }
}
