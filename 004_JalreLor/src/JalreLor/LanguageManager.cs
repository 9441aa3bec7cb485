/*
 * Loads translation text files for the current language into a static id-to-text table and keeps
 * that table current while the app runs. Built-in files under the data path are scanned once at
 * setup. Local files under the persistent data path are rescanned on a background thread whenever
 * the file watcher or a file write sets a flag; Update then picks up the result, reloads the table
 * if the current language's files changed, and asks every localized component in loaded scenes to
 * refresh. One HeaderScan object cycles through three slots (idle, handed to the thread, finished)
 * by Interlocked swaps, so at most one scan runs at a time. Editor helpers gather every
 * translatable entry from text registries, prefabs and build scenes to write new or merged
 * translation files.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using Bounce;
using Bounce.IO;
using JalreLor;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using Bounce.Unmanaged;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using JsonUtility = UnityEngine.JsonUtility;
using Application = UnityEngine.Application;
using Path = System.IO.Path;

namespace JalreLor
{
	/// <summary>
	/// Singleton component that also receives change callbacks for the local translations folder.
	/// The translation table and the current language are static, so lookups work through static
	/// methods, while scan bookkeeping lives on the instance.
	/// </summary>
	public class LanguageManager : SimpleSingletonBehaviour<LanguageManager>, FileWatchManager.IChangeObserver
	{
		/// <summary>
		/// Folder under Application.dataPath holding the translation files that ship with the app;
		/// it is scanned once, during setup.
		/// </summary>
		public const string BUILT_IN_TRANSLATIONS_DIR = "Translations~";
		/// <summary>
		/// Folder under the persistent data path for user-made translations; this is the one
		/// watched and rescanned.
		/// </summary>
		private const string LOCAL_TRANSLATIONS_DIR = "Translations";
		private const string TRANSLATION_FILE_EXT = "txt";
		/// <summary>
		/// Glob handed to Directory.GetFiles, giving "*.txt"; scans search subfolders too.
		/// </summary>
		private const string TRANSLATION_FILE_PATTERN = "*."+TRANSLATION_FILE_EXT;

		public const string TRANSLATABLES_FILE_NAME = "translatables";

		/// <summary>
		/// Must equal FALLBACK_LANG_DESIGNATOR.ToString(); setup asserts this.
		/// </summary>
		public const string FALLBACK_LANG_SHORTCODE = "en-US";
		public static readonly LanguageDesignator FALLBACK_LANG_DESIGNATOR = new(
			Iso631.Set1.en,
			Iso3166_1.CodesAlpha2.US
		);

		/// <summary>
		/// Static so static helpers can read it without an instance; starts as the fallback
		/// language.
		/// </summary>
		private static LanguageDesignator _currentLanguage = FALLBACK_LANG_DESIGNATOR;

		/// <summary>
		/// Set by watcher callbacks and after file writes, consumed by MaybeStartScan on the next
		/// Update. Setup sets it so the first Update scans the local folder.
		/// </summary>
		private bool _rescanHeaders;

		/// <summary>
		/// Non-null while a single local file overrides the current language; while it is set,
		/// RequestSwitchLanguage leaves the table unchanged.
		/// </summary>
		private string _currentOverrideLanguageFilePath;

		/// <summary>
		/// The live lookup table, replaced whole rather than edited in place. It is null until the
		/// first load, and lookups then report no translation.
		/// </summary>
		private static Dictionary<NGuid, string> _entries;

		/// <summary>
		/// Slots for the one HeaderScan object: _futureScan holds it while idle, _nextScan while
		/// handed to ScanHeaders, _finishedScan once done and waiting for MaybeHandleFinishedScan,
		/// which returns it to _futureScan. A null _futureScan therefore means a scan is in flight.
		/// </summary>
		private HeaderScan _finishedScan;
		private HeaderScan _futureScan;
		private HeaderScan _nextScan;
		/// <summary>
		/// Read by the scan thread, so a scan finishing after destroy frees its own native memory
		/// instead of publishing it.
		/// </summary>
		private bool _disposed;
		private Translatables _translatables;

		/// <summary>
		/// Header snapshots from the last handled scans, in sorted path order; loading a language
		/// reads these instead of rescanning.
		/// </summary>
		private readonly BList<TranslationFileInfo> _lastBuiltInTranslationFileInfos = new(10);
		private readonly BList<TranslationFileInfo> _lastLocalTranslationFileInfos = new(10);

		/// <summary>
		/// Distinct languages from each folder, merged by UpdateKnownLanguages into _knownLanguages
		/// and _knownLanguagesScripts.
		/// </summary>
		private readonly BList<LanguageDesignator> _builtInLanguages = new(10);
		private readonly BList<LanguageDesignator> _mostRecentlyKnownLocalLanguages = new(10);
		private readonly Dictionary<LanguageDesignator, Iso15924.Codes> _knownLanguagesScripts = new(10);
		private readonly BList<LanguageDesignator> _knownLanguages = new(10);

		/// <summary>
		/// Raised from Update after every handled local scan, even when the set of languages did
		/// not change.
		/// </summary>
		public event Action OnAvailableLanguagesChanged;

		private static string ResourcesPath => Application.dataPath;
		private static string BuiltInTranslatablesFilePath => Path.Combine(ResourcesPath, TRANSLATABLES_FILE_NAME);

		public static string BuiltInTranslationsDirPath => Path.Combine(ResourcesPath, BUILT_IN_TRANSLATIONS_DIR);
		/// <summary>
		/// EnsureRootedPathIsLongPath is applied to the persistent data path before the folder name
		/// is appended.
		/// </summary>
		public static string LocalTranslationsDirPath => Path.Combine(
			FileUtilities.EnsureRootedPathIsLongPath(Application.persistentDataPath),
			LOCAL_TRANSLATIONS_DIR
		);

		/// <summary>
		/// Runs the built-in scan synchronously on the calling thread through the same slot handoff
		/// the worker uses. PrepareForScanUnsafe moves the idle scan into _nextScan, ScanHeaders
		/// fills it and parks it in _finishedScan, and MaybeHandleFinishedScan copies the results
		/// and returns it to _futureScan. The local folder is scanned later, from Update.
		/// </summary>
		protected override void OnSetupInternals()
		{
			// Neither folder name may end in a separator; these asserts enforce it.
			BDebug.AssertHard(BUILT_IN_TRANSLATIONS_DIR[^1] != '\\');
			BDebug.AssertHard(BUILT_IN_TRANSLATIONS_DIR[^1] != '/');
			BDebug.AssertHard(LOCAL_TRANSLATIONS_DIR[^1] != '\\');
			BDebug.AssertHard(LOCAL_TRANSLATIONS_DIR[^1] != '/');

			_disposed = false;
			// The HeaderScan reused by every scan this instance makes. It owns persistent native
			// containers, released in OnInstanceDestroy or by the scan thread.
			_futureScan = new HeaderScan();
			BDebug.Assert(FALLBACK_LANG_SHORTCODE == FALLBACK_LANG_DESIGNATOR.ToString(), "Invalid FALLBACK_LANG_SHORTCODE");

			FileUtilities.EnsureDir(BuiltInTranslationsDirPath);

			PrepareForScanUnsafe();
			ScanHeaders(BuiltInTranslationsDirPath);
			BDebug.AssertHard(_finishedScan != null);
			// The table is loaded only if the scan reported a change for the current language.
			// With no previous infos every parsable file counts as new, so this holds whenever a
			// built-in file for the current language parses.
			if (MaybeHandleFinishedScan(_lastBuiltInTranslationFileInfos, _builtInLanguages, out var builtInTranslationsChanged)
			    && builtInTranslationsChanged)
			{
				_entries = LoadLanguage(
					_currentLanguage,
					_lastBuiltInTranslationFileInfos,
					_lastLocalTranslationFileInfos,
					null,
					null
				);
				AskAllActiveUiToRefresh();
			}

			// Builds the known-language lists from the built-in results alone; local languages
			// join after the first local scan.
			UpdateKnownLanguages();
			BDebug.AssertHard(_futureScan != null);

			FileUtilities.EnsureDir(LocalTranslationsDirPath);
			// A missing FileWatchManager or a failed watch is reported through OnWatcherError, and
			// setup continues.
			if (!SimpleSingletonBehaviour<FileWatchManager>.TryGetInstance(out FileWatchManager fileWatchMgr)
			    || !fileWatchMgr.TryWatchFile(this, LocalTranslationsDirPath))
			{
				OnWatcherError(this, new ErrorEventArgs(new Exception("couldn't start watcher")));
			}

			// Schedules the first local scan for the next Update.
			_rescanHeaders = true;
		}

		/// <summary>
		/// Disposes the scan only if it sits idle in _futureScan; a scan running on the worker sees
		/// _disposed and frees itself.
		/// </summary>
		protected override void OnInstanceDestroy()
		{
			_disposed = true;

			var scans = Interlocked.Exchange(ref _futureScan, null);
			scans?.Dispose();

			if (SimpleSingletonBehaviour<FileWatchManager>.TryGetInstance(out FileWatchManager fileWatchMgr))
			{
				fileWatchMgr.StopWatchingFile(this, LocalTranslationsDirPath);
			}
		}

		/// <summary>
		/// Each frame may start a local scan and, separately, pick up one that has finished; a scan
		/// started this frame is normally picked up on a later frame. After a finished scan, known
		/// languages are rebuilt, the table is reloaded if files for the current language changed,
		/// and listeners are notified.
		/// </summary>
		private void Update()
		{
			MaybeStartScan();
			if (MaybeHandleFinishedScan(
				    _lastLocalTranslationFileInfos,
				    _mostRecentlyKnownLocalLanguages,
				    out var localTranslationsChanged
			    ))
			{
				UpdateKnownLanguages();
				if (localTranslationsChanged)
				{
					_entries = LoadLanguage(
						_currentLanguage,
						_lastBuiltInTranslationFileInfos,
						_lastLocalTranslationFileInfos,
						null,
						null
					);
					AskAllActiveUiToRefresh();
				}

				OnAvailableLanguagesChanged?.Invoke();
			}
		}

		/// <summary>
		/// While _futureScan is null the previous scan has not been handed back, so the request
		/// stays pending in _rescanHeaders and is retried next frame rather than dropped.
		/// </summary>
		private void MaybeStartScan()
		{
			if (_rescanHeaders && _futureScan != null)
			{
				_rescanHeaders = false;
				PrepareForScanUnsafe();
				(new Thread(ScanHeaders)).Start(LocalTranslationsDirPath);
			}
		}

		/// <summary>
		/// Moves the idle scan into the worker slot. The hard asserts require that the idle slot is
		/// filled and that no scan is already queued, so callers check _futureScan first, as
		/// MaybeStartScan does.
		/// </summary>
		private void PrepareForScanUnsafe()
		{
			var scan = Interlocked.Exchange(ref _futureScan, null);
			BDebug.AssertHard(scan != null);
			BDebug.AssertHard(Interlocked.Exchange(ref _nextScan, scan) == null);
		}

		/// <summary>
		/// Copies a finished scan's file infos and languages into the given lists, then returns the
		/// scan object to _futureScan so another scan can start. The out flag is true when
		/// ChangedThings has any entry keyed by the current language. Returns false when nothing
		/// has finished.
		/// </summary>
		private bool MaybeHandleFinishedScan(
			BList<TranslationFileInfo> translationFileInfos,
			BList<LanguageDesignator> mostRecentlyKnownLocalLanguages,
			out bool currentLangTranslationsChanged
		)
		{
			if (_finishedScan == null)
			{
				currentLangTranslationsChanged = false;
				return false;
			}

			// The exchange takes ownership atomically; the null check after it covers the slot
			// being emptied between the first read and the exchange.
			var scan = Interlocked.Exchange(ref _finishedScan, null);
			BDebug.AssertHard(Interlocked.Exchange(ref _futureScan, scan) == null);
			if (scan == null)
			{
				currentLangTranslationsChanged = false;
				return false;
			}

			translationFileInfos.Clear();
			translationFileInfos.AddRange(scan.Infos);
			mostRecentlyKnownLocalLanguages.Clear();
			mostRecentlyKnownLocalLanguages.AddRange(scan.Languages.AsArray());
			currentLangTranslationsChanged = scan.ChangedThings.ContainsKey(_currentLanguage);

			return true;
		}

		/// <summary>
		/// Reads and fully parses a file. Any parse error makes the whole file count as failed,
		/// with each error logged, while an I/O or other exception fails without logging. errors is
		/// cleared first so one list can be reused across files.
		/// </summary>
		private static bool TryLoadLanguageFile(string filePath, BList<TranslationFileParser.ParseError> errors, out TranslationFileParser.TranslationFile translationFile)
		{
			try
			{
				Debug.Log("Loading language from " + filePath);

				errors.Clear();

				string fileContents = File.ReadAllText(filePath);
				translationFile = TranslationFileParser.ParseFile(fileContents.AsSpan(), errors);

				if (errors.Length == 0)
				{
					return true;
				}

				translationFile = null;
				TranslationFileParser.ParseError[] errorsBuffer = errors.GetBufferUnsafe(out int errorsLen);

				Debug.LogWarning($"Failed to parse '{filePath}'. {errorsLen} errors found");
				for (int i = 0; i < errorsLen; ++i)
				{
					Debug.Log($"{i}. " + errorsBuffer[i]);
				}

				return false;
			}
			catch (Exception)
			{
				translationFile = null;
				return false;
			}
		}

		/// <summary>
		/// Adds the file's non-blank translations with TryAdd, so an id already present from an
		/// earlier file keeps its earlier text, and a blank translation leaves room for later
		/// files. A file that fails to load, or whose license differs from a non-null required
		/// license, adds nothing. Authors are collected only if the file contributed at least one
		/// entry.
		/// </summary>
		private static void LoadLanguageFile(
			TranslationFileInfo info,
			BList<TranslationFileParser.ParseError> parseErrors,
			string maybeRequiredLicense,
			Dictionary<NGuid, string> entries,
			HashSet<string> authors
		)
		{
			if (!TryLoadLanguageFile(info.Path, parseErrors, out var translationFile)
			    || (maybeRequiredLicense != null && maybeRequiredLicense != translationFile.FileHeader.License))
			{
				return;
			}

			bool addedAny = false;
			var sectionsBuffer = translationFile.TranslationSections.GetBufferUnsafe(out int sectionsLen);

			for (int i = 0; i < sectionsLen; ++i)
			{
				var section = sectionsBuffer[i];
				var id = section.Header.Id;
				string newText = section.Body.Translation.Text;
				if (string.IsNullOrWhiteSpace(newText))
				{
					continue;
				}

				if (entries.TryAdd(id, newText))
				{
					addedAny = true;
				}
			}

			if (addedAny && authors != null && !string.IsNullOrWhiteSpace(translationFile.FileHeader.Authors))
			{
				// Authors are comma separated and trimmed; for example "first, second" adds
				// "first" and "second".
				var authorSplitter = SpanHelpers.GetSplitEnumerator(translationFile.FileHeader.Authors.AsSpan(), ',');

				while (authorSplitter.MoveNext())
				{
					authors.Add(authorSplitter.Current.Trim().ToString());
				}
			}
		}

		/// <summary>
		/// Built-in files load before local ones and the first text for an id wins, so a built-in
		/// translation takes precedence over a local file for the same language and id. Local files
		/// fill only the ids that built-in files leave out or blank. Files for other languages are
		/// skipped.
		/// </summary>
		private static Dictionary<NGuid, string> LoadLanguage(
			LanguageDesignator currentLanguage,
			BList<TranslationFileInfo> builtInFileInfos,
			BList<TranslationFileInfo> localFileInfos,
			string requiredLicense,
			HashSet<string> authors
		)
		{
			var entries = new Dictionary<NGuid, string>();

			var errors = new BList<TranslationFileParser.ParseError>(10);

			LoadLanguageDirectory(currentLanguage, builtInFileInfos, requiredLicense, entries, authors, errors);
			LoadLanguageDirectory(currentLanguage, localFileInfos, requiredLicense, entries, authors, errors);

			return entries;
		}

		/// <summary>
		/// Looks up the live static table; returns false before any language has loaded.
		/// </summary>
		public static bool TryGetTranslationFor(NGuid textId, out string translatedText)
		{
			return TryGetTranslationFor(_entries, textId, out translatedText);
		}

		private static bool TryGetTranslationFor(Dictionary<NGuid, string> entries, NGuid textId, out string translatedText)
		{
			if ((entries != null) && entries.TryGetValue(textId, out translatedText))
			{
				return true;
			}

			translatedText = null;
			return false;
		}

		/// <summary>
		/// Tries three sources in order: a script given in the designator itself, a per-language
		/// default when the designator has a non-default Form, then the script UpdateKnownLanguages
		/// recorded for known languages. When this returns false the out value carries no meaning.
		/// </summary>
		public static bool TryGetScriptForLanguage(
			LanguageDesignator language,
			out Iso15924.Codes scriptCode
		)
		{
			if (language.TryGetIsoScriptCode(out scriptCode))
			{
				return true;
			}

			if (language.Form != default
			    && language.TryGetIsoLanguageCode(out Iso631.Set1 isoLanguageCode)
			    && DefaultScriptsForLanguage.TryGetScript(isoLanguageCode, out scriptCode))
			{
				return true;
			}

			if (TryGetInstance(out var mgr) && mgr._knownLanguagesScripts.TryGetValue(language, out scriptCode))
			{
				return true;
			}
			scriptCode = Iso15924.Codes.Adlm;
			return false;
		}

		/// <summary>
		/// Writes a new local file pre-filled from the language's translations and returns its
		/// path. With no instance, both folders are scanned into a temporary HeaderScan, and Infos
		/// is copied after each scan because the next scan clears it.
		/// </summary>
		public static string CreateNewLocalLanguageFileReturningPath(LanguageDesignator languageDesignator, string authorName)
		{
			BList<TranslationFileInfo> builtInFileInfos, localFileInfos;
			bool isInstancePresent = TryGetInstance(out var manager);
			if (isInstancePresent)
			{
				builtInFileInfos = manager._lastBuiltInTranslationFileInfos;
				localFileInfos = manager._lastLocalTranslationFileInfos;
			}
			else
			{
				using var scan = new HeaderScan();
				ScanHeadersInner(BuiltInTranslationsDirPath, scan);
				builtInFileInfos = new BList<TranslationFileInfo>(scan.Infos);
				ScanHeadersInner(LocalTranslationsDirPath, scan);
				localFileInfos = new BList<TranslationFileInfo>(scan.Infos);
			}

			string fileString = CreateLanguageFileString(
				languageDesignator,
				authorName,
				builtInFileInfos,
				localFileInfos
			);

			// The write fails when the file already exists, so a new name is tried whenever the
			// write throws. The names tried are the short code, then _0 up to _999 appended, for 1001
			// attempts before giving up.
			string baseName = languageDesignator.ShortCode;
			const int TRIES_LIMIT = 1000;
			int tries = 0;
			string name = baseName;
			while (true)
			{
				string path = Path.Combine(LocalTranslationsDirPath, name + "." + TRANSLATION_FILE_EXT);
				try
				{
					using (var stream = new FileStream(path, FileMode.CreateNew))
					using (var writer = new StreamWriter(stream))
					{
						writer.Write(fileString);
					}
					if (isInstancePresent)
					{
						// Flags a rescan so the new file is picked up on the next Update.
						manager._rescanHeaders = true;
					}

					return path;
				}
				catch (Exception)
				{
					name = baseName + "_" + tries;
					++tries;
					if (tries > TRIES_LIMIT)
					{
						throw new Exception("Unable to make file for new translation");
					}
				}
			}
		}

		/// <summary>
		/// LoadFailed covers an unreadable or unparsable destination file and an unavailable
		/// translatable list; WriteFailed covers an exception while overwriting the file.
		/// </summary>
		public enum MergeResult
		{
			Success,
			WriteFailed,
			LoadFailed,
		}

		/// <summary>
		/// Rewrites an existing local file to hold one section per current translatable. Each text
		/// is taken, in order, from the file's own non-blank translation, from the fallback
		/// language's table, from the source text when the fallback is FALLBACK_LANG_DESIGNATOR, or
		/// else empty. Ids no longer among the translatables are dropped.
		/// </summary>
		public static MergeResult TryMergeIntoLocalLanguageFile(TranslationFileInfo dstFileInfo, bool hasFallbackLanguageDesignator, LanguageDesignator fallbackLanguageDesignator)
		{
			bool isInstancePresent = TryGetInstance(out var manager);
			var dstEntries = new Dictionary<NGuid, string>();

			if (TryLoadLanguageFile(dstFileInfo.Path, new BList<TranslationFileParser.ParseError>(10), out var dstFile))
			{
				var dstSections = dstFile.TranslationSections.GetBufferUnsafe(out int dstSectionLen);

				for (int i = 0; i < dstSectionLen; ++i)
				{
					var section = dstSections[i];
					if (!string.IsNullOrWhiteSpace(section.Body.Translation.Text))
					{
						dstEntries.TryAdd(section.Header.Id, section.Body.Translation.Text);
					}
				}
			}
			else
			{
				return MergeResult.LoadFailed;
			}

			Dictionary<NGuid, string> sourceEntries = new Dictionary<NGuid, string>();
			var authors = new HashSet<string>();

			if (hasFallbackLanguageDesignator)
			{
				BList<TranslationFileInfo> builtInFileInfos, localFileInfos;
				if (isInstancePresent)
				{
					builtInFileInfos = manager._lastBuiltInTranslationFileInfos;
					localFileInfos = manager._lastLocalTranslationFileInfos;
				}
				else
				{
					using var scan = new HeaderScan();
					ScanHeadersInner(BuiltInTranslationsDirPath, scan);

					builtInFileInfos = new BList<TranslationFileInfo>(scan.Infos);

					ScanHeadersInner(LocalTranslationsDirPath, scan);

					localFileInfos = new BList<TranslationFileInfo>(scan.Infos);
				}

				// Reuses the live table when the fallback is the current language, skipping a
				// reload; in that case no authors are gathered from those files.
				if (isInstancePresent && _currentLanguage.Equals(fallbackLanguageDesignator))
				{
					sourceEntries = _entries;
				}
				else
				{
					sourceEntries = LoadLanguage(fallbackLanguageDesignator, builtInFileInfos, localFileInfos, null, authors);
				}
			}

			var dstLanguageDesignator = dstFileInfo.TranslationHeader.Language;
			var mergedEntries = new Dictionary<NGuid, string>();
			var translatables = GetTranslatables();
			if (translatables == null)
			{
				return MergeResult.LoadFailed;
			}
			foreach (var translatable in translatables.Entries)
			{
				if (dstEntries.TryGetValue(translatable.Id, out string existingTranslation)
				    || sourceEntries.TryGetValue(translatable.Id, out existingTranslation))
				{
					mergedEntries.TryAdd(translatable.Id, existingTranslation);
				}
				else if (fallbackLanguageDesignator.Equals(FALLBACK_LANG_DESIGNATOR))
				{
					mergedEntries.TryAdd(translatable.Id, translatable.Text);
				}
				else
				{
					mergedEntries.TryAdd(translatable.Id, "");
				}
			}

			// The destination's own authors join those from the fallback files and are then
			// sorted, so for example {"b", "a"} becomes "a, b".
			if (!string.IsNullOrWhiteSpace(dstFileInfo.TranslationHeader.Authors))
			{
				var authorSplitter = SpanHelpers.GetSplitEnumerator(dstFileInfo.TranslationHeader.Authors.AsSpan(), ',');

				while (authorSplitter.MoveNext())
				{
					authors.Add(authorSplitter.Current.Trim().ToString());
				}
			}

			string[] authorsArray = authors.ToArray();
			Array.Sort(authorsArray);

			string authorString = string.Join(", ", authorsArray);

			// The header comes from CreateLanguageFileString, so fields such as the license take
			// its fixed values rather than those of the old file.
			string mergedTranslationFileText = CreateLanguageFileString(
				dstLanguageDesignator,
				mergedEntries,
				authorString
			);

			try
			{
				File.WriteAllText(dstFileInfo.Path, mergedTranslationFileText);
				if (isInstancePresent)
				{
					manager._rescanHeaders = true;
				}

				return MergeResult.Success;
			}
			catch (Exception)
			{
				return MergeResult.WriteFailed;
			}
		}

		/// <summary>
		/// Pre-fills a file for a language: from the live table when it is the current language,
		/// otherwise from a fresh load whose contributing authors join the given author name in the
		/// header.
		/// </summary>
		private static string CreateLanguageFileString(
			LanguageDesignator languageDesignator,
			string authorName,
			BList<TranslationFileInfo> builtInTranslationFileInfos,
			BList<TranslationFileInfo> localTranslationFileInfos
		)
		{
			var authors = new HashSet<string>
			{
				authorName
			};

			var entries = _currentLanguage.Equals(languageDesignator)
				? _entries
				: LoadLanguage(languageDesignator, builtInTranslationFileInfos, localTranslationFileInfos, null, authors);

			string[] authorsArray = authors.ToArray();
			Array.Sort(authorsArray);
			string authorsString = string.Join(", ", authorsArray);
			return CreateLanguageFileString(languageDesignator, entries, authorsString);
		}


		/// <summary>
		/// Builds the file text: a fixed header, then one section per translatable with non-blank
		/// source text, ordered by Context. Text containing a newline goes on the lines after its
		/// label, otherwise on the label's line, so source "Play" with no translation gives "##
		/// source text: Play" and "## translation: ".
		/// </summary>
		private static string CreateLanguageFileString(
			LanguageDesignator languageDesignator,
			Dictionary<NGuid, string> defaultTranslations,
			string authors
		)
		{
			var result = new StringBuilder();

			{ // header
				result.AppendLine("target: talespire");
				result.AppendLine("language: " + languageDesignator.ShortCode);
				result.AppendLine("language-name: " + languageDesignator.DisplayName);
				result.AppendLine("authors: " + authors);
				result.AppendLine("license: public domain");
			}

			var translatables = GetTranslatables();
			if (translatables != null)
			{
				// Sorts the shared list in place; with no translatables available, only the header
				// is written.
				translatables.Entries.Sort((x, y) => string.Compare(x.Context, y.Context, StringComparison.InvariantCulture));
				foreach (Entry entry in translatables.Entries)
				{
					if (string.IsNullOrWhiteSpace(entry.Text))
					{
						continue;
					}

					// Ids missing from the table, or mapped to null, get an empty translation.
					string defaultTranslation = (defaultTranslations != null && TryGetTranslationFor(defaultTranslations, entry.Id, out string temp))
						? temp ?? ""
						: "";

					result.AppendLine();
					result.AppendLine("------------------------------------------------------------");
					result.AppendLine();

					result.AppendLine($"id: {entry.Id}");
					result.AppendLine("path: " + entry.Context);
					result.AppendLine();

					if (entry.Text.Contains("\n"))
					{
						result.AppendLine("## source text:");
						result.AppendLine(entry.Text);
					}
					else
					{
						result.AppendLine("## source text: " + entry.Text);
					}

					result.AppendLine();

					if (defaultTranslation.Contains("\n"))
					{
						result.AppendLine("## translation:");
						result.AppendLine(defaultTranslation);
					}
					else
					{
						result.AppendLine("## translation: " + defaultTranslation);
					}

					result.AppendLine();
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// With an instance, returns a view of the last local scan; without one, scans the local
		/// folder on the calling thread.
		/// </summary>
		public static BList.ReadOnlyView<TranslationFileInfo> GetLocalFilesInfos()
		{
			if (TryGetInstance(out var manager))
			{
				return manager._lastLocalTranslationFileInfos.TakeReadonlyView();
			}

			using var scan = new HeaderScan();
			ScanHeadersInner(LocalTranslationsDirPath, scan);

			var localTranslationFileInfos = new BList<TranslationFileInfo>(scan.Infos);
			return localTranslationFileInfos.TakeReadonlyView();
		}

		/// <summary>
		/// Collecting translatables opens and replaces scenes, so it is refused in play mode with
		/// null, which callers treat as failure.
		/// </summary>
		private static Translatables GetTranslatables()
		{
			if (Application.isPlaying)
			{
				Debug.LogError("Cannot search for translatable things in the Unity Editor when the Application is running");
				return null;
			}

			return EditorFindAllTranslatables();
		}

		/// <summary>
		/// Serializable so JsonUtility can read it in LoadTranslatables. Visit keeps every entry
		/// with a non-default id, duplicates included.
		/// </summary>
		[Serializable]
		public class Translatables : IEntryVisitor
		{
			[SerializeField] public List<Entry> Entries = new List<Entry>();

			public void Visit(Entry entry)
			{
				NGuid id = entry.Id;
				if (!id.Equals(default(NGuid)))
				{
					Entries.Add(entry);
				}
			}
		}

		/// <summary>
		/// Dedupes by id, keeping the first entry seen; given the visiting order, text registries
		/// win over prefabs and prefabs over scenes.
		/// </summary>
		public class TranslatablesBuilder : IEntryVisitor
		{
			private readonly Dictionary<NGuid, Entry> _entries = new Dictionary<NGuid, Entry>();

			public void Visit(Entry entry)
			{
				NGuid nguid = entry.Id;
				if (!nguid.Equals(default(NGuid)))
				{
					_entries.TryAdd(nguid, entry);
				}
			}

			public Translatables ToTranslatables()
			{
				return new Translatables
				{
					Entries = new List<Entry>(_entries.Values)
				};
			}
		}

		/// <summary>
		/// Working state for one folder scan, reused across scans. Both native containers use the
		/// persistent allocator and must be freed through Dispose. PreviousInfos holds the last
		/// result, whose timestamps the next scan compares against.
		/// </summary>
		private class HeaderScan : IDisposable
		{
			public readonly BList<TranslationFileInfo> PreviousInfos;
			public readonly BList<TranslationFileInfo> Infos;
			/// <summary>
			/// Keyed by language; any key present marks that language as changed. Values are
			/// indexes into the sorted path list, or -1 for previous infos.
			/// </summary>
			public Unity.Collections.NativeParallelMultiHashMap<LanguageDesignator, int> ChangedThings;
			/// <summary>
			/// Distinct languages seen in the scan, in first-seen order.
			/// </summary>
			public Unity.Collections.NativeList<LanguageDesignator> Languages;

			public HeaderScan()
			{
				PreviousInfos = new BList<TranslationFileInfo>(10);
				Infos = new BList<TranslationFileInfo>(10);
				ChangedThings = new Unity.Collections.NativeParallelMultiHashMap<LanguageDesignator, int>(10, Unity.Collections.Allocator.Persistent);
				Languages = new Unity.Collections.NativeList<LanguageDesignator>(Unity.Collections.Allocator.Persistent);
			}

			public void Dispose()
			{
				NativeHelpers.MaybeDisposeAndSetDefault(ref ChangedThings);
				NativeHelpers.MaybeDisposeAndSetDefault(ref Languages);
				Infos.Clear();
			}
		}

		/// <summary>
		/// Record of a file's path, write time and parsed header; a later scan reuses it unchanged
		/// when both path and write time match.
		/// </summary>
		public class TranslationFileInfo
		{
			public readonly string Path;
			public readonly DateTime LastWriteTimeUtc;

			public readonly TranslationFileParser.FileHeader TranslationHeader;

			public TranslationFileInfo(
				string path, DateTime lastWriteTimeUtc,
				TranslationFileParser.FileHeader translationHeader
			)
			{
				Path = path;
				LastWriteTimeUtc = lastWriteTimeUtc;
				TranslationHeader = translationHeader;
			}
		}

		/// <summary>
		/// The scene count is read once, before the loop.
		/// </summary>
		private static List<string> GetCurrentScenePaths()
		{
			var scenePaths = new List<string>();
			for (int i = SceneManager.sceneCount, j = 0; j < i; ++j)
			{
				scenePaths.Add(SceneManager.GetSceneAt(j).path);
			}

			return scenePaths;
		}


		/// <summary>
		/// Gathers every translatable entry known to the editor, deduped by id. Returns null in
		/// play mode or when the save prompt is cancelled.
		/// </summary>
		public static Translatables EditorFindAllTranslatables()
		{
			// Build scenes replace the open ones, so their changes are saved first; a cancel finds nothing.
			if (Application.isPlaying || !EditorSceneManager.SaveCurrentModifiedScenesIfUserWantsTo())
			{
				return null;
			}

			var visitor = new TranslatablesBuilder();
			VisitAllTextEntries(visitor);
			return visitor.ToTranslatables();
		}

		/// <summary>
		/// Visits text registries, then prefabs, then every build scene. The scenes open beforehand
		/// are reopened in the finally block even if visiting throws: the first in Single mode,
		/// replacing whatever is loaded, and the rest added. A scene that fails to reopen is logged
		/// and replaced by an empty scene, and the next one again opens in Single mode.
		/// </summary>
		private static void VisitAllTextEntries(IEntryVisitor visitor)
		{
			VisitAllTextRegistryEntries(visitor);
			VisitAllUiEntriesInPrefabs(visitor);

			var originalScenePaths = GetCurrentScenePaths();
			try
			{
				VisitAllUiEntriesInScenesIncludedInTheBuild(visitor);
			}
			finally
			{
				bool first = true;
				foreach (string originalScenePath in originalScenePaths)
				{
					try
					{
						EditorSceneManager.OpenScene(originalScenePath, first ? OpenSceneMode.Single : OpenSceneMode.Additive);
						first = false;
					}
					catch (Exception e)
					{
						Debug.LogError($"Couldn't restore scene '{originalScenePath}': {e}");
						EditorSceneManager.NewScene(NewSceneSetup.EmptyScene, NewSceneMode.Single);
					}
				}
			}
		}

		private static void VisitAllUiEntriesInScenesIncludedInTheBuild(
			IEntryVisitor visitor
		)
		{
			// Each scene opens in Single mode, unloading the previous one, so one build scene is
			// loaded at a time.
			foreach (EditorBuildSettingsScene editorBuildSettingsScene in EditorBuildSettings.scenes)
			{
				VisitAllUiEntriesInScene(visitor, EditorSceneManager.OpenScene(editorBuildSettingsScene.path, OpenSceneMode.Single));
			}
		}

		private static void VisitAllUiEntriesInScene(
			IEntryVisitor visitor, Scene scene
		)
		{
			// Work lists are shared across all root objects rather than allocated per object.
			var tempComponents = new List<MonoBehaviour>();
			var workingArray = new BList<Entry>(10);
			var rootGameObjects = scene.GetRootGameObjects();
			foreach (GameObject rootGameObject in rootGameObjects)
			{
				VisitAllLocalized(rootGameObject.transform, visitor, tempComponents, workingArray);
			}
		}

		private static void VisitAllTextRegistryEntries(IEntryVisitor visitor)
		{
			// Finds every TextRegistry asset by type filter and passes on the entries whose text
			// is not blank.
			string[] guids = AssetDatabase.FindAssets("t:" + nameof(TextRegistry));
			foreach (string guid in guids)
			{
				string assetPath = AssetDatabase.GUIDToAssetPath(guid);
				var textRegistry = AssetDatabase.LoadAssetAtPath<TextRegistry>(assetPath);

				var entries = textRegistry.ToArray();
				foreach (Entry entry in entries)
				{
					if (string.IsNullOrWhiteSpace(entry.Text))
					{
						continue;
					}

					visitor.Visit(entry);
				}
			}
		}

		/// <summary>
		/// Path prefixes whose prefabs are not opened during the search.
		/// </summary>
		private static readonly string[] SEARCH_PATH_BLACKLIST = new string[]
		{
			"Assets/3rdParty",
			"Assets/Plugins/mod.io",
		};

		/// <summary>
		/// Plain prefix test; for example "Assets/Plugins/mod.io/X.prefab" is skipped.
		/// </summary>
		private static bool ShouldSearchInPath(string path)
		{
			for (int i = 0, e = SEARCH_PATH_BLACKLIST.Length; i < e; ++i)
			{
				if (path.StartsWith(SEARCH_PATH_BLACKLIST[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Loads each prefab's contents and unloads them in the finally block; a prefab that fails
		/// to open is logged and skipped, so the search continues.
		/// </summary>
		private static void VisitAllUiEntriesInPrefabs(
			IEntryVisitor visitor
		)
		{
			var tempComponents = new List<MonoBehaviour>();
			var workingArray = new BList<Entry>(10);
			string[] guids = AssetDatabase.FindAssets("t:prefab");
			for (int j = 0; j < guids.Length; j++)
			{
				string assetPath = AssetDatabase.GUIDToAssetPath(guids[j]);
				if (!ShouldSearchInPath(assetPath))
				{
					continue;
				}

				try
				{
					var root = PrefabUtility.LoadPrefabContents(assetPath);
					try
					{
						VisitAllLocalized(root.transform, visitor, tempComponents, workingArray);
					}
					finally
					{
						PrefabUtility.UnloadPrefabContents(root);
					}
				}
				catch
				{
					Debug.LogWarning("Failed to open prefab '" + assetPath + "'");
				}
			}
		}

		/// <summary>
		/// Depth first, children before their parent. The shared temp lists can be reused through
		/// the recursion because every call for the children finishes before this node clears and
		/// fills them. Components that are not ILocalizedElem, or whose ShouldBeLocalized is false,
		/// are skipped.
		/// </summary>
		private static void VisitAllLocalized(
			Transform tform,
			IEntryVisitor visitor,
			List<MonoBehaviour> tempComponents,
			BList<Entry> tempEntries
		)
		{
			int childCount = tform.childCount;
			for (int i = 0; i < childCount; ++i)
			{
				VisitAllLocalized(tform.GetChild(i), visitor, tempComponents, tempEntries);
			}

			tempComponents.Clear();
			tform.GetComponents<MonoBehaviour>(tempComponents);
			int monoCount = tempComponents.Count;
			for (int i = 0; i < monoCount; ++i)
			{
				if (tempComponents[i] is not ILocalizedElem localized
				    || !localized.ShouldBeLocalized)
				{
					continue;
				}

				tempEntries.Clear();
				localized.ExtractEntries(tempEntries);
				var entriesBuffer = tempEntries.GetBufferUnsafe(out int entryCount);
				for (int j = 0; j < entryCount; ++j)
				{
					visitor.Visit(entriesBuffer[j]);
				}
			}
		}

		interface IEntryVisitor
		{
			void Visit(Entry entry);
		}

		/// <summary>
		/// Reads the translatables list as JSON from the data-path file named by
		/// TRANSLATABLES_FILE_NAME.
		/// </summary>
		private static Translatables LoadTranslatables()
		{
			return JsonUtility.FromJson<Translatables>(File.ReadAllText(BuiltInTranslatablesFilePath));
		}

		public static void RequestSwitchLanguage(LanguageDesignator value) => RequestSwitchLanguage(value, false);

		/// <summary>
		/// Does nothing for an unchanged language unless forced. With an instance and no override
		/// file, the table is rebuilt from the last scan results; UI is asked to refresh in both
		/// cases.
		/// </summary>
		private static void RequestSwitchLanguage(LanguageDesignator value, bool force)
		{
			if (!force
			    && value.Equals(_currentLanguage))
				return;
			_currentLanguage = value;

			if (TryGetInstance(out LanguageManager mgr)
			    && mgr._currentOverrideLanguageFilePath == null)
			{
				_entries = LoadLanguage(
					_currentLanguage,
					mgr._lastBuiltInTranslationFileInfos,
					mgr._lastLocalTranslationFileInfos,
					null,
					null
				);
			}

			AskAllActiveUiToRefresh();
		}

		/// <summary>
		/// Null clears the override and forces a reload of the current language. Otherwise the path
		/// must match a file from the last local scan: that file's entries go in first and the
		/// current language's table fills the ids it lacks, whatever language the file declares.
		/// The same path twice does nothing.
		/// </summary>
		public void RequestOverrideLanguage(string path)
		{
			if (path == null)
			{
				_currentOverrideLanguageFilePath = null;
				RequestSwitchLanguage(_currentLanguage, true);
				return;
			}

			if (path.Equals(_currentOverrideLanguageFilePath))
			{
				return;
			}

			int ind = _lastLocalTranslationFileInfos.FindIndex(x => x.Path == path);
			if (ind == -1)
			{
				return;
			}

			_currentOverrideLanguageFilePath = path;
			if (TryGetInstance(out var mgr))
			{
				var dummyEntries = new Dictionary<NGuid, string>();
				var info = _lastLocalTranslationFileInfos[ind];
				BList<TranslationFileParser.ParseError> errors = new BList<TranslationFileParser.ParseError>(10);
				LoadLanguageFile(info, errors, null, dummyEntries, null);
				var languageEntries = LoadLanguage(_currentLanguage, mgr._lastBuiltInTranslationFileInfos, mgr._lastLocalTranslationFileInfos, null, null);
				foreach (var pair in languageEntries)
				{
					dummyEntries.TryAdd(pair.Key, pair.Value);
				}
				_entries = dummyEntries;
			}

			AskAllActiveUiToRefresh();
		}

		/// <summary>
		/// Walks the root objects of each loaded scene; scenes not yet loaded are skipped.
		/// </summary>
		private static void AskAllActiveUiToRefresh()
		{
			for (int i = SceneManager.sceneCount, j = 0; j < i; ++j)
			{
				var scene = SceneManager.GetSceneAt(j);

				if (!scene.isLoaded)
				{
					continue;
				}

				var rootGameObjects = scene.GetRootGameObjects();
				foreach (var rootGameObject in rootGameObjects)
				{
					AskToRefresh(rootGameObject);
				}
			}
		}

		/// <summary>
		/// Loads every file whose header language equals the requested one, in list order, into the
		/// shared result.
		/// </summary>
		internal static void LoadLanguageDirectory(
			LanguageDesignator currentLanguage,
			global::Bounce.ManagedCollections.BList<global::JalreLor.LanguageManager.TranslationFileInfo> fileInfos,
			string requiredLicense,
			global::System.Collections.Generic.Dictionary<global::Bounce.Unmanaged.NGuid, string> result,
			global::System.Collections.Generic.HashSet<string> authors,
			global::Bounce.ManagedCollections.BList<global::TranslationFileParser.ParseError> errors
		)
		{
			var buffer = fileInfos.GetBufferUnsafe(out var len);
			for (int i = 0; i < len; ++i)
			{
				var languageFileInfo = buffer[i];
				if (languageFileInfo.TranslationHeader.Language.Equals(currentLanguage))
				{
					LoadLanguageFile(languageFileInfo, errors, requiredLicense, result, authors);
				}
			}
		}

		internal static void AskToRefresh(global::UnityEngine.GameObject root)
		{
			var temp = new global::System.Collections.Generic.List<global::UnityEngine.MonoBehaviour>();
			AskToRefresh(root.transform, temp);
		}

		/// <summary>
		/// Same child-first walk as VisitAllLocalized, but calls Touch on every ILocalizedElem
		/// whatever its ShouldBeLocalized.
		/// </summary>
		internal static void AskToRefresh(global::UnityEngine.Transform tform, global::System.Collections.Generic.List<global::UnityEngine.MonoBehaviour> temp)
		{
			int childCount = tform.childCount;
			for (int i = 0; i < childCount; ++i)
			{
				AskToRefresh(tform.GetChild(i), temp);
			}

			temp.Clear();
			tform.GetComponents(temp);
			int monoCount = temp.Count;
			for (int i = 0; i < monoCount; ++i)
			{
				if (temp[i] is ILocalizedElem elem)
				{
					elem.Touch();
				}
			}
		}

		/// <summary>
		/// With an instance, returns a copy of the known languages sorted by display name in the
		/// current culture. Without one, scans both folders on the calling thread and returns the
		/// fallback first, then new languages in scan order, unsorted.
		/// </summary>
		public static BList<LanguageDesignator> GetLanguages()
		{
			if (TryGetInstance(out var manager))
			{
				var set = new BList<LanguageDesignator>(manager._knownLanguages);
				var buffer = set.GetBufferUnsafe(out var len);
				Array.Sort(buffer, 0, len, default(LanguageDesignatorDisplayNameComparer));
				return set;
			}

			var res = new BList<LanguageDesignator>(10)
			{
				FALLBACK_LANG_DESIGNATOR
			};

			using var scans = new HeaderScan();
			ScanHeadersInner(BuiltInTranslationsDirPath, scans);
			AddDesignatorsToResult(scans, res);
			ScanHeadersInner(LocalTranslationsDirPath, scans);
			AddDesignatorsToResult(scans, res);

			return res;
		}

		private struct LanguageDesignatorDisplayNameComparer : IComparer<LanguageDesignator>
		{
			public int Compare(LanguageDesignator x, LanguageDesignator y)
			{
				return string.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCulture);
			}
		}

		/// <summary>
		/// Rebuilds both lists from scratch: the fallback first with Latin script, then built-in
		/// languages, then local ones; a language already present keeps its earlier place.
		/// </summary>
		private void UpdateKnownLanguages()
		{
			_knownLanguagesScripts.Clear();
			_knownLanguages.Clear();

			_knownLanguagesScripts.Add(FALLBACK_LANG_DESIGNATOR, Iso15924.Codes.Latn);
			_knownLanguages.Add(FALLBACK_LANG_DESIGNATOR);
			ResolveLanguagesAndPopulate(
				_builtInLanguages,
				_knownLanguagesScripts,
				_knownLanguages
			);
			ResolveLanguagesAndPopulate(
				_mostRecentlyKnownLocalLanguages,
				_knownLanguagesScripts,
				_knownLanguages
			);
		}

		/// <summary>
		/// Records each language once with its script, taken from the designator or Latin when it
		/// carries none. The dictionary's TryAdd doubles as the duplicate check, so a designator
		/// listed twice is appended once.
		/// </summary>
		internal static void ResolveLanguagesAndPopulate(
			global::Bounce.ManagedCollections.BList<LanguageDesignator> langs,
			global::System.Collections.Generic.Dictionary<LanguageDesignator, Iso15924.Codes> knownScripts,
			global::Bounce.ManagedCollections.BList<LanguageDesignator> knownLanguages
		)
		{
			var designatorsBuffer = langs.GetBufferUnsafe(out var designatorsLen);
			for (int designatorsInd = 0; designatorsInd < designatorsLen; ++designatorsInd)
			{
				var lang = designatorsBuffer[designatorsInd];
				var langScript = lang.TryGetIsoScriptCode(out var designatorScript)
					? designatorScript
					: Iso15924.Codes.Latn;
				if (knownScripts.TryAdd(lang, langScript))
				{
					knownLanguages.Add(lang);
				}
			}
		}

		private static void OnWatcherError(object sender, ErrorEventArgs e)
		{
			Debug.LogWarning("LanguageManager file-watcher error:" + e.GetException());
		}

		/// <summary>
		/// A change only flags a rescan, which runs from Update, so several events before then lead
		/// to one scan.
		/// </summary>
		public void OnWatchedFileChange(string fileName, WatcherChangeTypes changeType)
		{
			Debug.Log($"file-change[{changeType}] '{fileName}'");
			_rescanHeaders = true;
		}

		public void OnFileWatchError(string path, FileWatchManager.Mode mode, ErrorEventArgs e)
		{
			Debug.LogWarning("Symbiote file-watcher error:" + e.GetException());
		}

		/// <summary>
		/// Worker entry point, also called directly during setup. Takes the scan from _nextScan,
		/// fills it, and publishes it to _finishedScan unless the manager was destroyed meanwhile,
		/// in which case it frees the scan. The new Infos are copied to PreviousInfos so the next
		/// scan compares against them.
		/// </summary>
		private void ScanHeaders(object args)
		{
			var path = (string) args;

			var scan = Interlocked.Exchange(ref _nextScan, null);

			ScanHeadersInner(path, scan);

			if (_disposed)
			{
				scan.Dispose();
				return;
			}

			{ // shift things down
				scan.PreviousInfos.Clear();
				scan.PreviousInfos.AddRange(scan.Infos);
			}

			_finishedScan = scan;
		}

		/// <summary>
		/// Lists all matching files in the folder and its subfolders, sorted by path, and rebuilds
		/// Infos and Languages. A file whose path and write time match a previous info reuses it
		/// without rereading; others are read and their headers parsed, and files whose headers
		/// fail to parse are left out.
		/// </summary>
		private static void ScanHeadersInner(
			string translationFilePath,
			global::JalreLor.LanguageManager.HeaderScan scan
		)
		{
			// Tracks languages already added to Languages; freed when the method returns.
			using var uniqueLanguages = new Unity.Collections.NativeParallelHashSet<LanguageDesignator>(10, Unity.Collections.Allocator.Persistent);
			var errors = new BList<TranslationFileParser.ParseError>(10);

			var translationHeaderPaths = Directory.GetFiles(
				translationFilePath,
				TRANSLATION_FILE_PATTERN,
				SearchOption.AllDirectories
			);
			var newLanguageDesignators = scan.Languages;
			newLanguageDesignators.Clear();
			var newInfos = scan.Infos;
			newInfos.Clear();
			var oldInfos = scan.PreviousInfos;
			var changes = scan.ChangedThings;
			changes.Clear();

			// Sorting keeps file order stable across scans, which the walk over PreviousInfos and
			// the load order in LoadLanguageDirectory rely on.
			Array.Sort(translationHeaderPaths);

			int iter = 0;
			int olds = oldInfos.Length;
			int news = translationHeaderPaths.Length;

			for (int i = 0; i < news; ++i)
			{
				var filePath = translationHeaderPaths[i];
				var timestamp = File.GetLastWriteTimeUtc(filePath);

				bool foundOld = false;
				for (; iter < olds; ++iter)
				{
					if (oldInfos[iter].Path == filePath)
					{
						foundOld = true;
						if (oldInfos[iter].LastWriteTimeUtc == timestamp)
						{
							var info = oldInfos[iter];
							newInfos.Add(info);
							var language = info.TranslationHeader.Language;
							if (uniqueLanguages.Add(language))
							{
								newLanguageDesignators.Add(language);
							}
						}
						else if (CreateFileInfo(filePath, timestamp, errors, out var newInfo))
						{
							newInfos.Add(newInfo);
							var language = newInfo.TranslationHeader.Language;
							changes.Add(language, i);
							if (uniqueLanguages.Add(language))
							{
								newLanguageDesignators.Add(language);
							}
						}
					}
					else
					{
						changes.Add(oldInfos[iter].TranslationHeader.Language, -1);
					}
				}

				if (foundOld)
				{
					continue;
				}
				if (CreateFileInfo(filePath, timestamp, errors, out var innerNewInfo))
				{
					newInfos.Add(innerNewInfo);
					var language = innerNewInfo.TranslationHeader.Language;
					changes.Add(language, i);
					if (uniqueLanguages.Add(language))
					{
						newLanguageDesignators.Add(language);
					}
				}
			}
		}

		/// <summary>
		/// Reads the whole file but parses only its header. Parse errors are logged and give false;
		/// any exception is logged as an error and also gives false.
		/// </summary>
		internal static bool CreateFileInfo(
			string filePath, global::System.DateTime dt,
			global::Bounce.ManagedCollections.BList<global::TranslationFileParser.ParseError> errors,
			out global::JalreLor.LanguageManager.TranslationFileInfo info
		)
		{
			try
			{
				errors.Clear();
				var client = File.ReadAllText(filePath);
				var header = TranslationFileParser.ParseFileHeader(client.AsSpan(), errors);
				if (errors.Length == 0)
				{
					info = new TranslationFileInfo(filePath, dt, header);
					return true;
				}

				var errorsBuffer = errors.GetBufferUnsafe(out var errorsLen);
				Debug.LogWarning($"Failed to parse '{filePath}'. {errorsLen} errors found");
				for (int i = 0; i < errorsLen; ++i)
				{
					Debug.Log($"{i}. " + errorsBuffer[i].Message);
				}

				info = null;
				return false;
			}
			catch (Exception e)
			{
				Debug.LogError("File parse exception: " + e);
				info = null;
				return false;
			}
		}


		/// <summary>
		/// Appends each header language not already in res; Contains searches the list linearly for
		/// each file.
		/// </summary>
		private static void AddDesignatorsToResult(
			global::JalreLor.LanguageManager.HeaderScan scan,
			global::Bounce.ManagedCollections.BList<LanguageDesignator> res
		)
		{
			var infos = scan.Infos;
			var buffer = infos.GetBufferUnsafe(out var len);
			for (int i = 0; i < len; ++i)
			{
				var info = buffer[i];
				if (!res.Contains(info.TranslationHeader.Language))
				{
					res.Add(info.TranslationHeader.Language);
				}
			}
		}
	}
}
