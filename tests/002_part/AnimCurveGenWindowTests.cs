/*
 * Drives the AnimCurveGen editor window through GUIDriver, which feeds values to named controls
 * and records each line a repaint draws, and checks the C# source the window prints for a curve.
 * Each test opens the window with Init, sets the curve field, then repaints twice, because a pass
 * draws the text built on the pass before. EditorScope is disposed after every test, and the
 * shared "Editor" collection keeps xUnit from running these alongside the other editor tests.
 */
using System.Linq;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.EditorParts
{
    [Collection("Editor")]
    public class AnimCurveGenWindowTests : System.IDisposable
    {
        private readonly EditorScope _editor = new EditorScope();

        public void Dispose() => _editor.Dispose();

        [Fact]
        public void WritesTheSourceOfTheDrawnCurveAfterItChanges()
        {
            AnimCurveGenWindow.Init();
            var window = Assert.IsType<AnimCurveGenWindow>(EditorWindow.openWindows.Single());
            Assert.Equal("AnimCurveGen", window.titleContent.text);

            // Each Keyframe is time, value, in tangent, out tangent; the source must print all
            // four in that order with an f suffix.
            GUIDriver.Set("CurveField", new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 2.5f, 3f, 0f)));
            window.Repaint();
            // The text drawn is the one built on an earlier pass: still empty.
            Assert.Contains("TextArea: ", GUIDriver.Shown);

            window.Repaint();
            // One key per line, indented three spaces, with a comma after every key but the last.
            string expected = "TextArea: new AnimationCurve(new Keyframe[]{\n   new Keyframe(0f, 0f, 0f, 1f),\n   new Keyframe(1f, 2.5f, 3f, 0f)\n});";
            // The expected text is written with \n and then switched to the platform newline, so
            // the drawn source must break lines with Environment.NewLine.
            Assert.Contains(expected.Replace("\n", System.Environment.NewLine), GUIDriver.Shown);
        }

        [Fact]
        public void TheSourceKeepsItsDecimalPointUnderACommaLocale()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // German writes 0.5 as "0,5", so a number formatted with the current culture would not
            // be valid C#.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                AnimCurveGenWindow.Init();
                var window = EditorWindow.openWindows.Single();
                GUIDriver.Set("CurveField", new AnimationCurve(new Keyframe(0.5f, 2.5f, 0f, 0f)));
                window.Repaint();
                window.Repaint();
                // Both 0.5 and 2.5 must still come out with a point.
                Assert.Contains(GUIDriver.Shown, l => l.Contains("new Keyframe(0.5f, 2.5f, 0f, 0f)"));
            }
            finally
            {
                // The culture is put back even when an assert fails, so later tests see the one
                // they started with.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GetWindowGivesTheOpenWindowAgain()
        {
            AnimCurveGenWindow.Init();
            // A second Init gives back the window already open instead of opening another.
            AnimCurveGenWindow.Init();

            Assert.Single(EditorWindow.openWindows);
        }
    }
}
