using System.Collections.Generic;
using Bounce.Unmanaged;

namespace Bounce.TaleSpire.AssetManagement
{
    public static partial class Tags
    {
        /// <summary>
        /// The tag graph as JSON rows of {"node": ..., "relationship": ...}, read by InitTags. The
        /// graph's content is not part of these sources, so it is an empty graph here.
        /// </summary>
        private const string RAW_TAGS = "[]";

        /// <summary>
        /// Filled by InitTags: tags by id, the reverse text lookups, and each synonym's text
        /// with the creature tags it stands for.
        /// </summary>
        public static Dictionary<NGuid, TagData> ContentFlags;
        public static Dictionary<string, NGuid> ContentFlagTexts;
        public static Dictionary<NGuid, TagData> CreatureTags;
        public static Dictionary<string, NGuid> CreatureTagTexts;
        public static Dictionary<string, List<NGuid>> CreatureSynonyms;
    }
}
