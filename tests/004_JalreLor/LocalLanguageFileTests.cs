/*
 * Checks that creating a local translation file writes a header and one empty-translation section
 * per registered text, and that merging fills it from another language's file. Each test gets a
 * fresh instance, so the constructor registers two texts in a new registry and saves it as an
 * asset. The merge then gathers those texts from the project's assets. Tests create files through
 * LanguageManager, hand every path to the shared LanguageTestScope, then read results back through
 * TranslationFileParser. Both the merge and the local file infos key files by the exact path
 * string LanguageManager returned.
 */
using System;
using System.IO;
using Bounce.ManagedCollections;
using JalreLor;
using UnityEditor;
using UnityEngine;
using Xunit;
using static Tests.JalreLor.LanguageTestScope;

namespace Tests.JalreLor
{
    /// <summary>
    /// Creating and merging translation files is an editor task: it gathers the translatable texts
    /// from the project's assets, which it refuses to do while the game is playing.
    /// </summary>
    [Collection("JalreLor")]
    public class LocalLanguageFileTests : IDisposable
    {
        /// <summary>
        /// Disposed last in Dispose, after the registry asset is deleted and play mode is set
        /// again.
        /// </summary>
        private readonly LanguageTestScope _scope = new LanguageTestScope();
        private readonly TextRegistry _registry = ScriptableObject.CreateInstance<TextRegistry>();
        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no hyphens, so every test instance saves
        /// its registry under its own asset path.
        /// </summary>
        private readonly string _assetPath = "Assets/Texts" + Guid.NewGuid().ToString("N") + ".asset";
        private Text _hello;
        private Text _goodbye;

        public LocalLanguageFileTests()
        {
            // Gathering texts is refused while the game plays, so play mode must be off before any
            // create or merge call.
            EditorApplication.isPlaying = false;
            _hello = new Text(_registry);
            _goodbye = new Text(_registry);
            // The handle is passed by ref and replaced by the registered one. Hello is registered
            // before Goodbye, and the created file lists A/Greeting first, then B/Farewell.
            Assert.True(Text.TryRegisterAsNewEntry(ref _hello, "Hello", "A/Greeting"));
            Assert.True(Text.TryRegisterAsNewEntry(ref _goodbye, "Goodbye", "B/Farewell"));
            // The registry becomes an asset only after both texts are in it, so gathering from the
            // project's assets sees both entries.
            AssetDatabase.CreateAsset(_registry, _assetPath);
        }

        public void Dispose()
        {
            AssetDatabase.DeleteAsset(_assetPath);
            EditorApplication.isPlaying = true;
            _scope.Dispose();
        }

        /// <summary>
        /// Parses the whole file as one span and fails the test on any parse error, so every read
        /// also checks that the written file is well formed.
        /// </summary>
        private static TranslationFileParser.TranslationFile Read(string path)
        {
            var errors = new BList<TranslationFileParser.ParseError>(10);
            var file = TranslationFileParser.ParseFile(File.ReadAllText(path).AsSpan(), errors);
            Assert.Equal(0, errors.Length);
            return file;
        }

        /// <summary>
        /// Linear search of the current local file infos by exact path equality; if none matches,
        /// the XunitException fails the test with the path.
        /// </summary>
        private LanguageManager.TranslationFileInfo LocalInfo(string path)
        {
            var infos = LanguageManager.GetLocalFilesInfos();
            for (int i = 0; i < infos.Length; ++i)
            {
                if (infos[i].Path == path)
                {
                    return infos[i];
                }
            }
            throw new Xunit.Sdk.XunitException("no local file info for " + path);
        }

        [Fact]
        public void CreatesALocalFileAndMergesIntoIt()
        {
            // For a language with no local file yet, the file is named after the language code and
            // placed in LocalTranslationsDirPath.
            string path = LanguageManager.CreateNewLocalLanguageFileReturningPath(Lang("de-DE"), "Ann");
            _scope.Track(path);
            Assert.Equal(Path.Combine(LanguageManager.LocalTranslationsDirPath, "de-DE.txt"), path);

            var created = Read(path);
            Assert.Equal("de-DE", created.FileHeader.Language.ToString());
            Assert.Equal("German (Germany)", created.FileHeader.LanguageName);
            Assert.Equal("Ann", created.FileHeader.Authors);
            Assert.Equal(2, created.TranslationSections.Length);
            Assert.Equal("A/Greeting", created.TranslationSections[0].Header.Path);
            Assert.Equal("Hello", created.TranslationSections[0].Body.SourceText.Text);
            // A fresh file copies each source text but leaves every translation empty.
            Assert.Equal("", created.TranslationSections[0].Body.Translation.Text);

            // The translator fills in one text.
            File.WriteAllText(path, File.ReadAllText(path).Replace("## source text: Hello\n\n## translation: ", "## source text: Hello\n\n## translation: Hallo"));

            // The Replace above only changes the file if the created text puts the source line,
            // one blank line and the translation marker together with \n line endings. Otherwise
            // nothing is filled in and the Hallo assertion fails.
            var result = LanguageManager.TryMergeIntoLocalLanguageFile(LocalInfo(path), true, LanguageManager.FALLBACK_LANG_DESIGNATOR);

            Assert.Equal(LanguageManager.MergeResult.Success, result);
            var merged = Read(path);
            Assert.Equal("Ann", merged.FileHeader.Authors);
            // The parsed header id is cast so it compares with the registry's id type.
            Assert.Equal(_hello.Id, (SerializedNGuid)merged.TranslationSections[0].Header.Id);
            Assert.Equal("Hallo", merged.TranslationSections[0].Body.Translation.Text);
            // Missing texts take the en-US source text.
            Assert.Equal(_goodbye.Id, (SerializedNGuid)merged.TranslationSections[1].Header.Id);
            Assert.Equal("Goodbye", merged.TranslationSections[1].Body.Translation.Text);
        }

        [Fact]
        public void ANewFileForALanguageThatHasOneLeavesItAsItIs()
        {
            // A fi file already exists, written through the scope before the create call.
            string path = _scope.WriteLocal("fi.txt", FileText("fi", (_hello.Id, "Hello", "Hei")));
            string created = LanguageManager.CreateNewLocalLanguageFileReturningPath(Lang("fi"), "Ann");
            _scope.Track(created);

            // Because fi.txt is taken, the new file gets the suffix _0 instead of overwriting it.
            Assert.Equal(Path.Combine(LanguageManager.LocalTranslationsDirPath, "fi_0.txt"), created);
            Assert.Equal("Hei", Read(path).TranslationSections[0].Body.Translation.Text);
        }

        [Fact]
        public void MergeTakesTextsAndAuthorsOfTheSourceLanguage()
        {
            // The source file is not named de-AT.txt, so the merge finds it by the language its
            // header declares or by its path, not by the plain language-code name.
            _scope.WriteLocal("de-AT-source.txt", FileText("de-AT", (_goodbye.Id, "Goodbye", "Servus")));
            string path = LanguageManager.CreateNewLocalLanguageFileReturningPath(Lang("de-CH"), "Ann");
            _scope.Track(path);

            // Merges into the de-CH file with de-AT as the source language, which is not the
            // fallback.
            var result = LanguageManager.TryMergeIntoLocalLanguageFile(LocalInfo(path), true, Lang("de-AT"));

            Assert.Equal(LanguageManager.MergeResult.Success, result);
            var merged = Read(path);
            // The merged author list keeps the target file's author first and appends the source
            // file's authors.
            Assert.Equal("Ann, Tester", merged.FileHeader.Authors);
            // Neither file has it and the source is not en-US, so it stays empty.
            Assert.Equal("", merged.TranslationSections[0].Body.Translation.Text);
            Assert.Equal("Servus", merged.TranslationSections[1].Body.Translation.Text);
        }

        [Fact]
        public void MergeWithoutASourceLanguageLeavesMissingTextsEmpty()
        {
            string path = LanguageManager.CreateNewLocalLanguageFileReturningPath(Lang("sv"), "Ann");
            _scope.Track(path);

            // With false and a default language, no source file is consulted at all.
            var result = LanguageManager.TryMergeIntoLocalLanguageFile(LocalInfo(path), false, default);

            Assert.Equal(LanguageManager.MergeResult.Success, result);
            var merged = Read(path);
            Assert.Equal("", merged.TranslationSections[0].Body.Translation.Text);
            Assert.Equal("", merged.TranslationSections[1].Body.Translation.Text);
        }

        [Fact]
        public void MergeIntoABrokenFileFailsToLoad()
        {
            string path = LanguageManager.CreateNewLocalLanguageFileReturningPath(Lang("is"), "Ann");
            _scope.Track(path);
            // The info is taken while the file is still valid; the file is broken only afterwards.
            var info = LocalInfo(path);
            // A header with a language but no target does not parse, since the parser reports a
            // missing target.
            File.WriteAllText(path, "language: is\n");

            Assert.Equal(LanguageManager.MergeResult.LoadFailed, LanguageManager.TryMergeIntoLocalLanguageFile(info, true, LanguageManager.FALLBACK_LANG_DESIGNATOR));
            // A failed load leaves the file byte for byte as it was.
            Assert.Equal("language: is\n", File.ReadAllText(path));
        }
    }
}
