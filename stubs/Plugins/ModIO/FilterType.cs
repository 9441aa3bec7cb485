// Stand-in for ModIO.FilterType (mod.io plug-in): how a search phrase is matched.
namespace ModIO
{
    public enum FilterType
    {
        FullTextSearch
    }
}
