/*
 * Holds the static tag tables: a JSON graph of tag nodes and implication edges kept as one
 * verbatim string, the dictionaries used for lookups, and a fixed map of capability flags. The
 * string is a JSON array with one row per node. Each row holds a node with a numeric identity, one
 * label, and properties with a GUID id and display text, plus a relationship that is either null
 * or one edge. Node identities run from 0 to 38 and equal each row's position in the array.
 * CapabilityFlags is filled at type initialization and is readonly only as a reference, so its
 * three entries can still be changed; the other dictionaries stay null until assigned.
 */
using System.Collections.Generic;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;

namespace Bounce.TaleSpire.AssetManagement
{
    public static partial class Tags
    {
        /// <summary>
        /// The tag graph as JSON rows of {"node": ..., "relationship": ...}, read by InitTags: the
        /// tags the creature questions and the creature editor name (creature tags and content
        /// flags), and the IMPLIES relations the questions' tag trees expand.
        /// </summary>
        private const string RAW_TAGS = @"[
            {""node"": {""identity"": 0, ""labels"": [""creature""], ""properties"": {""id"": ""d500a75e-8ed2-4d9d-8e08-3e1d37e45f0c"", ""text"": ""human""}}, ""relationship"": null},
            {""node"": {""identity"": 1, ""labels"": [""creature""], ""properties"": {""id"": ""4febc7e4-0dee-4ba7-a518-1b8a525f4948"", ""text"": ""humanoid""}}, ""relationship"": null},
            {""node"": {""identity"": 2, ""labels"": [""creature""], ""properties"": {""id"": ""7349de9c-8fe2-49b7-aa60-7127e44472c7"", ""text"": ""monster""}}, ""relationship"": null},
            {""node"": {""identity"": 3, ""labels"": [""creature""], ""properties"": {""id"": ""cd107c96-2969-4a4a-bca6-96a63066830f"", ""text"": ""domestic""}}, ""relationship"": null},
            {""node"": {""identity"": 4, ""labels"": [""creature""], ""properties"": {""id"": ""555fb6e1-9ee0-489b-94c0-2dbe019f100b"", ""text"": ""undead""}}, ""relationship"": null},
            {""node"": {""identity"": 5, ""labels"": [""creature""], ""properties"": {""id"": ""10b182d1-9824-478e-91ef-480439b6202a"", ""text"": ""enchanted""}}, ""relationship"": null},
            {""node"": {""identity"": 6, ""labels"": [""creature""], ""properties"": {""id"": ""9b67a97f-5371-4832-88ad-0cfc817b8f3f"", ""text"": ""animal""}}, ""relationship"": null},
            {""node"": {""identity"": 7, ""labels"": [""creature""], ""properties"": {""id"": ""1c486be1-29a4-43f1-abfe-f3bc7a915b3d"", ""text"": ""plant""}}, ""relationship"": null},
            {""node"": {""identity"": 8, ""labels"": [""creature""], ""properties"": {""id"": ""740f6293-074b-4ae8-bf43-b44520cdb49b"", ""text"": ""fungus""}}, ""relationship"": null},
            {""node"": {""identity"": 9, ""labels"": [""creature""], ""properties"": {""id"": ""22c595b9-e6de-4556-bd01-2bf09b20ae79"", ""text"": ""machine""}}, ""relationship"": null},
            {""node"": {""identity"": 10, ""labels"": [""creature""], ""properties"": {""id"": ""3965ee67-2e9e-4f6b-baff-23a52b3f1e74"", ""text"": ""land""}}, ""relationship"": null},
            {""node"": {""identity"": 11, ""labels"": [""creature""], ""properties"": {""id"": ""df1612fb-9620-4a7d-841f-f4a58eb03065"", ""text"": ""air""}}, ""relationship"": null},
            {""node"": {""identity"": 12, ""labels"": [""creature""], ""properties"": {""id"": ""dfe18917-9bf6-4fa4-a748-5d0d8c9814b3"", ""text"": ""water""}}, ""relationship"": null},
            {""node"": {""identity"": 13, ""labels"": [""creature""], ""properties"": {""id"": ""5d145a90-c81a-4487-92f6-2f2d557706f5"", ""text"": ""mythical""}}, ""relationship"": null},
            {""node"": {""identity"": 14, ""labels"": [""creature""], ""properties"": {""id"": ""5512967f-8579-4862-8e42-f99785eb385b"", ""text"": ""melee""}}, ""relationship"": null},
            {""node"": {""identity"": 15, ""labels"": [""creature""], ""properties"": {""id"": ""4da22060-513d-428b-8bb4-467d2381108e"", ""text"": ""ranged""}}, ""relationship"": null},
            {""node"": {""identity"": 16, ""labels"": [""creature""], ""properties"": {""id"": ""3319ceaf-894d-4857-94d5-ba18916ebc69"", ""text"": ""armed""}}, ""relationship"": null},
            {""node"": {""identity"": 17, ""labels"": [""creature""], ""properties"": {""id"": ""53fd530b-6436-466a-9566-e4149acda510"", ""text"": ""nobility""}}, ""relationship"": null},
            {""node"": {""identity"": 18, ""labels"": [""creature""], ""properties"": {""id"": ""dbc987e1-a029-4944-8812-7a21ed9f6f1c"", ""text"": ""executive""}}, ""relationship"": null},
            {""node"": {""identity"": 19, ""labels"": [""creature""], ""properties"": {""id"": ""6415a057-3aec-4b46-a64f-0d2c1bf4a5db"", ""text"": ""commoner""}}, ""relationship"": null},
            {""node"": {""identity"": 20, ""labels"": [""creature""], ""properties"": {""id"": ""2d6b07cd-0969-4a30-aa5d-66d6d558f484"", ""text"": ""patron""}}, ""relationship"": null},
            {""node"": {""identity"": 21, ""labels"": [""creature""], ""properties"": {""id"": ""0639e7b4-f500-4ff0-8c0a-3d85867cb773"", ""text"": ""job""}}, ""relationship"": null},
            {""node"": {""identity"": 22, ""labels"": [""creature""], ""properties"": {""id"": ""6e199331-9c97-474c-ac65-40c6dfa820a1"", ""text"": ""swarm""}}, ""relationship"": null},
            {""node"": {""identity"": 23, ""labels"": [""creature""], ""properties"": {""id"": ""021c0fb4-4dfd-49a2-bb35-fb5e7436a433"", ""text"": ""archer""}}, ""relationship"": {""identity"": 1, ""start"": 23, ""end"": 21, ""type"": ""IMPLIES""}},
            {""node"": {""identity"": 24, ""labels"": [""creature""], ""properties"": {""id"": ""e48d548d-4ca1-4631-8706-2bc41e05ab38"", ""text"": ""spellcaster""}}, ""relationship"": {""identity"": 2, ""start"": 24, ""end"": 21, ""type"": ""IMPLIES""}},
            {""node"": {""identity"": 25, ""labels"": [""creature""], ""properties"": {""id"": ""9b615eac-fdee-40f1-9e27-f60d81b50d0e"", ""text"": ""gunner""}}, ""relationship"": {""identity"": 3, ""start"": 25, ""end"": 21, ""type"": ""IMPLIES""}},
            {""node"": {""identity"": 26, ""labels"": [""creature""], ""properties"": {""id"": ""c9ec95ed-3700-45ee-9d1c-b087979d8d3f"", ""text"": ""fighter""}}, ""relationship"": {""identity"": 4, ""start"": 26, ""end"": 21, ""type"": ""IMPLIES""}},
            {""node"": {""identity"": 27, ""labels"": [""creature""], ""properties"": {""id"": ""963b2fd7-d20c-4ee2-bb75-433dbfeddd65"", ""text"": ""dragonfolk""}}, ""relationship"": {""identity"": 5, ""start"": 27, ""end"": 1, ""type"": ""IMPLIES""}},
            {""node"": {""identity"": 28, ""labels"": [""creature""], ""properties"": {""id"": ""9daa554b-020d-47ba-a371-235863eda0d7"", ""text"": ""kobold""}}, ""relationship"": {""identity"": 6, ""start"": 28, ""end"": 1, ""type"": ""IMPLIES""}},
            {""node"": {""identity"": 29, ""labels"": [""creature""], ""properties"": {""id"": ""d7b85bc8-987c-4a4e-9355-194e6dc9f9d9"", ""text"": ""medieval""}}, ""relationship"": null},
            {""node"": {""identity"": 30, ""labels"": [""creature""], ""properties"": {""id"": ""070a3187-359f-432f-b322-23f5dd116e99"", ""text"": ""modern""}}, ""relationship"": null},
            {""node"": {""identity"": 31, ""labels"": [""creature""], ""properties"": {""id"": ""bd611c50-8792-4ba6-9e25-ae31e6654ae7"", ""text"": ""sci-fi""}}, ""relationship"": null},
            {""node"": {""identity"": 32, ""labels"": [""contentflag""], ""properties"": {""id"": ""694bf16a-9b5f-4524-8449-40ddbe7f2fea"", ""text"": ""2d""}}, ""relationship"": null},
            {""node"": {""identity"": 33, ""labels"": [""contentflag""], ""properties"": {""id"": ""005f38a1-81d9-48e8-81f2-6c33a1d7536d"", ""text"": ""unpainted""}}, ""relationship"": null},
            {""node"": {""identity"": 34, ""labels"": [""contentflag""], ""properties"": {""id"": ""1e4b6a8e-e91a-44fa-b52c-959709f92831"", ""text"": ""ai-created""}}, ""relationship"": null},
            {""node"": {""identity"": 35, ""labels"": [""contentflag""], ""properties"": {""id"": ""fda654f9-e68e-4081-88e0-64282a545f4d"", ""text"": ""mature-alcohol""}}, ""relationship"": null},
            {""node"": {""identity"": 36, ""labels"": [""contentflag""], ""properties"": {""id"": ""53fdd2e1-b026-4cba-b18b-dee91ddb6039"", ""text"": ""mature-drugs""}}, ""relationship"": null},
            {""node"": {""identity"": 37, ""labels"": [""contentflag""], ""properties"": {""id"": ""d3ca51ab-00b3-4718-9136-4cd642cf0629"", ""text"": ""mature-violence""}}, ""relationship"": null},
            {""node"": {""identity"": 38, ""labels"": [""contentflag""], ""properties"": {""id"": ""e42383f0-f37d-4729-b5fc-85a0f87eb7bb"", ""text"": ""mature-nudity""}}, ""relationship"": null}
        ]";

        /// <summary>
        /// Filled by InitTags: tags by id, the reverse text lookups, and each synonym's text
        /// with the creature tags it stands for.
        /// </summary>
        public static Dictionary<NGuid, TagData> ContentFlags;
        /// <summary>
        /// Keyed by display text, the reverse of ContentFlags. The seven contentflag rows
        /// (identities 32 to 38) all have different texts, such as "unpainted" and
        /// "mature-violence", so no entry would overwrite another in a text-keyed dictionary.
        /// </summary>
        public static Dictionary<string, NGuid> ContentFlagTexts;
        /// <summary>
        /// The table labels rows 0 to 31 creature, so 32 creature tags. Rows 23 to 28 carry IMPLIES
        /// edges whose start is always the row's own node. Rows 23 to 26 (archer, spellcaster,
        /// gunner, fighter) each end at 21 (job), and rows 27 and 28 (dragonfolk, kobold) end at 1
        /// (humanoid). So a creature tagged archer also implies job.
        /// </summary>
        public static Dictionary<NGuid, TagData> CreatureTags;
        /// <summary>
        /// Text to id, the reverse of CreatureTags. All 32 creature texts in the table differ.
        /// Dictionary keys of type string compare ordinally and case-sensitively by default, so
        /// "Human" would not find "human".
        /// </summary>
        public static Dictionary<string, NGuid> CreatureTagTexts;
        /// <summary>
        /// One text can stand for several tags, hence a BList of ids per key rather than a single
        /// NGuid.
        /// </summary>
        public static Dictionary<string, BList<NGuid>> CreatureSynonyms;
        /// <summary>
        /// Tags that only group others (the roots the questionnaire asks from), and example texts
        /// with the creature tags they are examples of.
        /// </summary>
        public static Dictionary<NGuid, TagData> MetaTags;
        /// <summary>
        /// Same shape as CreatureSynonyms: each example text maps to the list of creature tag ids
        /// it is an example of.
        /// </summary>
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
