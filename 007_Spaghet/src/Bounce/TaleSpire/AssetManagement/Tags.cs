/*
 * Builds the tag dictionaries from the JSON graph export in RAW_TAGS, where each entry pairs one
 * node with at most one relationship. InitTags replaces every dictionary and maps graph ids to
 * NGuids. It then sorts entries by label into creature, meta or content-flag tags: IMPLIES
 * relations become RelatedTags and any other relation type makes a synonym. Finally it flattens
 * synonym chains into CreatureSynonyms and fills the reverse relations and the text-to-id lookups.
 * The query helpers only read these dictionaries, so InitTags must run before them.
 */
using System;
using System.Collections.Generic;

using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using Newtonsoft.Json;
using UnityEngine;

namespace Bounce.TaleSpire.AssetManagement
{
    public static partial class Tags
    {
        /// <summary>
        /// One graph node. "identity" is its graph-local id, and Properties must hold "id" (parsed
        /// as an NGuid) and "text", or the indexers in CreateGraphIdLookup and ProcessTag throw
        /// KeyNotFoundException.
        /// </summary>
        private class JsonTag
        {
            [JsonProperty("identity")]
            public int GraphId;
            public List<string> Labels;
            public Dictionary<string, string> Properties;
        }
        
        /// <summary>
        /// One outgoing edge. start must equal the owning node's GraphId; end is turned into an
        /// NGuid through the id lookup.
        /// </summary>
        private class JsonRelation
        {
            [JsonProperty("identity")]
            public int GraphId;
            /// <summary>
            /// Graph Node Id
            /// </summary>
            public int start;
            /// <summary>
            /// Graph Node Id
            /// </summary>
            public int end;
            public string Type;
            public Dictionary<string, string> Properties;
        }

        /// <summary>
        /// The same node can arrive in several entries. AddNode only refreshes its text and
        /// AddNodeRelation skips duplicates, so repeats are harmless.
        /// </summary>
        private class JsonEntry
        {
            [JsonProperty("node")]
            public JsonTag tag;
            [JsonProperty("relationship")]
            public JsonRelation relation;
        }

        /// <summary>
        /// If the id already exists, for example as a null-text placeholder made by
        /// AddNodeRelation, only Text is replaced and the existing RelatedTags list is kept.
        /// </summary>
        private static void AddNode(Dictionary<NGuid, TagData> nodes, NGuid newId, string nodeText)
        {
            if (!nodes.TryAdd(newId, new TagData(nodeText)))
            {
                // TagData is a struct, so the indexer returns a copy; the changed copy has to be
                // stored back or the new text is lost.
                var data = nodes[newId];
                data.Text = nodeText;
                nodes[newId] = data;
            }
        }

        /// <summary>
        /// Expands targets recursively: a target that is itself a synonym is replaced by what it
        /// resolves to, and a creature tag is kept as is. For example, synonym A → synonym B →
        /// creature tag X yields [X] for A. Results are not de-duplicated.
        /// </summary>
        private static List<NGuid> ResolveSynonym(Dictionary<NGuid, TagData> synonyms, List<NGuid> targets, string debugText)
        {
            List<NGuid> flattenedTargets = new List<NGuid>();
            
            foreach (var synonymTarget in targets)
            {
                if (synonyms.TryGetValue(synonymTarget, out var targetData))
                {
                    flattenedTargets.AddRange(ResolveSynonym(synonyms, targetData.RelatedTags, debugText + synonymTarget));
                }
                else if (CreatureTags.ContainsKey(synonymTarget))
                {
                    flattenedTargets.Add(synonymTarget);
                }
                else
                {
                    // The target is neither a synonym nor a creature tag, such as a meta tag, so
                    // it is dropped with a warning.
                    Debug.LogWarning("Followed synonyms to nowhere: " + synonymTarget);
                }
            }

            return flattenedTargets;
        }

        private static void FlattenSynonyms(Dictionary<NGuid, TagData> synonyms)
        {
            foreach (var synonym in synonyms)
            {
                // Keyed by synonym text with TryAdd, so when two synonyms share a text the first
                // one enumerated wins. This needs CreatureTags complete, because ResolveSynonym
                // checks against it.
                CreatureSynonyms.TryAdd(synonym.Value.Text, new BList<NGuid>(ResolveSynonym(synonyms, synonym.Value.RelatedTags, synonym.Value.Text).ToArray()));
            }
        }
        

        private static void AddSynonym(Dictionary<NGuid, TagData> synonyms, NGuid id, string text, NGuid target)
        {
            AddNode(synonyms, id, text);
            AddNodeRelation(synonyms, id, target);
        }

        /// <summary>
        /// A missing origin gets a placeholder with null text. No write-back is needed here:
        /// RelatedTags is a List reference shared by the copy and the stored struct.
        /// </summary>
        private static void AddNodeRelation(Dictionary<NGuid, TagData> nodes, NGuid origin, NGuid target)
        {
            if (!nodes.TryGetValue(origin, out var tagData))
            {
                nodes.TryAdd(origin, new TagData(null));
                tagData = nodes[origin];
            }

            // Keeps RelatedTags free of duplicates when the same relation appears in more than one
            // entry.
            if (!tagData.RelatedTags.Contains(target))
                tagData.RelatedTags.Add(target);
        }

        private static void AddTagRelation(Dictionary<NGuid, TagData> tags, NGuid origin, NGuid target)
        {
            AddNodeRelation(tags, origin, target);
        }

        private static void AddTag(Dictionary<NGuid, TagData> tags, NGuid id, string tagText)
        {
            AddNode(tags, id, tagText);
        }

        /// <summary>
        /// Built over every entry before any relation is processed, so an edge can point at a node
        /// that appears later. When a GraphId repeats, the first NGuid is kept.
        /// </summary>
        private static Dictionary<int, NGuid> CreateGraphIdLookup(JsonEntry[] entries)
        {
            Dictionary<int, NGuid> idLookup = new Dictionary<int, NGuid>();
            foreach (var entry in entries)
            {
                idLookup.TryAdd(entry.tag.GraphId, new NGuid(entry.tag.Properties["id"]));
            }

            return idLookup;
        }

        private static void ProcessTag(Dictionary<int, NGuid> idLookup, Dictionary<NGuid, TagData> tags, Dictionary<NGuid, TagData> synonyms, JsonTag tag, JsonRelation relation)
        {
            NGuid currentId = new NGuid(tag.Properties["id"]);
            // A node with no relation, or an IMPLIES relation, is a real tag. Any other relation
            // type marks the node as a synonym of the relation's end.
            if (relation == null || relation.Type == "IMPLIES")
            {
                AddTag(tags, currentId, tag.Properties["text"]);

                if (relation?.Type == "IMPLIES")
                {
                    // If the end has no graph id mapping, the tag is still added but the relation
                    // is dropped.
                    if (idLookup.ContainsKey(relation.end))
                        AddTagRelation(tags, currentId, idLookup[relation.end]);
                }
            }
            else
            {
                // A synonym is only recorded when its target resolves; otherwise this entry adds
                // nothing.
                if (idLookup.ContainsKey(relation.end))
                    AddSynonym(synonyms, currentId, tag.Properties["text"], idLookup[relation.end]);
            }
        }

        private static void CreateReverseTagLookup(Dictionary<NGuid, TagData> source, Dictionary<string, NGuid> destination)
        {
            foreach (var subject in source)
            {
                // Text is mapped to id. A text seen twice keeps its first id and logs the
                // conflict.
                if(!destination.TryAdd(subject.Value.Text, subject.Key))
                    Debug.Log("Failed to add '" + subject.Value.Text + "' to tag text lookup. Already had key: " + destination[subject.Value.Text] + " but wanted to add: " + subject.Key);
            }
        }

        /// <summary>
        /// Creates fresh dictionaries on every call, so a second call rebuilds everything rather
        /// than merging. CreatureExamples starts empty here.
        /// </summary>
        public static void InitTags()
        {
            ContentFlags = new Dictionary<NGuid, TagData>();
            ContentFlagTexts = new Dictionary<string, NGuid>();
            CreatureTags = new Dictionary<NGuid, TagData>();
            CreatureTagTexts = new Dictionary<string, NGuid>();
            CreatureSynonyms = new Dictionary<string, BList<NGuid>>();
            MetaTags = new Dictionary<NGuid, TagData>();
            CreatureExamples = new Dictionary<string, BList<NGuid>>();

            var jsonEntries = JsonConvert.DeserializeObject<JsonEntry[]>(RAW_TAGS);
            
            Debug.Log("Loading Tags");
            
            // The lookup has to exist before the loop, because ProcessTag resolves relation.end
            // through it.
            var idLookup = CreateGraphIdLookup(jsonEntries);

            Dictionary<NGuid, TagData> synonyms = new Dictionary<NGuid, TagData>();
            
            foreach (var entry in jsonEntries)
            {
                // The relation is attached to this entry's node whatever its start says. A
                // mismatch is logged and asserted, and processing then continues.
                if (entry.relation != null && entry.tag.GraphId != entry.relation.start)
                {
                    Debug.LogError("Start and node id don't coincide. This breaks tag relations! " + entry.tag.GraphId + " start: " + entry.relation.start);
                    BDebug.Assert(false);
                }

                var labels = entry.tag.Labels;
                // Label precedence is creature, then meta, then contentflag, then global. Global
                // entries also go into CreatureTags, and entries with none of these labels are
                // ignored.
                if (labels.Contains("creature"))
                {
                    ProcessTag(idLookup, CreatureTags, synonyms, entry.tag, entry.relation);
                    continue;
                }

                if (labels.Contains("meta"))
                {
                    ProcessTag(idLookup, MetaTags, synonyms, entry.tag, entry.relation);
                    continue;
                }

                if (labels.Contains("contentflag"))
                {
                    ProcessTag(idLookup, ContentFlags, null, entry.tag, entry.relation);
                    continue;
                }

                if (labels.Contains("global"))
                    ProcessTag(idLookup, CreatureTags, synonyms, entry.tag, entry.relation);
            }

            // Must follow the loop: flattening needs every creature tag and synonym already
            // collected.
            FlattenSynonyms(synonyms);

            // Reverse links come only from creature tags' relations. Meta tags receive them as
            // targets, but their own RelatedTags are not reversed.
            CreateReverseRelations(CreatureTags, MetaTags);
            // MetaTags gets no text lookup, so text can resolve only creature tags and content
            // flags.
            CreateReverseTagLookup(CreatureTags, CreatureTagTexts);
            CreateReverseTagLookup(ContentFlags, ContentFlagTexts);
            
            Debug.Log("Done loading tags");
        }

        /// <summary>
        /// Fills each tag's RelatedTagsReverse with the creature tags that relate to it, so the
        /// tag tree can be walked from a root down.
        /// </summary>
        private static void CreateReverseRelations(Dictionary<NGuid, TagData> tags, Dictionary<NGuid, TagData> metaTags)
        {
            // Example: if creature tags A and B both list M in RelatedTags, reverse[M] becomes [A,
            // B], in the enumeration order of tags. M then gets that array.
            var reverse = new Dictionary<NGuid, List<NGuid>>();
            foreach (var tag in tags)
            {
                foreach (var related in tag.Value.RelatedTags)
                {
                    if (!reverse.TryGetValue(related, out var list))
                        reverse.Add(related, list = new List<NGuid>());
                    list.Add(tag.Key);
                }
            }

            foreach (var entry in reverse)
            {
                // A target found in neither dictionary keeps its empty RelatedTagsReverse. A
                // target present in both is written only to tags.
                if (tags.TryGetValue(entry.Key, out var data))
                {
                    // The write-back is needed because data is a struct copy and the array is
                    // assigned, not mutated.
                    data.RelatedTagsReverse = entry.Value.ToArray();
                    tags[entry.Key] = data;
                }
                else if (metaTags.TryGetValue(entry.Key, out data))
                {
                    data.RelatedTagsReverse = entry.Value.ToArray();
                    metaTags[entry.Key] = data;
                }
            }
        }

        /// <summary>
        /// True when the tag relates directly to the given one (holds it in its RelatedTags);
        /// false for a tag not in the list.
        /// </summary>
        public static bool HasTagRelation(in Dictionary<NGuid, TagData> tagList, NGuid tag, NGuid relation)
        {
            // Only a direct relation counts; it does not follow chains of RelatedTags.
            return tagList.TryGetValue(tag, out var data) && data.RelatedTags.Contains(relation);
        }

        /// <summary>
        /// A tag whose name alone may not tell a content maker what it means: one that examples
        /// are given for.
        /// </summary>
        public static bool IsTagObscure(NGuid tag)
        {
            // Linear scan over every example list, so the cost grows with the total number of
            // examples.
            foreach (var example in CreatureExamples)
            {
                if (example.Value.Contains(tag))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Creature tags are checked before content flags. A meta tag or an unknown id gives null.
        /// </summary>
        public static string GetTagString(NGuid tag)
        {
            if (CreatureTags.TryGetValue(tag, out var data))
                return data.Text;
            if (ContentFlags.TryGetValue(tag, out data))
                return data.Text;

            return null;
        }


        /// <summary>
        /// Fixed ids that IsMaturityTag compares against by value.
        /// </summary>
        public static readonly NGuid MATURE_ALCOHOL = new NGuid("fda654f9-e68e-4081-88e0-64282a545f4d");
        public static readonly NGuid MATURE_DRUGS = new NGuid("53fdd2e1-b026-4cba-b18b-dee91ddb6039");
        public static readonly NGuid MATURE_VIOLENCE = new NGuid("d3ca51ab-00b3-4718-9136-4cd642cf0629");
        public static readonly NGuid MATURE_NUDE = new NGuid("e42383f0-f37d-4729-b5fc-85a0f87eb7bb");
        public static bool IsMaturityTag(NGuid tag)
        {
            if (tag == MATURE_ALCOHOL || tag == MATURE_DRUGS || tag == MATURE_VIOLENCE || tag == MATURE_NUDE)
                return true;
            return false;
        }
    }
}
