// Stand-in for ModIO.ModPage (mod.io plug-in): one page of a mod search and how many mods the search found.
namespace ModIO
{
    public struct ModPage
    {
        public ModProfile[] modProfiles;
        public long totalSearchResultsFound;
    }
}
