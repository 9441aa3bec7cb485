// Stand-in for ModIO.CommunityOptions (mod.io plug-in): what the community may do with a mod. AllowCollections and
// AllowUserCollectionAdditions are the one permission ("Allow in Collections") under its two names.
using System;

namespace ModIO
{
    [Flags]
    public enum CommunityOptions
    {
        None = 0,
        LiveAPI = 1 << 0,
        AllowCollections = 1 << 1,
        AllowUserCollectionAdditions = AllowCollections
    }
}
