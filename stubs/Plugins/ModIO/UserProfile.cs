// Stand-in for ModIO.UserProfile (mod.io plug-in): the signed-in user.
namespace ModIO
{
    public struct UserProfile
    {
        public long userId;
        public string username;
    }
}
