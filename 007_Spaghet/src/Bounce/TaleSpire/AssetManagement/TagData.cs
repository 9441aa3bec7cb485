using JalreLor;
using Bounce.Unmanaged;
using System.Collections.Generic;

namespace Bounce.TaleSpire.AssetManagement
{
    /// <summary>
    /// Struct copies share the RelatedTags list but not Text, so Text changes must be written back.
    /// </summary>
    public struct TagData
    {
        public string Text;
        public LanguageDesignator Language;
        public List<NGuid> RelatedTags;
        /// <summary>
        /// The tags whose RelatedTags hold this one (its children in the tag tree); filled by
        /// InitTags once every relation is known.
        /// </summary>
        public NGuid[] RelatedTagsReverse;
        public string Note;

        public TagData(string text)
        {
            Text = text;

            // Every tag loaded here is marked as English.
            Language = new LanguageDesignator(Iso631.Set1.en);

            RelatedTags = new List<NGuid>();
            RelatedTagsReverse = System.Array.Empty<NGuid>();
            Note = null;
        }
    }
}
