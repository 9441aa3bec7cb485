using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using Bounce.Unmanaged;
using JalreLor;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.JalreLor
{
    /// <summary>
    /// The language manager keeps its language and texts in statics and reads the run's data folders,
    /// so its tests run one at a time.
    /// </summary>
    [CollectionDefinition("JalreLor", DisableParallelization = true)]
    public class JalreLorCollection
    {
    }

    /// <summary>
    /// Translation files written into the built-in and local folders for one test, removed again at the
    /// end, with the manager (and file watcher) started the way the game starts its singletons.
    /// </summary>
    internal sealed class LanguageTestScope : IDisposable
    {
        private readonly List<string> _files = new List<string>();
        private readonly List<GameObject> _objects = new List<GameObject>();

        public LanguageManager Manager { get; private set; }

        public LanguageTestScope()
        {
            Directory.CreateDirectory(LanguageManager.BuiltInTranslationsDirPath);
            Directory.CreateDirectory(LanguageManager.LocalTranslationsDirPath);
        }

        public static LanguageDesignator Lang(string code)
        {
            Assert.True(LanguageDesignator.TryParse(code, out var designator));
            return designator;
        }

        public static NGuid NewId()
        {
            Assert.True(NGuid.TryGenerateNewGuid(out var id));
            return id;
        }

        public static string FileText(string language, params (NGuid id, string source, string translation)[] sections)
        {
            var text = new StringBuilder();
            text.Append("target: game\nlanguage: ").Append(language).Append("\nauthors: Tester\n");
            foreach (var (id, source, translation) in sections)
            {
                text.Append("\n------------------------------------------------------------\n\n");
                text.Append("id: ").Append(id.ToString()).Append("\npath: Test/").Append(source).Append("\n\n");
                text.Append("## source text: ").Append(source).Append('\n');
                text.Append("## translation: ").Append(translation).Append("\n\n");
            }
            return text.ToString();
        }

        public string WriteBuiltIn(string fileName, string text) => Write(LanguageManager.BuiltInTranslationsDirPath, fileName, text);

        public string WriteLocal(string fileName, string text) => Write(LanguageManager.LocalTranslationsDirPath, fileName, text);

        private string Write(string dir, string fileName, string text)
        {
            string path = Path.Combine(dir, fileName);
            File.WriteAllText(path, text);
            _files.Add(path);
            return path;
        }

        public void Track(string path) => _files.Add(path);

        public GameObject NewObject(string name)
        {
            var go = new GameObject(name);
            _objects.Add(go);
            return go;
        }

        /// <summary>
        /// Starts the manager (and the file watcher before it) as children of a SingletonHub, which
        /// registers and sets up every singleton when it wakes.
        /// </summary>
        public LanguageManager StartManager(bool withFileWatcher = false)
        {
            var hub = NewObject("Systems");
            hub.SetActive(false);
            if (withFileWatcher)
            {
                AddChild<FileWatchManager>(hub);
            }
            Manager = AddChild<LanguageManager>(hub);
            hub.AddComponent<SingletonHub>();
            hub.SetActive(true);
            return Manager;
        }

        private static T AddChild<T>(GameObject hub) where T : Component
        {
            var child = new GameObject(typeof(T).Name);
            child.transform.SetParent(hub.transform);
            return child.AddComponent<T>();
        }

        /// <summary>
        /// Runs frames until the condition holds: the local folder is scanned on a worker thread and
        /// picked up by the manager's Update.
        /// </summary>
        public static void RunFramesUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "condition not met in time");
                PlayerLoop.RunFrame();
                Thread.Sleep(5);
            }
        }

        public static bool Knows(LanguageDesignator language) => LanguageManager.GetLanguages().Contains(language);

        public void Dispose()
        {
            foreach (var path in _files)
            {
                File.Delete(path);
            }
            // Back to en-US, reloaded without the removed files, for the next test.
            LanguageManager.RequestSwitchLanguage(LanguageManager.FALLBACK_LANG_DESIGNATOR);
            Manager?.RequestOverrideLanguage(null);
            foreach (var go in _objects)
            {
                Object.DestroyImmediate(go);
            }
        }
    }
}
