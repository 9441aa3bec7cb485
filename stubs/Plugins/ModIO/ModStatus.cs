// Stand-in for ModIO.ModStatus (mod.io plug-in): whether a mod is live or deleted.
namespace ModIO
{
    public enum ModStatus
    {
        NotAccepted = 0,
        Accepted = 1,
        Deleted = 3
    }
}
