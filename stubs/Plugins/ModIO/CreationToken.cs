// Stand-in for ModIO.CreationToken (mod.io plug-in): a one-use token that stops one request from making two mod profiles.
namespace ModIO
{
    public class CreationToken
    {
        internal bool used;
    }
}
