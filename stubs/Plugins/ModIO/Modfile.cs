// Stand-in for ModIO.Modfile (mod.io plug-in): a mod's current file: its version, changelog, metadata and where to download it.
namespace ModIO
{
    public struct Modfile
    {
        public long id;
        public string version;
        public string changelog;
        public string metadata;
        public string downloadBinaryUrl;
    }
}
