using System.Collections.Generic;
using Bounce.ManagedCollections;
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
        public static Dictionary<string, BList<NGuid>> CreatureSynonyms;
        /// <summary>
        /// Tags that only group others (the roots the questionnaire asks from), and example texts
        /// with the creature tags they are examples of.
        /// </summary>
        public static Dictionary<NGuid, TagData> MetaTags;
        public static Dictionary<string, BList<NGuid>> CreatureExamples;

        /// <summary>
        /// The flags that say what a published mod's data supports (not what it shows), with the
        /// mod.io tag each is published as (its 16 bytes in unpadded Base32).
        /// </summary>
        public static readonly Dictionary<NGuid, string> CapabilityFlags = new Dictionary<NGuid, string>
        {
            { new NGuid("7a55bd47-5530-44ea-ac6a-0e844f417f41"), "I66VK6RQKXVEJLDKB2CE6QL7IE" },
            { new NGuid("cb6b11e1-c32a-4c9b-bd43-92980416485e"), "4EIWXSZKYONUZPKDSKMAIFSILY" },
            { new NGuid("2483a002-52e6-4bf4-a282-eaa33b6900c6"), "AKQIGJHGKL2EXIUC5KRTW2IAYY" },
        };
    }
}
