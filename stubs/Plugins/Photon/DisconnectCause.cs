// Stand-in for DisconnectCause (PUN classic): why a connection failed. The local connection does not fail, so no cause is ever given.
public enum DisconnectCause
{
    Exception
}
