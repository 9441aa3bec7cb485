/*
 * Drives the creature tag questionnaire through its own methods and through
 * QuestionnaireTagWindow, whose drawn lines GUIDriver gathers in Shown and whose controls it
 * clicks or sets in drawing order. The constructor replaces the static Tags tables with four
 * creature tags, elf and humanoid linked both ways, and "zombie" as a synonym of undead, and every
 * expected tag list follows from that data. Open hooks InteractionCallback so each time the window
 * applies tags, a copy of FinalTags is added to _appliedTags. Each Click or Set is followed by
 * Repaint, and a test reads its effect only after that draw. xUnit runs the "Editor" collection's
 * tests one at a time, which they need because Tags and the window's Questionnaire are static.
 */
using System.Collections.Generic;
using System.Linq;
using Bounce.ManagedCollections;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.EditorParts
{
    [Collection("Editor")]
    public class QuestionnaireTests : System.IDisposable
    {
        // Tags the creature questions name (human, humanoid, undead) and one of the test's own under humanoid.
        static readonly NGuid Human = new NGuid("d500a75e-8ed2-4d9d-8e08-3e1d37e45f0c");
        static readonly NGuid Humanoid = new NGuid("4febc7e4-0dee-4ba7-a518-1b8a525f4948");
        static readonly NGuid Undead = new NGuid("555fb6e1-9ee0-489b-94c0-2dbe019f100b");
        static readonly NGuid Elf = new NGuid("6c1bd2a4-7f0e-4b8c-9a53-2d1e0f6b7c11");
        static readonly NGuid QuestionHuman = new NGuid("fb011940-ab14-440b-9066-c297ffc0e838");

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own scope, disposed in
        /// Dispose.
        /// </summary>
        private readonly EditorScope _editor = new EditorScope();
        /// <summary>
        /// One entry per callback; ToList takes a snapshot, so later changes to FinalTags leave
        /// earlier entries as they were.
        /// </summary>
        private readonly List<List<NGuid>> _appliedTags = new List<List<NGuid>>();

        public QuestionnaireTests()
        {
            // Humanoid names elf in RelatedTagsReverse and elf names humanoid in RelatedTags; with
            // that, a hand-added Elf brings Humanoid into FinalTags in the search test.
            var humanoid = new TagData("humanoid") { RelatedTagsReverse = new[] { Elf } };
            var elf = new TagData("elf");
            elf.RelatedTags.Add(Humanoid);
            // Every table is replaced, so nothing an earlier test put into the static Tags is left
            // over.
            Tags.ContentFlags = new Dictionary<NGuid, TagData>();
            Tags.MetaTags = new Dictionary<NGuid, TagData>();
            Tags.CreatureTags = new Dictionary<NGuid, TagData>
            {
                { Human, new TagData("human") }, { Humanoid, humanoid }, { Undead, new TagData("undead") }, { Elf, elf },
            };
            // Text-to-id lookup built from CreatureTags; ToDictionary throws if two tags share a
            // text, so the four texts must stay distinct.
            Tags.CreatureTagTexts = Tags.CreatureTags.ToDictionary(t => t.Value.Text, t => t.Key);
            // Only synonym: the custom tag "zombie" is expected to bring in Undead.
            Tags.CreatureSynonyms = new Dictionary<string, BList<NGuid>> { { "zombie", new BList<NGuid>(new[] { Undead }) } };
            Tags.CreatureExamples = new Dictionary<string, BList<NGuid>>();
        }

        public void Dispose() => _editor.Dispose();

        // Opens the questionnaire window the way the creature editor does; the callback applies the tags to "the asset".
        private QuestionnaireTagWindow Open(TagQuestionnaire questionnaire)
        {
            // Set before the window opens, so the first interaction is already recorded.
            questionnaire.InteractionCallback = () => _appliedTags.Add(questionnaire.FinalTags.ToList());
            var window = EditorWindow.GetWindow<QuestionnaireTagWindow>("Tag Questionnaire");
            // The window draws whatever questionnaire this static holds; the clipboard test
            // assigns it again to swap questionnaires on the same window.
            QuestionnaireTagWindow.Questionnaire = questionnaire;
            return window;
        }

        // Option toggles are drawn without text of their own (their label sits beside them), so the
        // person at the screen picks the toggle by its place: those before it are left as they are.
        private static void ClickToggle(int index)
        {
            // ClickToggle(5), for example, sets the toggles at places 0 to 4 and clicks the one at
            // place 5.
            for (int i = 0; i < index; i++)
                GUIDriver.Set("", false);
            GUIDriver.Click("");
        }

        [Fact]
        public void AnsweringAQuestionGivesTheAssetItsTags()
        {
            var window = Open(new TagQuestionnaire(DbContentKind.Creature));
            window.Repaint();
            Assert.Contains(GUIDriver.Shown, l => l.Contains("Is your creature humanoid or not?"));

            // The setting question's four checkboxes come first, then "Human", "Humanoid", "Neither".
            ClickToggle(5);
            window.Repaint();

            // Single also proves the first answer applied tags exactly once.
            Assert.Equal(new[] { Humanoid }, _appliedTags.Single());
            // Humanoid opens its followups: the humanoid tree lists the elf, chosen on the next pass.
            ClickToggle(7);
            window.Repaint();

            // One more entry per answer: two answers give two entries, compared after sorting so
            // only which tags appear counts.
            Assert.Equal(2, _appliedTags.Count);
            Assert.Equal(new[] { Humanoid, Elf }.OrderBy(t => t), _appliedTags[1].OrderBy(t => t));
        }

        [Fact]
        public void ConflictingAnswersAreFoundAndShown()
        {
            var human = new TagQuestionnaire(DbContentKind.Creature);
            human.Prepopulate(new[] { Human });
            // Run with the prepopulated tag is what fills the answers that SerializeQuestions
            // reads next.
            human.Run(false);
            var humanoid = new TagQuestionnaire(DbContentKind.Creature);
            humanoid.Prepopulate(new[] { Humanoid });
            humanoid.Run(false);

            // Human and Humanoid answer the same question differently, so that question's id is
            // the one conflict.
            Assert.True(TagQuestionnaire.FindConflictingAnswers(human.SerializeQuestions(), humanoid.SerializeQuestions(), out var conflicts));
            Assert.Equal(new[] { QuestionHuman }, conflicts);

            // With the conflicts loaded, drawing the window adds the warning for the conflicting
            // question.
            human.LoadConflicts(conflicts, false);
            var window = Open(human);
            window.Repaint();
            Assert.Contains(GUIDriver.Shown, l => l.Contains("Some selected assets have conflicting answers for this question."));
        }

        [Fact]
        public void SameAnswersHaveNoConflictAndOneEmptySideConflictsOnEveryAnswer()
        {
            var a = new TagQuestionnaire(DbContentKind.Creature);
            a.Prepopulate(new[] { Human });
            a.Run(false);
            var b = new TagQuestionnaire(DbContentKind.Creature);
            b.Prepopulate(new[] { Human });
            b.Run(false);

            Assert.False(TagQuestionnaire.FindConflictingAnswers(a.SerializeQuestions(), b.SerializeQuestions(), out var none));
            Assert.Empty(none);
            // With one side empty, every question the other side answered counts as a conflict;
            // here only the human question is answered.
            Assert.True(TagQuestionnaire.FindConflictingAnswers(new List<List<NGuid>>(), a.SerializeQuestions(), out var all));
            Assert.Equal(new[] { QuestionHuman }, all);
        }

        [Fact]
        public void ASuggestionFromTheAssetNameFillsInTheQuestion()
        {
            var questionnaire = new TagQuestionnaire(DbContentKind.Creature);
            questionnaire.AssetNames.Add("Human Guard");
            var window = Open(questionnaire);
            window.Repaint();
            // "Human Guard" among the asset names is enough to offer a suggestion, drawn as a
            // button with the tag text.
            Assert.Contains(GUIDriver.Shown, l => l.Contains("Click to use suggestion to fill in questionnaire"));

            GUIDriver.Click("human");
            window.Repaint();

            Assert.Equal(new[] { Human }, _appliedTags.Single());
            // The suggested tag comes in as an answer, not as a hand-added tag, so ManualTags
            // stays empty.
            Assert.Empty(questionnaire.ManualTags);
        }

        [Fact]
        public void ASearchedTagIsAddedByHandAndExcludingItOnlyRemovesIt()
        {
            var questionnaire = new TagQuestionnaire(DbContentKind.Creature);
            var window = Open(questionnaire);
            // The search field comes before the custom tag field.
            GUIDriver.Set("TextField", "el");
            window.Repaint();
            // Typing "el" into the search lists elf as a button.
            Assert.Contains(GUIDriver.Shown, l => l.Contains("Button [elf]"));

            GUIDriver.Click("elf");
            window.Repaint();
            Assert.Equal(new[] { Elf }, questionnaire.ManualTags);
            // Compared without sorting, so the order matters: the hand-added Elf first, then
            // Humanoid, which it brings in.
            Assert.Equal(new[] { Elf, Humanoid }, _appliedTags.Single());

            // Excluding a tag that was added by hand takes it off the manual list only.
            questionnaire.AddTagExclusion(Elf);
            // Run is needed so the exclusion is applied before the lists are checked.
            questionnaire.Run(false);
            Assert.Empty(questionnaire.ManualTags);
            Assert.Empty(questionnaire.ExcludedTags);
            // Humanoid went away too: it came only through Elf, and nothing else in this
            // questionnaire names it.
            Assert.Empty(questionnaire.FinalTags);
        }

        [Fact]
        public void AnExcludedAnswerTagIsDroppedFromTheTags()
        {
            var questionnaire = new TagQuestionnaire(DbContentKind.Creature);
            questionnaire.Prepopulate(new[] { Humanoid });
            questionnaire.Run(false);
            Assert.Equal(new[] { Humanoid }, questionnaire.FinalTags);

            var window = Open(questionnaire);
            // "X" excludes the answer's tag; the one callback then applies an empty tag list.
            GUIDriver.Click("X");
            window.Repaint();

            Assert.Equal(new[] { Humanoid }, questionnaire.ExcludedTags);
            Assert.Empty(_appliedTags.Single());
        }

        [Fact]
        public void AnswersCopiedToTheClipboardAreImportedIntoAnotherQuestionnaire()
        {
            var source = new TagQuestionnaire(DbContentKind.Creature);
            source.Prepopulate(new[] { Human });
            source.AddManualTag(Elf);
            var window = Open(source);
            window.Repaint();
            // Copies the answers and the hand-added Elf; the import below reads them back.
            GUIDriver.Click("Copy Questionnaire Data");
            window.Repaint();

            var target = new TagQuestionnaire(DbContentKind.Creature);
            QuestionnaireTagWindow.Questionnaire = target;
            // Open is skipped here, so the target's callback has to be hooked by hand.
            target.InteractionCallback = () => _appliedTags.Add(target.FinalTags.ToList());
            GUIDriver.Click("Import From Clipboard");
            window.Repaint();

            Assert.Equal(new[] { Elf }, target.ManualTags);
            // The Human answer and the hand-added Elf both come across, and Elf again brings in
            // Humanoid.
            Assert.Equal(new[] { Human, Elf, Humanoid }.OrderBy(t => t), target.FinalTags.OrderBy(t => t));
        }

        [Fact]
        public void ACustomTagThatIsASynonymAddsItsTags()
        {
            var questionnaire = new TagQuestionnaire(DbContentKind.Creature);
            var window = Open(questionnaire);
            // The second text field is the custom tag's.
            GUIDriver.Set("TextField", "");
            // The first Set leaves the search field empty, so only the custom field gets the text.
            GUIDriver.Set("TextField", "zombie");
            window.Repaint();
            GUIDriver.Click("Add");
            window.Repaint();

            Assert.Equal("zombie", questionnaire.CustomTags.Single().Text);
            // The custom tag keeps its own text, and the synonym's tag goes into ManualTags.
            Assert.Equal(new[] { Undead }, questionnaire.ManualTags);
        }
    }
}
