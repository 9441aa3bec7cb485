using System;
using System.Linq;
using Bounce.TaleSpire.AssetManagement;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.EditorParts
{
    /// <summary>The tag table the creature editor loads gives the questionnaire's answers their tags.</summary>
    [Collection("Editor")]
    public class TagTableTests : IDisposable
    {
        private readonly EditorScope _editor = new EditorScope(true);

        public TagTableTests()
        {
            SceneView.lastActiveSceneView = EditorWindow.GetWindow<SceneView>();
            CreatureEditorTests.SetUpSceneToolsPrefab();
        }

        public void Dispose()
        {
            _editor.Dispose();
            SceneView.lastActiveSceneView = null;
        }

        // Option toggles are drawn without text of their own; the person at the screen picks one by its place.
        private static void ClickToggle(int index)
        {
            for (int i = 0; i < index; i++)
                GUIDriver.Set("", false);
            GUIDriver.Click("");
        }

        [Fact]
        public void TheQuestionnairesAnswersGiveTheCreatureItsTags()
        {
            Assert.True(EditorApplication.ExecuteMenuItem("TaleSpire/Creature Modding"));
            var editor = (CreatureEditorWindow)EditorWindow.openWindows.Single(w => w is CreatureEditorWindow);
            EditorApplication.Step();
            GUIDriver.Click(" Add Tags ");
            editor.Repaint();
            var questionnaire = EditorWindow.openWindows.Single(w => w is QuestionnaireTagWindow);
            questionnaire.Repaint();

            // The setting question's four checkboxes, then "Human", "Humanoid", "Neither".
            ClickToggle(5);
            questionnaire.Repaint();
            questionnaire.Repaint();
            // Humanoid's followups: the animal-related roots (animal, fungus, machine, plant), then the humanoid tree.
            Assert.Contains(GUIDriver.Shown, l => l.Trim() == "Label kobold");
            ClickToggle(12);
            questionnaire.Repaint();
            editor.Repaint();

            Assert.Equal(new[] { "humanoid", "kobold" }, editor.GetTools().Tags.Select(Tags.GetTagString).OrderBy(t => t));
        }
    }
}
