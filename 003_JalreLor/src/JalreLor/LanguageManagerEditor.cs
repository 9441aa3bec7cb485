/*
 * Draws a Unity inspector for LanguageManager with three sections. The first has buttons that open
 * the built-in and local translation folders through the system shell. The second is a form that
 * builds a LanguageDesignator from a language plus an optional country and script, then creates a
 * new local translation file for a named author. The third is a merge form that picks a
 * destination local file and an optional source language. The popup option arrays are built on
 * first draw and cached until a refresh button sets them to null. Form inputs and the last merge
 * result are static, so every inspector of this type shares them.
 */
using Bounce.ManagedCollections;
using System;
using System.Diagnostics;
using System.IO;
using UnityEditor;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace JalreLor
{
    [CustomEditor(typeof(LanguageManager))]
    public class LanguageManagerEditor : BounceInspectorEditor<LanguageManager>
    {
        private static Iso631.Set1 _newLang;
        private static Iso3166_1.CodesAlpha2 _newCountry;
        private static Iso15924.Codes _newScript;
        private static bool _useCountry;
        private static bool _useScript;
        private static string _authorName;

        private BList.ReadOnlyView<LanguageManager.TranslationFileInfo> _localFiles;
        private string[] _localFileOptions;
        private int _localFileIndex = 0;

        private BList<LanguageDesignator> _languages;
        private string[] _languageOptions;
        private int _langIndex = 0;

        private static LanguageManager.MergeResult _lastMergeResult;

        public override void OnInspectorGUI()
        {
            EditorGUILayout.TextField("built-in translations path", LanguageManager.BuiltInTranslationsDirPath);
            if (GUILayout.Button("Open"))
            {
                Process.Start(LanguageManager.BuiltInTranslationsDirPath);
            }

            EditorGUILayout.TextField("local translations path", LanguageManager.LocalTranslationsDirPath);
            if (GUILayout.Button("Open"))
            {
                Process.Start(LanguageManager.LocalTranslationsDirPath);
            }
            GUILayout.Space(30);

            GUILayout.Label("Create new translation");
            _newLang = (Iso631.Set1)EditorGUILayout.EnumPopup("language", _newLang);
            _useCountry = EditorGUILayout.Toggle("Include country in designator", _useCountry);
            using (ImguiUtils.EnabledState(_useCountry))
                _newCountry = (Iso3166_1.CodesAlpha2)EditorGUILayout.EnumPopup("country", _newCountry);
            _useScript = EditorGUILayout.Toggle("Include script in designator", _useScript);
            using (ImguiUtils.EnabledState(_useScript))
                _newScript = (Iso15924.Codes)EditorGUILayout.EnumPopup("script", _newScript);
            _authorName = EditorGUILayout.TextField("Author name", _authorName);

            // The create button stays disabled until the author name contains at least one
            // non-whitespace character.
            using (ImguiUtils.EnabledState(!string.IsNullOrWhiteSpace(_authorName)))
            if (GUILayout.Button("Create New Translation"))
            {
                // The two toggles select one of four constructor overloads; for example, country
                // on and script off gives (language, country).
                var designator = _useCountry
                    ? _useScript
                        ? new LanguageDesignator(_newLang, _newCountry, _newScript)
                        : new LanguageDesignator(_newLang, _newCountry)
                    : _useScript
                        ? new LanguageDesignator(_newLang, _newScript)
                        : new LanguageDesignator(_newLang);

                try
                {
                    // Creation blocks the editor while it scans, so the bar is shown first; the
                    // finally block clears it even if creation throws, otherwise the bar would
                    // stay on screen.
                    EditorUtility.DisplayProgressBar("Creating a new localization file", "This can take a while as we scan everything for localizable items", 0.2f);
                    var createdPath = LanguageManager.CreateNewLocalLanguageFileReturningPath(designator, _authorName);
                    var dirPath = Path.GetDirectoryName(createdPath);
                    // Opens the folder that holds the new file, with any trailing separators
                    // removed.
                    if (!string.IsNullOrEmpty(dirPath)) Process.Start(dirPath.TrimEnd('\\', '/'));
                }
                finally
                {
                    EditorUtility.ClearProgressBar();
                }
            }

            GUILayout.Space(30);

            GUILayout.Label("Merge translation");
            using (var h = ImguiUtils.Horizontal())
            {
                // Null marks the cache as stale, so the first draw and every refresh rebuild it
                // here.
                if (_localFileOptions == null)
                {
                    _localFiles = LanguageManager.GetLocalFilesInfos();
                    // The extra 1 skips the separator after the local directory so options show
                    // relative paths; for example, with a directory of "C:/t" (length 4),
                    // "C:/t/fr.json" becomes "fr.json" from index 5.
                    var pathPrefixLen = LanguageManager.LocalTranslationsDirPath.Length + 1;
                    var len = _localFiles.Length;
                    _localFileOptions = new string[len];
                    for (int i = 0; i < len; i++)
                    {
                        _localFileOptions[i] = _localFiles[i].Path.Substring(pathPrefixLen);
                    }
                }

                _localFileIndex = EditorGUILayout.Popup("Destination translation file", _localFileIndex, _localFileOptions);
                if (GUILayout.Button("refresh"))
                {
                    _localFileOptions = null;
                }
            }
            using (var h = ImguiUtils.Horizontal())
            {
                if (_languageOptions == null)
                {
                    _languages = LanguageManager.GetLanguages();
                    var buffer = _languages.GetBufferUnsafe(out var count);
                    // Slot 0 holds "None", so the array is one longer than the language count and
                    // popup index i maps to _languages[i - 1].
                    _languageOptions = new string[count + 1];
                    _languageOptions[0] = "None";
                    for (int i = 0; i < count; i++)
                    {
                        _languageOptions[i + 1] = buffer[i].DisplayName;
                    }
                }

                _langIndex = EditorGUILayout.Popup("Source language", _langIndex, _languageOptions);
                if (GUILayout.Button("refresh"))
                {
                    _languageOptions = null;
                }
            }

            // _localFiles is filled by the horizontal block above before this check runs; Merge is
            // disabled when there are no local files.
            using (ImguiUtils.EnabledState(_localFiles.Length != 0))
            if (GUILayout.Button("Merge"))
            {
                // Index 0 ("None") means no source language, so overwrite is off and a default
                // designator is passed.
                var shouldOverwrite = _langIndex > 0;
                var sourceLang = shouldOverwrite ? _languages[_langIndex - 1] : default;
                var dest = _localFiles[_localFileIndex];
                try
                {
                    EditorUtility.DisplayProgressBar("Merging translations", "This can take a while as we scan everything for localizable items", 0.2f);
                    // The result is kept in a static field so the label below keeps showing it on
                    // later redraws.
                    _lastMergeResult = LanguageManager.TryMergeIntoLocalLanguageFile(dest, shouldOverwrite, sourceLang); 
                }
                finally
                {
                    EditorUtility.ClearProgressBar();
                }
            }

            GUILayout.Label("Last merge result: " + _lastMergeResult);
        }
        
    }
}
