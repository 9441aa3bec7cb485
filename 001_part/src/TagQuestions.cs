/*
 * Builds the creature tagging questionnaire as three GUID-keyed dictionaries of question objects.
 * LoadCreatureQuestions first takes the meta tags, creature tags, synonyms and examples from Tags
 * into fields, then constructs every question, handing those tag dictionaries to the taxonomy and
 * query questions. Options attach the tag GUIDs declared as static constants and can name
 * follow-up questions by GUID; each follow-up they name is a key in FollowupQuestions. Conditions
 * on some questions refer to tags that answers to other questions attach. The public dictionaries
 * stay null until LoadCreatureQuestions runs, and each call replaces them with new instances.
 */
using System.Collections.Generic;
using Bounce.TaleSpire.AssetManagement;

using Bounce.ManagedCollections;
using Bounce.Unmanaged;

public class TagQuestions
{
    /// <summary>
    /// Tag GUIDs are used by value in option tags, root tags and conditions below, so changing one
    /// constant changes every place that refers to it; these six are attached directly by Yes-style
    /// answers or serve as roots of follow-ups.
    /// </summary>
    static readonly NGuid TAG_HUMAN = new NGuid( "d500a75e-8ed2-4d9d-8e08-3e1d37e45f0c" );
    static readonly NGuid TAG_HUMANOID = new NGuid( "4febc7e4-0dee-4ba7-a518-1b8a525f4948" );
    static readonly NGuid TAG_MONSTER = new NGuid( "7349de9c-8fe2-49b7-aa60-7127e44472c7" );
    static readonly NGuid TAG_DOMESTIC = new NGuid( "cd107c96-2969-4a4a-bca6-96a63066830f" );
    static readonly NGuid TAG_UNDEAD = new NGuid( "555fb6e1-9ee0-489b-94c0-2dbe019f100b" );
    static readonly NGuid TAG_ENCHANTED = new NGuid( "10b182d1-9824-478e-91ef-480439b6202a" );

    /// <summary>
    /// These four are always passed together, in this order, as the root set of both the hybrid
    /// humanoid question and the general taxonomy question.
    /// </summary>
    static readonly NGuid TAG_ANIMAL = new NGuid( "9b67a97f-5371-4832-88ad-0cfc817b8f3f" );
    static readonly NGuid TAG_PLANT = new NGuid( "1c486be1-29a4-43f1-abfe-f3bc7a915b3d" );
    static readonly NGuid TAG_FUNGUS = new NGuid( "740f6293-074b-4ae8-bf43-b44520cdb49b" );
    static readonly NGuid TAG_MACHINE = new NGuid( "22c595b9-e6de-4556-bd01-2bf09b20ae79" );

    /// <summary>
    /// Attached by the Land, Air and Water options of the domain question; the Neither option
    /// attaches no tag.
    /// </summary>
    static readonly NGuid TAG_LAND = new NGuid( "3965ee67-2e9e-4f6b-baff-23a52b3f1e74" );
    static readonly NGuid TAG_AIR = new NGuid( "df1612fb-9620-4a7d-841f-f4a58eb03065" );
    static readonly NGuid TAG_WATER = new NGuid( "dfe18917-9bf6-4fa4-a748-5d0d8c9814b3" );

    /// <summary>
    /// Root tag of the top-level mythical taxonomy question.
    /// </summary>
    static readonly NGuid TAG_MYTHICAL = new NGuid( "5d145a90-c81a-4487-92f6-2f2d557706f5" );

    /// <summary>
    /// Melee and ranged come from the fighting-type checkboxes and armed from the armed follow-up;
    /// each final combat suggestion lists armed plus one of melee or ranged as its conditions.
    /// </summary>
    static readonly NGuid TAG_MELEE_CREATURE = new NGuid( "5512967f-8579-4862-8e42-f99785eb385b" );
    static readonly NGuid TAG_RANGED_CREATURE = new NGuid( "4da22060-513d-428b-8bb4-467d2381108e" );
    static readonly NGuid TAG_ARMED = new NGuid( "3319ceaf-894d-4857-94d5-ba18916ebc69" );


    /// <summary>
    /// Nobility, executive and patron are roots of final suggestions, and commoner, attached by the
    /// commoner question, appears in the conditions of all three.
    /// </summary>
    static readonly NGuid TAG_NOBILITY = new NGuid( "53fd530b-6436-466a-9566-e4149acda510" );
    static readonly NGuid TAG_EXECUTIVE = new NGuid( "dbc987e1-a029-4944-8812-7a21ed9f6f1c" );
    static readonly NGuid TAG_COMMONER = new NGuid( "6415a057-3aec-4b46-a64f-0d2c1bf4a5db" );
    static readonly NGuid TAG_PATRON = new NGuid( "2d6b07cd-0969-4a30-aa5d-66d6d558f484" );

    /// <summary>
    /// Root of the taxonomy follow-up that the job question's Yes option shows.
    /// </summary>
    static readonly NGuid TAG_JOB = new NGuid( "0639e7b4-f500-4ff0-8c0a-3d85867cb773" );

    /// <summary>
    /// Attached by the Yes answer of the swarm question.
    /// </summary>
    static readonly NGuid TAG_SWARM = new NGuid( "6e199331-9c97-474c-ac65-40c6dfa820a1" );

    /// <summary>
    /// Archer, spellcaster and gunner are passed together as roots of the ranged suggestion, while
    /// fighter alone roots the melee suggestion.
    /// </summary>
    static readonly NGuid TAG_ARCHER = new NGuid( "021c0fb4-4dfd-49a2-bb35-fb5e7436a433" );
    static readonly NGuid TAG_SPELLCASTER = new NGuid( "e48d548d-4ca1-4631-8706-2bc41e05ab38" );
    static readonly NGuid TAG_GUNNER = new NGuid( "9b615eac-fdee-40f1-9e27-f60d81b50d0e" );
    static readonly NGuid TAG_FIGHTER = new NGuid( "c9ec95ed-3700-45ee-9d1c-b087979d8d3f" );


    /// <summary>
    /// Setting tags attached by the setting checkboxes; medieval is also one of the two conditions
    /// of the executive suggestion.
    /// </summary>
    static readonly NGuid SETTING_MEDIEVAL = new NGuid( "d7b85bc8-987c-4a4e-9355-194e6dc9f9d9" );
    static readonly NGuid SETTING_MODERN = new NGuid( "070a3187-359f-432f-b322-23f5dd116e99" );
    static readonly NGuid SETTING_SCIFI = new NGuid( "bd611c50-8792-4ba6-9e25-ae31e6654ae7" );

    /// <summary>
    /// Tag dictionaries taken from Tags at the start of LoadCreatureQuestions; they are handed to
    /// the taxonomy and query question constructors, so they must be set before any question is
    /// built.
    /// </summary>
    private Dictionary<NGuid, TagData> _metaTags;
    private Dictionary<NGuid, TagData> _tagList;
    /// <summary>
    /// Keyed by string, unlike the GUID-keyed tag dictionaries; only the example list is passed on,
    /// and only to taxonomy questions.
    /// </summary>
    private Dictionary<string, BList<NGuid>> _synonymList;
    private Dictionary<string, BList<NGuid>> _exampleList;

    /// <summary>
    /// Top-level questions, keyed by question GUID.
    /// </summary>
    public Dictionary<NGuid, Question> QuestionList;
    /// <summary>
    /// Questions reached only through an option's showFollowup list; the keys here must match the
    /// GUIDs those lists name.
    /// </summary>
    public Dictionary<NGuid, Question> FollowupQuestions;
    /// <summary>
    /// Questions that each carry one or two conditions on tags collected from earlier answers.
    /// </summary>
    public Dictionary<NGuid, Question> FinalSuggestions;

#region Question GUIDs
    /// <summary>
    /// Each question GUID is used twice per entry: as its dictionary key and as the question's own
    /// id argument.
    /// </summary>
    static readonly NGuid Q_SETTING = new NGuid( "be8f6b49-dc54-4277-ad09-2872f9e9039a" );

    /// <summary>
    /// Q_HUMANOIDS_HYBRID and Q_HUMANOIDS are both shown by the Humanoid option, hybrid listed
    /// first.
    /// </summary>
    static readonly NGuid Q_HUMAN = new NGuid( "fb011940-ab14-440b-9066-c297ffc0e838" );
    static readonly NGuid Q_HUMANOIDS = new NGuid( "2174c1fc-afd6-452b-adfc-7a9a9a28ab0d" );
    static readonly NGuid Q_HUMANOIDS_HYBRID = new NGuid( "815f8679-288d-432a-a8af-e568dfb7e60d" );

    static readonly NGuid Q_MONSTROUS = new NGuid( "28d3262d-f7cd-4e5f-804a-e8c560af7871" );

    static readonly NGuid Q_DOMESTICATED = new NGuid( "a644fcba-e098-42bd-bc55-5744c8fc5afc" );

    static readonly NGuid Q_UNDEAD = new NGuid( "2645d33b-7eb9-464b-b6ad-e78c4df47f3c" );
    static readonly NGuid Q_ENCHANTED = new NGuid( "b1cbbab2-9e7b-475c-8446-b24c523efac1" );
    /// <summary>
    /// Shown only by the Yes options of the undead and enchanted questions respectively.
    /// </summary>
    static readonly NGuid Q_UNDEAD_FOLLOWUP = new NGuid( "96da4b19-1108-420b-976c-20dd2511f9c7" );
    static readonly NGuid Q_ENCHANTED_FOLLOWUP = new NGuid( "a138539c-2165-43fe-a7ef-9ad504b02a1d" );

    /// <summary>
    /// Q_TAXONOMY is shown by the Neither option of the human question, whereas Q_DOMAIN and
    /// Q_MYTHICAL sit in the top-level list.
    /// </summary>
    static readonly NGuid Q_TAXONOMY = new NGuid( "9b90a847-2f5b-4c1c-b502-668b68b9d7ff" );
    static readonly NGuid Q_DOMAIN = new NGuid( "ac4e6b41-6b34-426e-a777-eff44e32c413" );
    static readonly NGuid Q_MYTHICAL = new NGuid( "ccb74576-fd3d-4b0c-bff1-9c9865ab291c" );

    /// <summary>
    /// Q_ARMED is the follow-up of both the Melee and Ranged checkboxes, so selecting both names it
    /// twice.
    /// </summary>
    static readonly NGuid Q_FIGHTING_TYPE = new NGuid( "189727ed-df38-4d74-b870-d2cdf896b4b0" );
    static readonly NGuid Q_ARMED = new NGuid( "0da46476-6818-4165-916d-f77fc66982c7" );

    static readonly NGuid Q_COMMON = new NGuid( "1368af35-f2e5-4550-abe5-a815206fbd82" );

    /// <summary>
    /// Suggestion GUIDs key FinalSuggestions; Q_JOB is top-level and Q_JOB_QUERY is its follow-up.
    /// </summary>
    static readonly NGuid Q_NOBILITY_SUGGESTION = new NGuid( "3efdc087-cf82-425a-89c7-86cfce5a7d01" );
    static readonly NGuid Q_EXECUTIVE_SUGGESTION = new NGuid( "f67ae5b2-3c35-4b50-a1c8-bec71fae7ad2" );
    static readonly NGuid Q_JOB = new NGuid( "2a438282-8c6f-468a-adfa-40c573147734" );
    static readonly NGuid Q_JOB_QUERY = new NGuid( "626090aa-9194-46b2-baad-028330dfb161" );

    static readonly NGuid Q_SWARM = new NGuid( "c010a63e-be56-452e-bdeb-d6088e4e6841" );

    /// <summary>
    /// Ranged and melee suggestions differ in one condition tag and in their roots.
    /// </summary>
    static readonly NGuid Q_RANGED_SUGGESTION = new NGuid( "af36931d-1ee4-49a8-a7ad-806b3ed9f1b1" );
    static readonly NGuid Q_MELEE_SUGGESTION = new NGuid( "05d82c71-84d4-4714-8bee-77fee199aa88" );

    static readonly NGuid Q_COMMONER_SUGGESTION = new NGuid( "8acfa4e7-1135-4093-9f14-7bb461ee2cb9" );
#endregion

    /// <summary>
    /// Must run before the public dictionaries are read, since they are null until then. The four
    /// field assignments come first because the question constructors receive those fields as
    /// arguments; on a first call, moving them below would pass null. Each dictionary is built by a
    /// collection initializer that calls Add, so a repeated key throws ArgumentException before the
    /// field is assigned, leaving that field's previous dictionary in place.
    /// </summary>
    public void LoadCreatureQuestions()
    {
        // These fields hold whatever dictionaries the Tags properties return; Dictionary is a
        // reference type, so nothing is copied here.
        _metaTags = Tags.MetaTags;
        _tagList = Tags.CreatureTags;
        _synonymList = Tags.CreatureSynonyms;
        _exampleList = Tags.CreatureExamples;
        
        {
            // Option GUIDs are written inline rather than as constants; in Q_SETTING and
            // Q_FIGHTING_TYPE the defaultDeselect argument repeats the literal of the None and Not
            // Combat checkbox, so the two literals must change together. In Q_MYTHICAL, the
            // positional null and false that follow the question text fall in the description and
            // multiSelect positions, which Q_HUMANOIDS names explicitly, so the mythical list has
            // no description and multiSelect false. Q_DOMESTICATED is the only top-level question
            // with conditions, both on tags the human question attaches.
            QuestionList = new Dictionary<NGuid, Question> {
                { Q_SETTING, new SelectQuestion(
                    Q_SETTING,
                    "Does your creature fit any of these settings/genres?",
                    options: new Option[] {
                        new CheckboxOption( new NGuid("b51600d4-d215-444c-91ba-826469f043df"), "Medieval Fantasy", tags: new NGuid[]{ SETTING_MEDIEVAL } ),
                        new CheckboxOption( new NGuid("d38c05c1-c84b-45b5-877d-3c1fd6debd9e"), "Modern/Contemporary", description: "Anything that fits in our current time", tags: new NGuid[]{ SETTING_MODERN } ),
                        new CheckboxOption( new NGuid("2d7ea9ac-ec92-4de2-b617-2ac97b101f57"), "Science Fiction", tags: new NGuid[]{ SETTING_SCIFI } ),

                        new CheckboxOption( new NGuid("bab97d35-f59e-4db7-afee-d8af8a032953"), "None" ),
                    }, defaultDeselect: new NGuid( "bab97d35-f59e-4db7-afee-d8af8a032953" )
                )},
                { Q_HUMAN, new RadioQuestion(
                    Q_HUMAN,
                    "Is your creature humanoid or not?",
                    options: new Option[] {
                        new RadioOption( new NGuid("3c61768b-5a5b-4971-aeb7-bf0c8a92621a"), "Human", tags: new NGuid[] { TAG_HUMAN } ),
                        new RadioOption( new NGuid("f6607da9-a4db-4dde-98d7-a32c2dfef4c3"), "Humanoid", tags: new NGuid[] { TAG_HUMANOID }, showFollowup: new NGuid[] { Q_HUMANOIDS_HYBRID, Q_HUMANOIDS } ),

                        new RadioOption( new NGuid("5518c3b2-0dd3-4132-b896-1a73ee9350fb"), "Neither", showFollowup: new NGuid[] { Q_TAXONOMY } ),
                    }
                )},

                { Q_MONSTROUS, new RadioQuestion(
                    Q_MONSTROUS,
                    "Does the term \"monster\" fit your creature?",
                    description: "Is it something grotesque/bizarre/otherworldly/mutated/... Monsters are not normal animals like wolves or bears",
                    options: new Option[] {
                        new RadioOption( new NGuid("352a7d8d-0b82-440a-9ea1-80ac02472b15"), "Yes", tags: new NGuid[] { TAG_MONSTER } ),
                        new RadioOption( new NGuid("17455756-e68b-460c-ab20-0325a0e45db3"), "No" )
                    }
                )},

                { Q_DOMESTICATED, new RadioQuestion(
                    Q_DOMESTICATED,
                    "Is your creature typically domesticated by humans?",
                    options: new Option[] {
                        new RadioOption( new NGuid("f49775a6-6543-4987-953c-8ebc5a959fc7"), "Yes", tags: new NGuid[] { TAG_DOMESTIC } ),
                        new RadioOption( new NGuid("8d34ea2b-a523-4389-b5fe-273a8561e837"), "No" )
                    },
                    conditions: new QuestionCondition[] {
                        new QuestionCondition( TAG_HUMAN, true ),
                        new QuestionCondition( TAG_HUMANOID, true )
                    }
                )},

                { Q_UNDEAD, new RadioQuestion(
                    Q_UNDEAD,
                    "Is this creature Undead",
                    description: "Is it a ghost, zombie or similar",
                    options: new Option[] {
                        new RadioOption( new NGuid("284e7328-942c-45e3-af69-51f5ee694787"), "Yes", tags: new NGuid[] { TAG_UNDEAD }, showFollowup: new NGuid[] { Q_UNDEAD_FOLLOWUP } ),
                        new RadioOption( new NGuid("17c1e2cc-548f-4d3d-9be8-942b5b0eca67"), "No" )
                    }
                )},

                { Q_ENCHANTED, new RadioQuestion(
                    Q_ENCHANTED,
                    "Is your creature an object that has been magically enchanted to move.",
                    description: "Like a floating armor or sword",
                    options: new Option[] {
                        new RadioOption( new NGuid("f21f412e-8f65-4550-ae5a-6f5eef1df6e6"), "Yes", tags: new NGuid[] { TAG_ENCHANTED }, showFollowup: new NGuid[] { Q_ENCHANTED_FOLLOWUP } ),
                        new RadioOption( new NGuid("7e865a0e-145c-4a26-92c0-e5daa2ed19f5"), "No" )
                    }
                )},

                { Q_DOMAIN, new RadioQuestion(
                    Q_DOMAIN,
                    "Which domain(s) fit to your creature? Where does it live and \"feel at home\"?",
                    description: "Think of the \"typical\" natural environment - humans can swim or live on boats, but are not sea creatures. Most birds are not land creatures even if they can walk, etc",
                    options: new Option[] {
                        new RadioOption( new NGuid("4db4c7ba-3d3f-48b1-9a72-6d0bf06a6a84"), "Land", tags: new NGuid[] { TAG_LAND } ),
                        new RadioOption( new NGuid("28cd1a1c-27c2-4d51-b517-acddbf0f4b93"), "Air", tags: new NGuid[] { TAG_AIR } ),
                        new RadioOption( new NGuid("7830a876-90bb-4ae9-9d62-71c202057042"), "Water", tags: new NGuid[] { TAG_WATER } ),
                        new RadioOption( new NGuid("ce168c47-3e54-4a0f-9566-bd58886671eb"), "Neither", description: "If there is no clear domain for your creature, select this." )
                    }
                )},

                { Q_MYTHICAL, new TaxonomyQuestion(
                    Q_MYTHICAL,
                    "Do any of the tags in the following list fit your creature?",
                    null, false,
                    rootTag: TAG_MYTHICAL, _metaTags, _tagList, _exampleList
                )},

                { Q_FIGHTING_TYPE, new SelectQuestion(
                    Q_FIGHTING_TYPE,
                    "If this creature's main purpose is visibly combat, how does it fight?",
                    description: "Does it fight at range or in melee combat (or both)",
                    options: new Option[] {
                        new CheckboxOption( new NGuid("e964f8c8-ce8b-4868-9daa-e989ac4fe538"), "Melee", tags: new NGuid[] { TAG_MELEE_CREATURE }, showFollowup: new NGuid[] { Q_ARMED } ),
                        new CheckboxOption( new NGuid("f7b6cd8c-2d72-4ccd-be15-4ccbd3142062"), "Ranged", tags: new NGuid[] { TAG_RANGED_CREATURE }, showFollowup: new NGuid[] { Q_ARMED } ),

                        new CheckboxOption( new NGuid("6bd60ceb-e1c0-43e5-9746-b4efe39ed1ad"), "Not Combat", description: "Select this even if the creature *can* fight, but it's not one of the primary parts of the creature's design/purpose" )
                    },
                    defaultDeselect: new NGuid("6bd60ceb-e1c0-43e5-9746-b4efe39ed1ad")
                )},

                { Q_COMMON, new RadioQuestion(
                    Q_COMMON,
                    "Is your mini a \"normal\" commoner?",
                    description: "Like a \"standard\" NPC you would fill a village or town with, without many unique features.",
                    options: new Option[] {
                        new RadioOption( new NGuid("e72d2191-9e62-437b-adba-f3bfc17dcea5"), "Yes", tags: new NGuid[] { TAG_COMMONER } ),
                        new RadioOption( new NGuid("61f9b736-84c0-4099-922c-eb08abdf7180"), "No" )
                    }
                )},
                { Q_JOB, new RadioQuestion(
                    Q_JOB,
                    "Does your creature have a visual indication of a job/occupation they may be performing?",
                    description: "Are any \"tools of the trade\" visible/carried by your creature. Eg: A blacksmith carrying a hammer and wearing an apron, a police officer in uniform, ...",
                    options: new Option[] {
                        new RadioOption( new NGuid("d294de0d-401d-41ce-b275-0fc9a0266d5f"), "Yes", showFollowup: new NGuid[] { Q_JOB_QUERY } ),
                        new RadioOption( new NGuid("cc6f61f1-3ddb-49f4-a7df-4a0850076b47"), "No" )
                    }
                )},

                { Q_SWARM, new RadioQuestion(
                    Q_SWARM,
                    "Does your creature depict a swarm of something?",
                    description: "For example a swarm of rats",
                    options: new Option[] {
                        new RadioOption( new NGuid("a5be42fa-4d32-40f4-85b0-1839953db4d6"), "Yes", tags: new NGuid[] { TAG_SWARM } ),
                        new RadioOption( new NGuid("b5e20180-c1ca-410d-80aa-b2c4333d9023"), "No" )
                    }
                )}
            };
            
            // Every key here is named by some option's showFollowup list in QuestionList. Hybrid
            // and general taxonomy share the same four roots, and the general taxonomy question
            // also receives TAG_HUMANOID as hiddenRootTag. Query questions take only the meta and
            // creature tags, not the example list. Q_JOB_QUERY passes null text and null
            // description, so the text shown comes only from its TAG_JOB root handling.
            FollowupQuestions = new Dictionary<NGuid, Question> {
                { Q_HUMANOIDS_HYBRID, new TaxonomyQuestion(
                    Q_HUMANOIDS_HYBRID,
                    "If your humanoid is \"animal related\" (eg: Catfolk, Birdfolk, ...) select the corresponding categories",
                    description: "This also includes things like Plantfolk or Machinefolk, not just strictly animals",
                    multiSelect: true,
                    rootTags: new NGuid[] { TAG_ANIMAL, TAG_PLANT, TAG_FUNGUS, TAG_MACHINE },
                    _metaTags, _tagList, _exampleList
                )},
                { Q_HUMANOIDS, new TaxonomyQuestion(
                    Q_HUMANOIDS,
                    "Otherwise, select a fitting description here",
                    description: "Skip if none fit",
                    multiSelect: false,
                    rootTag: TAG_HUMANOID,
                    _metaTags, _tagList, _exampleList
                )},

                { Q_TAXONOMY, new TaxonomyQuestion(
                    Q_TAXONOMY,
                    "Select where in the taxonomic tree your creature fits. Skip if nothing fits.",
                    description: "Plant is for things like shambling mounds",
                    multiSelect: true,
                    rootTags: new NGuid[] { TAG_ANIMAL, TAG_PLANT, TAG_FUNGUS, TAG_MACHINE },
                    _metaTags, _tagList, _exampleList,
                    hiddenRootTag: TAG_HUMANOID
                )},

                { Q_UNDEAD_FOLLOWUP, new QueryQuestion(
                    Q_UNDEAD_FOLLOWUP,
                    "Undead",
                    null, false,
                    rootTag: TAG_UNDEAD,
                    _metaTags, _tagList
                )},
                { Q_ENCHANTED_FOLLOWUP, new QueryQuestion(
                    Q_ENCHANTED_FOLLOWUP,
                    "Enchanted",
                    null, false,
                    rootTag: TAG_ENCHANTED,
                    _metaTags, _tagList
                )},

                { Q_ARMED, new RadioQuestion(
                    Q_ARMED,
                    "Does your creature carry weapons for combat or does it use its body",
                    description: "Weapons like a sword, bow or gun versus body like claws, fang or spit",
                    options: new Option[] {
                        new RadioOption( new NGuid("14944b50-9189-43fc-95a7-b087bddc45ef"), "Armed", description: "Minis like Mechs with integrated weapons count as armed", tags: new NGuid[] { TAG_ARMED } ),
                        new RadioOption( new NGuid("ec7e7554-558d-4c18-9dee-2c8637bfd538"), "Unarmed" )
                    }
                )},
                { Q_JOB_QUERY, new TaxonomyQuestion(
                    Q_JOB_QUERY,
                    null, null, false,
                    rootTag: TAG_JOB,
                    _metaTags, _tagList, _exampleList
                )}
            };

            // Every entry here passes null text, null description and true for the multiSelect
            // position. Conditions pair a tag with a boolean: the combat suggestions use false for
            // both their tags, the nobility suggestion uses commoner with true, and the commoner
            // suggestion uses the same tag with false. Executive is the only suggestion mixing a
            // setting tag, medieval, into its conditions.
            FinalSuggestions = new Dictionary<NGuid, Question> {
                { Q_RANGED_SUGGESTION, new QueryQuestion(
                    Q_RANGED_SUGGESTION,
                    null, null, true,
                    rootTags: new NGuid[]{ TAG_ARCHER, TAG_SPELLCASTER, TAG_GUNNER },
                    _metaTags, _tagList,
                    conditions: new QuestionCondition[] { new QuestionCondition( TAG_ARMED, false ), new QuestionCondition( TAG_RANGED_CREATURE, false ) }
                )},
                { Q_MELEE_SUGGESTION, new QueryQuestion(
                    Q_MELEE_SUGGESTION,
                    null, null, true,
                    rootTag: TAG_FIGHTER,
                    _metaTags, _tagList,
                    conditions: new QuestionCondition[] { new QuestionCondition( TAG_ARMED, false ), new QuestionCondition( TAG_MELEE_CREATURE, false ) }
                )},

                { Q_NOBILITY_SUGGESTION, new QueryQuestion(
                    Q_NOBILITY_SUGGESTION,
                    null, null, true,
                    rootTag: TAG_NOBILITY,
                    _metaTags, _tagList,
                    conditions: new QuestionCondition[] { new QuestionCondition( TAG_COMMONER, true ) }
                )},
                { Q_EXECUTIVE_SUGGESTION, new QueryQuestion(
                    Q_EXECUTIVE_SUGGESTION,
                    null, null, true,
                    rootTag: TAG_EXECUTIVE,
                    _metaTags, _tagList,
                    conditions: new QuestionCondition[] { new QuestionCondition( TAG_COMMONER, true ), new QuestionCondition( SETTING_MEDIEVAL, true ) }
                )},
                { Q_COMMONER_SUGGESTION, new TaxonomyQuestion(
                    Q_COMMONER_SUGGESTION,
                    null, null, true,
                    rootTag: TAG_PATRON,
                    _metaTags, _tagList, _exampleList,
                    conditions: new QuestionCondition[] { new QuestionCondition( TAG_COMMONER, false ) }
                )}
            };
        }
    }
}
