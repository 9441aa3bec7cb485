/*
 * Runs LanguageManager end to end on translation files that LanguageTestScope writes into the
 * built-in and local folders, and checks what texts, UI components and language lists show after a
 * switch. Built-in files are read when the manager starts; local ones are scanned in the
 * background afterwards, so tests run frames until the manager knows a local language before
 * switching to it. The scope's static helpers build file text, ids and designators, and the
 * "JalreLor" collection keeps these tests in sequence, since the manager is reached through static
 * calls.
 */
using System.IO;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using JalreLor;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.JalreLor.LanguageTestScope;

namespace Tests.JalreLor
{
    [Collection("JalreLor")]
    public class LanguageManagerTests
    {
        [Fact]
        public void LoadsALanguageFromTheLocalFolderAndFallsBackToEnglishForMissingTexts()
        {
            using var scope = new LanguageTestScope();
            var registry = ScriptableObject.CreateInstance<TextRegistry>();
            // Both texts share one registry; registering gives each a new id with its source
            // wording and context.
            var hello = new Text(registry);
            var goodbye = new Text(registry);
            Assert.True(Text.TryRegisterAsNewEntry(ref hello, "Hello", "Greeting"));
            Assert.True(Text.TryRegisterAsNewEntry(ref goodbye, "Goodbye", "Farewell"));
            // The German file translates only hello, so goodbye has nothing to take.
            scope.WriteLocal("de-DE.txt", FileText("de-DE", (hello.Id, "Hello", "Hallo")));

            scope.StartManager();
            // Waits for the background scan to list de-DE before switching to it.
            RunFramesUntil(() => Knows(Lang("de-DE")));
            LanguageManager.RequestSwitchLanguage(Lang("de-DE"));

            Assert.Equal("Hallo", hello.ToString());
            // With no German text, goodbye shows its English source.
            Assert.Equal("Goodbye", goodbye.ToString());
            Assert.True(hello.TryGetContext(out var context));
            // The context given at registration is kept.
            Assert.Equal("Greeting", context);

            LanguageManager.RequestSwitchLanguage(LanguageManager.FALLBACK_LANG_DESIGNATOR);
            // Switching to the fallback shows the source wording again.
            Assert.Equal("Hello", hello.ToString());
        }

        [Fact]
        public void SwitchingLanguageRefreshesUiText()
        {
            using var scope = new LanguageTestScope();
            var label = scope.NewObject("Label").AddComponent<UiText>();
            label.text = "Hello";
            label.ShouldBeLocalized = true;
            // SetNewIds gives the label the entry id the file below keys its translation by.
            label.SetNewIds();
            var entries = new BList<Entry>(1);
            label.ExtractEntries(entries);
            scope.WriteLocal("fr-FR.txt", FileText("fr-FR", (entries[0].Id, "Hello", "Bonjour")));

            scope.StartManager();
            RunFramesUntil(() => Knows(Lang("fr-FR")));
            LanguageManager.RequestSwitchLanguage(Lang("fr-FR"));
            // The switch updates the label at once, with no frame run.
            Assert.Equal("Bonjour", label.text);

            // A language without the text shows the authored wording again.
            LanguageManager.RequestSwitchLanguage(Lang("it-IT"));
            Assert.Equal("Hello", label.text);
        }

        [Fact]
        public void BuiltInFilesAreReadAtSetupAndTheCurrentLanguageLoaded()
        {
            using var scope = new LanguageTestScope();
            // One id translated three times: English and Norwegian built in, Swedish local.
            var id = NewId();
            scope.WriteBuiltIn("en-US-test.txt", FileText("en-US", (id, "Colour", "Color")));
            scope.WriteBuiltIn("nb-NO-test.txt", FileText("nb-NO", (id, "Colour", "Farge")));
            scope.WriteLocal("sv-SE.txt", FileText("sv-SE", (id, "Colour", "Färg")));

            scope.StartManager();

            // Built-in files are scanned before the first frame, local ones in the background after it.
            Assert.True(LanguageManager.TryGetTranslationFor(id, out var english));
            // English is current at start, and its built-in text is already loaded.
            Assert.Equal("Color", english);
            Assert.True(Knows(Lang("nb-NO")));
            Assert.False(Knows(Lang("sv-SE")));

            RunFramesUntil(() => Knows(Lang("sv-SE")));
            // Built-in and local languages are listed together, three in all.
            var languages = LanguageManager.GetLanguages();
            // Sorted by display name.
            Assert.Equal(new[] { "English (United States)", "Norwegian Bokmål (Norway)", "Swedish (Sweden)" },
                new[] { languages[0].DisplayName, languages[1].DisplayName, languages[2].DisplayName });
        }

        [Fact]
        public void TheShippedEnglishFileIsAValidBuiltInFile()
        {
            // The shipped file itself, not one written by the scope.
            string path = Path.Combine(LanguageManager.BuiltInTranslationsDirPath, "en-US.txt");
            var errors = new BList<TranslationFileParser.ParseError>(10);

            // CreateFileInfo parses the header into info, collects errors, and returns whether the
            // file is usable.
            Assert.True(LanguageManager.CreateFileInfo(path, File.GetLastWriteTimeUtc(path), errors, out var info));
            Assert.Equal(LanguageManager.FALLBACK_LANG_DESIGNATOR, info.TranslationHeader.Language);
            // The translatables file sits directly under Application.dataPath.
            Assert.True(File.Exists(Path.Combine(Application.dataPath, LanguageManager.TRANSLATABLES_FILE_NAME)));
        }

        [Fact]
        public void BuiltInTextsWinOverLocalOnesUnlessBlank()
        {
            using var scope = new LanguageTestScope();
            var both = NewId();
            var blankBuiltIn = NewId();
            var localOnly = NewId();
            // Both files cover nl-NL; the built-in one wins unless its text is blank.
            scope.WriteBuiltIn("nl-NL-test.txt", FileText("nl-NL", (both, "Yes", "Ja"), (blankBuiltIn, "No", "")));
            scope.WriteLocal("nl-NL.txt", FileText("nl-NL", (both, "Yes", "Jawel"), (blankBuiltIn, "No", "Nee"), (localOnly, "Maybe", "Misschien")));

            scope.StartManager();
            // Also waits for the local file to be listed, since nl-NL alone would be known from
            // the built-in file.
            RunFramesUntil(() => Knows(Lang("nl-NL")) && LanguageManager.GetLocalFilesInfos().Length == 1);
            LanguageManager.RequestSwitchLanguage(Lang("nl-NL"));

            Assert.True(LanguageManager.TryGetTranslationFor(both, out var a));
            Assert.Equal("Ja", a);
            Assert.True(LanguageManager.TryGetTranslationFor(blankBuiltIn, out var b));
            // The built-in text is blank, so the local Nee is used.
            Assert.Equal("Nee", b);
            Assert.True(LanguageManager.TryGetTranslationFor(localOnly, out var c));
            // An entry only the local file has still loads.
            Assert.Equal("Misschien", c);
        }

        [Fact]
        public void FilesThatFailToParseAreLeftOut()
        {
            using var scope = new LanguageTestScope();
            var id = NewId();
            scope.WriteLocal("pl-PL.txt", FileText("pl-PL", (id, "Yes", "Tak")));
            // A file of only a language line fails, so pt-PT is never listed.
            scope.WriteLocal("pt-PT.txt", "language: pt-PT\n");
            // A good header with a broken body is listed, but loads nothing.
            scope.WriteLocal("cs-CZ.txt", FileText("cs-CZ", (id, "Yes", "Ano")).Replace("## source text: Yes\n", ""));

            scope.StartManager();
            // Waits until the valid pl-PL file is known.
            RunFramesUntil(() => Knows(Lang("pl-PL")));

            Assert.False(Knows(Lang("pt-PT")));
            Assert.True(Knows(Lang("cs-CZ")));
            LanguageManager.RequestSwitchLanguage(Lang("cs-CZ"));
            // cs-CZ is listed, but its body failed, so the id has no text.
            Assert.False(LanguageManager.TryGetTranslationFor(id, out _));
        }

        [Fact]
        public void ReloadsWhenTheLocalFolderChanges()
        {
            using var scope = new LanguageTestScope();
            var id = NewId();
            // With the watcher on, a change in the local folder starts a rescan.
            scope.StartManager(withFileWatcher: true);
            int changes = 0;
            scope.Manager.OnAvailableLanguagesChanged += () => ++changes;
            // The first change marks the start-up scan as done.
            RunFramesUntil(() => changes > 0);
            LanguageManager.RequestSwitchLanguage(Lang("es-ES"));
            // es-ES has no file yet: switching to it is allowed, but nothing translates.
            Assert.False(LanguageManager.TryGetTranslationFor(id, out _));

            scope.WriteLocal("es-ES.txt", FileText("es-ES", (id, "Yes", "Sí")));

            // The watcher finds the new file and, as es-ES is already current, loads it without
            // another switch.
            RunFramesUntil(() => LanguageManager.TryGetTranslationFor(id, out _));
            Assert.True(LanguageManager.TryGetTranslationFor(id, out var text));
            Assert.Equal("Sí", text);
            Assert.True(Knows(Lang("es-ES")));
        }

        [Fact]
        public void OverrideTakesOnlyAScannedLocalFile()
        {
            using var scope = new LanguageTestScope();
            var label = scope.NewObject("Label").AddComponent<UiText>();
            label.text = "Hello";
            label.ShouldBeLocalized = true;
            label.SetNewIds();
            var entries = new BList<Entry>(1);
            label.ExtractEntries(entries);
            // WriteLocal returns the full path, which the override is given.
            string path = scope.WriteLocal("da-DK.txt", FileText("da-DK", (entries[0].Id, "Hello", "Hej")));

            scope.StartManager();
            RunFramesUntil(() => Knows(Lang("da-DK")));
            LanguageManager.RequestSwitchLanguage(Lang("da-DK"));
            Assert.Equal("Hej", label.text);

            // While an override is set, switching language refreshes the text but does not reload it.
            scope.Manager.RequestOverrideLanguage(path);
            // Though the current language is now the fallback, the override file still gives Hej.
            LanguageManager.RequestSwitchLanguage(LanguageManager.FALLBACK_LANG_DESIGNATOR);
            Assert.Equal("Hej", label.text);

            // Null clears the override; the fallback then shows Hello.
            scope.Manager.RequestOverrideLanguage(null);
            Assert.Equal("Hello", label.text);

            // A path the scan did not find is ignored.
            scope.Manager.RequestOverrideLanguage(Path.Combine(LanguageManager.LocalTranslationsDirPath, "nowhere.txt"));
            // With that path ignored, a normal switch to da-DK gives Hej.
            LanguageManager.RequestSwitchLanguage(Lang("da-DK"));
            Assert.Equal("Hej", label.text);
        }

        [Fact]
        public void AnOverrideFileGivesItsTexts()
        {
            using var scope = new LanguageTestScope();
            var id = NewId();
            string path = scope.WriteLocal("da-DK.txt", FileText("da-DK", (id, "Yes", "Ja")));
            scope.StartManager();
            RunFramesUntil(() => Knows(Lang("da-DK")));

            scope.Manager.RequestOverrideLanguage(path);
            // The override loads at once; no frames are run before reading.
            Assert.True(LanguageManager.TryGetTranslationFor(id, out var text));
            Assert.Equal("Ja", text);
        }

        [Fact]
        public void DropdownTakesATranslationWithOneLinePerOption()
        {
            using var scope = new LanguageTestScope();
            var dropdown = scope.NewObject("Dropdown").AddComponent<UiDropdown>();
            dropdown.options = new System.Collections.Generic.List<TMP_Dropdown.OptionData>
            {
                new TMP_Dropdown.OptionData { text = "Low" },
                new TMP_Dropdown.OptionData { text = "High" },
            };
            dropdown.ShouldBeLocalized = true;
            dropdown.SetNewIds();
            var entries = new BList<Entry>(1);
            dropdown.ExtractEntries(entries);
            // A dropdown's entry text is its options joined by \n.
            Assert.Equal("Low\nHigh", entries[0].Text);
            var id = entries[0].Id;
            // Header lines, a blank line, a dashed rule, then per entry its id, path, source text
            // and translation, each section after a blank line.
            string twoLines = "target: game\nlanguage: de-DE\n\n------------------------------------------------------------\n\n"
                              + "id: " + id + "\npath: Quality\n\n## source text:\nLow\nHigh\n\n## translation:\nNiedrig\nHoch\n\n";
            scope.WriteLocal("de-DE.txt", twoLines);
            // de-AT translates the two options with a single line.
            scope.WriteLocal("de-AT.txt", twoLines.Replace("de-DE", "de-AT").Replace("Niedrig\nHoch", "Niedrig"));

            scope.StartManager();
            RunFramesUntil(() => Knows(Lang("de-DE")) && Knows(Lang("de-AT")));
            LanguageManager.RequestSwitchLanguage(Lang("de-DE"));
            // Each option takes the line at its index.
            Assert.Equal(new[] { "Niedrig", "Hoch" }, new[] { dropdown.options[0].text, dropdown.options[1].text });

            // A translation with a different number of lines restores the authored options.
            LanguageManager.RequestSwitchLanguage(Lang("de-AT"));
            Assert.Equal(new[] { "Low", "High" }, new[] { dropdown.options[0].text, dropdown.options[1].text });
        }

        [Fact]
        public void SceneTextKeepsItsLastTextWhenATranslationIsMissing()
        {
            using var scope = new LanguageTestScope();
            var sign = scope.NewObject("Sign").AddComponent<SceneText>();
            sign.text = "Inn";
            sign.ShouldBeLocalized = true;
            sign.SetNewIds();
            var entries = new BList<Entry>(1);
            sign.ExtractEntries(entries);
            scope.WriteLocal("fi-FI.txt", FileText("fi-FI", (entries[0].Id, "Inn", "Majatalo")));

            scope.StartManager();
            RunFramesUntil(() => Knows(Lang("fi-FI")));
            LanguageManager.RequestSwitchLanguage(Lang("fi-FI"));
            Assert.Equal("Majatalo", sign.text);

            // SceneText keeps Majatalo after switching to the fallback instead of going back to
            // Inn.
            LanguageManager.RequestSwitchLanguage(LanguageManager.FALLBACK_LANG_DESIGNATOR);
            Assert.Equal("Majatalo", sign.text);
        }
    }
}
