// Stand-in for AuthenticationValues (PUN classic): the user id sent when connecting; it becomes the local player's UserId.
public class AuthenticationValues
{
    public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
    public string UserId;
}
