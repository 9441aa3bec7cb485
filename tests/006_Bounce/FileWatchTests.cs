using System.Collections.Concurrent;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Bounce006
{
    public class FileWatchTests
    {
        class Observer : FileWatchManager.IChangeObserver
        {
            public readonly BlockingCollection<(string, WatcherChangeTypes)> Seen = new();
            public void OnWatchedFileChange(string fileName, WatcherChangeTypes changeType) => Seen.Add((fileName, changeType));
            public void OnFileWatchError(string path, FileWatchManager.Mode mode, ErrorEventArgs e) { }
        }

        static bool SawWithin(Observer o, string path, WatcherChangeTypes type)
        {
            while (o.Seen.TryTake(out var e, 5000))
                if (e == (path, type)) return true;
            return false;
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
