// Stand-in for ModIO.ModProfile (mod.io plug-in): a mod as the service gives it back.
using System.Collections.Generic;

namespace ModIO
{
    public struct ModProfile
    {
        public ModId id;
        public string name;
        public string nameId;
        public string summary;
        public string description;
        public string homePageUrl;
        public string profilePageUrl;
        public bool visible;
        public ModStatus status;
        public string[] tags;
        public MaturityOptions maturityOptions;
        public CommunityOptions communityOptions;
        public Modfile modfile;
        public KeyValuePair<string, string>[] metadataKeyValuePairs;
        public DownloadReference logoImageOriginal;
        public DownloadReference[] galleryImagesOriginal;
        public long dateAdded;
        public UserProfile creator;
    }
}
