// Stand-in for ModIO.ModProfileDetails (mod.io plug-in): what to create or change in a mod's profile; a null field is left as it is.
using UnityEngine;

namespace ModIO
{
    public class ModProfileDetails
    {
        public ModId? modId;
        public bool? visible;
        public string name;
        public string summary;
        public string description;
        public string homepage_url;
        public MaturityOptions? maturityOptions;
        public CommunityOptions? communityOptions;
        public string[] tags;
        public Texture2D logo;
        public Texture2D[] images;
        public string[] imagesNames;
    }
}
