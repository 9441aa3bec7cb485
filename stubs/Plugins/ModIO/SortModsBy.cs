// Stand-in for ModIO.SortModsBy (mod.io plug-in): the order of a mod search.
namespace ModIO
{
    public enum SortModsBy
    {
        Name,
        DateSubmitted
    }
}
