// Stand-in for ModIO.DownloadReference (mod.io plug-in): an image of a mod, by file name.
namespace ModIO
{
    public struct DownloadReference
    {
        public string filename;
        public string url;
    }
}
