// Stand-in for ModIO.ModfileDetails (mod.io plug-in): a mod file to upload: the folder whose contents are zipped, its version, changelog and metadata.
namespace ModIO
{
    public class ModfileDetails
    {
        public ModId? modId;
        public string directory;
        public string version;
        public string changelog;
        public string metadata;
    }
}
