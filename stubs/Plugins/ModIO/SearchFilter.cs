// Stand-in for ModIO.SearchFilter (mod.io plug-in): what a mod search matches (tags, phrases, users, mature content),
// its order and its page.
using System.Collections.Generic;

namespace ModIO
{
    public class SearchFilter
    {
        int m_PageIndex;
        int m_PageSize;
        bool m_Ascending = true;

        internal readonly List<string> tags = new List<string>();
        internal readonly List<string> searchPhrases = new List<string>();
        internal readonly List<long> users = new List<long>();
        internal bool showMatureContent;

        public SearchFilter(int pageIndex = 0, int pageSize = 100)
        {
            m_PageIndex = pageIndex;
            m_PageSize = pageSize;
        }

        public SortModsBy SortBy { get; private set; } = SortModsBy.Name;

        public void SetPageIndex(int pageIndex) => m_PageIndex = pageIndex;

        public int GetPageIndex() => m_PageIndex;

        public void SetPageSize(int pageSize) => m_PageSize = pageSize;

        public int GetPageSize() => m_PageSize;

        public void SetSortBy(SortModsBy category) => SortBy = category;

        public void SetToAscending(bool isAscending) => m_Ascending = isAscending;

        public bool GetIsAscending() => m_Ascending;

        public void ShowMatureContent(bool show) => showMatureContent = show;

        public void AddTag(string tag) => tags.Add(tag);

        public void ClearTags() => tags.Clear();

        public void AddSearchPhrase(string phrase, FilterType type = FilterType.FullTextSearch)
        {
            if (!string.IsNullOrEmpty(phrase)) searchPhrases.Add(phrase);
        }

        public void ClearSearchPhrases() => searchPhrases.Clear();

        public void AddUser(long userId) => users.Add(userId);
    }
}
