/*
 * Drives the two watch managers against real temporary folders: each test registers an observer,
 * changes files on disk, and waits for the matching report. FileWatchManager reports arrive
 * without any frames being run, so the test just waits on the observer's queue with timeouts.
 * DirectoryWatchManager sits under a SingletonHub and acts only as player-loop frames run, so its
 * test pumps frames while it polls.
 */
using System.Collections.Concurrent;
using System.IO;
using Bounce.Singletons;
using Lansarex.FileSystem.DirectoryWatching;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;

namespace Tests.Bounce006
{
    public class FileWatchTests
    {
        class Observer : FileWatchManager.IChangeObserver
        {
            /// <summary>
            /// BlockingCollection lets a test wait on a report with a timeout instead of spinning.
            /// </summary>
            public readonly BlockingCollection<(string, WatcherChangeTypes)> Seen = new();
            public void OnWatchedFileChange(string fileName, WatcherChangeTypes changeType) => Seen.Add((fileName, changeType));
            public void OnFileWatchError(string path, FileWatchManager.Mode mode, ErrorEventArgs e) { }
        }

        /// <summary>
        /// Each take waits up to 5000 ms and non-matching reports are discarded. The helper
        /// therefore returns false only after five seconds with no report at all, and may run
        /// longer while unrelated reports keep arriving.
        /// </summary>
        static bool SawWithin(Observer o, string path, WatcherChangeTypes type)
        {
            while (o.Seen.TryTake(out var e, 5000))
                if (e == (path, type)) return true;
            return false;
        }

        class RootObserver : DirectoryWatchManager.IChangeObserver
        {
            public readonly BlockingCollection<string> Seen = new();
            public void OnWatchedRootContainedChange(string rootPath) => Seen.Add(rootPath);
            /// <summary>
            /// Errors go into the same queue as text, so an error makes the final comparison fail
            /// with its message instead of timing out.
            /// </summary>
            public void OnFileWatchError(string rootPath, DirectoryWatchManager.WatchError e) => Seen.Add(e.ToString());
        }

        [Fact]
        public void TheDirectoryWatcherReportsAChangeUnderAWatchedFolder()
        {
            var dir = Directory.CreateTempSubdirectory("dwm").FullName;
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            // On a singleton hub, as a scene holds the program's managers.
            var hub = new GameObject("hub");
            hub.SetActive(false);
            // SingletonHub is added while the hub is inactive, so its Awake waits until
            // SetActive(true), when the manager already sits beneath it.
            hub.AddComponent<SingletonHub>();
            var manager = new GameObject("dwm").AddComponent<DirectoryWatchManager>();
            manager.transform.SetParent(hub.transform, false);
            hub.SetActive(true);
            var observer = new RootObserver();
            try
            {
                // The watch starts on the manager's next update.
                manager.WatchDirectory(dir, observer);
                PlayerLoop.RunFrame();
                File.WriteAllText(Path.Combine(dir, "sub", "new.txt"), "x");
                string seen = null;
                // Up to 300 frames with a 10 ms wait each, about three seconds in all; the watch
                // was started on the frame run before the file was written.
                for (var frame = 0; frame < 300 && seen == null; frame++)
                {
                    PlayerLoop.RunFrame();
                    observer.Seen.TryTake(out seen, 10);
                }
                // The reported root may carry a trailing separator, so it is trimmed before being
                // compared with the temp path.
                Assert.Equal(dir, seen?.TrimEnd(Path.DirectorySeparatorChar));
            }
            finally
            {
                // Destroying the hub also destroys the manager beneath it.
                Object.DestroyImmediate(hub);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void WatcherSeesFileChangesInTempFolder()
        {
            var dir = Directory.CreateTempSubdirectory("fwm").FullName;
            var watched = Path.Combine(dir, "watched.txt");
            File.WriteAllText(watched, "a");
            var manager = new GameObject("fwm").AddComponent<FileWatchManager>();
            var dirObs = new Observer();
            var fileObs = new Observer();
            try
            {
                Assert.False(manager.TryWatchFile(dirObs, Path.Combine(dir, "missing")));
                // Watching the folder itself reports files created and deleted inside it.
                Assert.True(manager.TryWatchFile(dirObs, dir));
                Assert.True(manager.TryWatchFile(fileObs, watched));

                var added = Path.Combine(dir, "new.txt");
                File.WriteAllText(added, "x");
                Assert.True(SawWithin(dirObs, added, WatcherChangeTypes.Created));
                File.Delete(added);
                Assert.True(SawWithin(dirObs, added, WatcherChangeTypes.Deleted));

                File.AppendAllText(watched, "b");
                Assert.True(SawWithin(fileObs, watched, WatcherChangeTypes.Changed));

                manager.StopWatchingFile(fileObs, watched);
                File.AppendAllText(watched, "c");
                // After stopping, an append must produce no report within one second.
                Assert.False(fileObs.Seen.TryTake(out _, 1000));
            }
            finally
            {
                manager.StopWatchingFile(dirObs, dir);
                Directory.Delete(dir, true);
            }
        }
    }
}
