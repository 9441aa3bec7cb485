/// <summary>
/// Holds a player's display name and rights. Both can be replaced after construction, and a rights
/// change swaps in a whole new PlayerRights value.
/// </summary>
public class PlayerInfo
{
    public string Name              { get; private set; }

    public PlayerRights Rights      { get; private set; }
    
    public PlayerInfo(string name, PlayerRights rights)
    {
        Name   = name;
        Rights = rights;
    }

    public void UpdateName(string newName)
    {
        Name = newName;
    }

    public void UpdateRights(PlayerRights newRights)
    {
        Rights = newRights;
    }
}

/// <summary>
/// The readonly fields make each value fixed once built; change one flag by building a new value
/// with all five set.
/// </summary>
public struct PlayerRights
{
    public readonly bool IsOwner;
    public readonly bool CanGm;
    public readonly bool CanInvite;
    public readonly bool CanPlay;
    public readonly bool CanPromote;
    
    public PlayerRights(bool isOwner, bool canGm, bool canInvite, bool canPlay, bool canPromote)
    {
        IsOwner     = isOwner;
        CanGm       = canGm;
        CanInvite   = canInvite;
        CanPlay     = canPlay;
        CanPromote  = canPromote;
    }
}
