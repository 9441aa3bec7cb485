using System;
using System.Collections.Generic;
using Bounce.ManagedCollections;
using UnityEngine;

namespace Bounce.TaleSpire.AssetManagement
{
    public static class TagUtils
    {
        /// <summary>
        /// Returns the first item with the lowest score not above maxValidScore; when nothing
        /// qualifies it returns (null, int.MaxValue).
        /// </summary>
        private static (T, int) FindBestMatch<T>(IReadOnlyList<T> list, Func<T, int> test,int maxValidScore = Int32.MaxValue) where T : class
        {
                
            var bestScore = int.MaxValue;
            T bestMatch = null;
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                var score = test(item);
                // Strictly lower scores win, so on a tie the earlier item in the list is kept.
                if (score >= bestScore)
                    continue;
                if (score > maxValidScore)
                    continue;
                    
                bestScore = score;
                bestMatch = item;
            }

            return (bestMatch, bestScore);
        }

        /// <summary>
        /// Scores how likely it is that the fullTag is the match for the partial tag.
        /// Lower values are better.
        /// A score >= to <c>Int32.MaxValue</c> indicates that the fullTag doesn't match the partialTag.
        /// </summary>
        public static int PartialTagScore(string partialTag, string fullTag)
        {
            // Make sure the first letter matches before proceeding.
            if(string.IsNullOrEmpty(partialTag) || string.IsNullOrEmpty( fullTag) ||  partialTag[0] != fullTag[0])
                return int.MaxValue;
                
            // Distance to the prefix of fullTag as long as the typed text, plus one so a perfect
            // prefix still counts. Example: "dra" against "dragon" gives (0+1)*(3+1)=4.
            var truncatedDistance = ManagedCollectionExtensions.LevenshteinDistance(partialTag, fullTag.Substring(0, Mathf.Min(partialTag.Length, fullTag.Length) )) + 1;
            var distance = ManagedCollectionExtensions.LevenshteinDistance(partialTag, fullTag) + 1;
            // The product prefers good prefixes first and shorter full tags second, and is never
            // zero.
            return truncatedDistance * distance;
        }

        /// <summary>
        /// Finds the most likely score candidate for the `wipTag` tag.
        /// WIP means Work In Progress. 
        /// </summary>
        public static string FindPotentialTag(IReadOnlyList<string> tags, string wipTag, int maxStringDistance)
        {
            // maxStringDistance bounds the product score, not a plain edit distance.
            var (bestMatch, _) = FindBestMatch(tags, x => PartialTagScore(wipTag, x), maxStringDistance);
            return bestMatch;
        }
        
        /// <summary>
        /// The best nrMatches candidates for the `wipTag` tag, lowest score first (ties keep the
        /// list order), leaving out blacklisted tags and scores above maxStringDistance.
        /// </summary>
        public static (string tag, int score)[] FindPotentialTags(IReadOnlyList<string> tags, string wipTag, string[] blacklist, int nrMatches, int maxStringDistance)
        {
            var matches = new List<(string tag, int score)>();
            for (int i = 0; i < tags.Count; i++)
            {
                if (blacklist != null && Array.IndexOf(blacklist, tags[i]) != -1)
                    continue;
                var score = PartialTagScore(wipTag, tags[i]);
                if (score > maxStringDistance)
                    continue;
                matches.Add((tags[i], score));
            }

            // OrderBy is a stable sort, so equal scores keep the order of the tag list.
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(System.Linq.Enumerable.OrderBy(matches, m => m.score), nrMatches));
        }

        /// <inheritdoc cref="FindPotentialTag"/>
        public static (string bestMatch, int score) FindPotentialTagAndScore(IReadOnlyList<string> tags, string wipTag, int maxStringDistance)
        {
            return FindBestMatch(tags, x => PartialTagScore(wipTag, x), maxStringDistance);
        }
        
    }
}
