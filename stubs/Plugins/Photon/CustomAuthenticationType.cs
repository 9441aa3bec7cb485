// Stand-in for CustomAuthenticationType (PUN classic): how a user is authenticated; only None is used.
public enum CustomAuthenticationType : byte
{
    None = byte.MaxValue
}
