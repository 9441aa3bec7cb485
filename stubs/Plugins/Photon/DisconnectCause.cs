// Stand-in for DisconnectCause (PUN classic): why a connection failed: the room service could not be reached, or its connection dropped.
public enum DisconnectCause
{
    Exception
}
