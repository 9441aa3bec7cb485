// The equality half of the id wrappers in Guids.cs: each compares and hashes only its wrapped NGuid. The ids that
// callers turn into text (Photon user ids "<client guid>#<player guid>", board ids, save paths) write their NGuid.

public partial struct PlayerGuid
{
    public bool Equals(PlayerGuid other) => Value == other.Value;

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString();
}

public partial struct ClientGuid
{
    public bool Equals(ClientGuid other) => Value == other.Value;

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString();
}

public partial struct BoardGuid
{
    public bool Equals(BoardGuid other) => Value == other.Value;

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString();
}

public partial struct CampaignGuid
{
    public bool Equals(CampaignGuid other) => Value == other.Value;

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString();
}

public partial struct CreatureGuid
{
    public bool Equals(CreatureGuid other) => Value == other.Value;

    public override int GetHashCode() => Value.GetHashCode();
}

public partial struct UniqueCreatureGuid
{
    public bool Equals(UniqueCreatureGuid other) => Value == other.Value;

    public override int GetHashCode() => Value.GetHashCode();
}

public partial struct GmRequestGuid
{
    public bool Equals(GmRequestGuid other) => Value == other.Value;

    public override int GetHashCode() => Value.GetHashCode();
}
