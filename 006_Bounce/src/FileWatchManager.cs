/*
 * Keeps one watcher per watched path and passes file-system change notifications on to every
 * observer registered for that path. A single file is watched through its parent directory,
 * filtered to the file's name, and each raw event is forwarded with the watched path. A directory
 * is watched recursively, but its events only trigger a full rescan. That rescan's last-write
 * times are diffed against the previous scan, so observers get a separate Created, Changed or
 * Deleted call per file. A watcher is disposed when its last observer unregisters or when the
 * singleton is destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bounce.Singletons;

public class FileWatchManager : SimpleSingletonBehaviour<FileWatchManager> {
  public enum Mode {
    File,
    Directory,
  }

  public interface IChangeObserver {
    void OnWatchedFileChange(string fileName, WatcherChangeTypes changeType);
    void OnFileWatchError(string path, Mode mode, ErrorEventArgs e);
  }

  private class FileWatcher {
    private readonly string _path;
    private readonly Mode _mode;

    private FileSystemWatcher _systemWatcher;
    private readonly HashSet<IChangeObserver> _observers = new();

    /// <summary>
    /// Two scan dictionaries are swapped on each change so the previous snapshot is kept without
    /// allocating; both are guarded by _scanLock.
    /// </summary>
    private Dictionary<string, Info> _prevScan = new();
    private Dictionary<string, Info> _currScan = new();
    private readonly object _scanLock = new();

    public FileWatcher(string path, IChangeObserver observer, Mode mode) {
      _path = path;
      _mode = mode;

      var dir = mode == Mode.Directory ? path : Path.GetDirectoryName(path);
      _systemWatcher = new FileSystemWatcher(dir) {
        NotifyFilter = WATCH_FILTER,
      };
      _systemWatcher.Changed += OnChange;
      _systemWatcher.Created += OnChange;
      _systemWatcher.Deleted += OnChange;
      _systemWatcher.Renamed += OnChange;
      _systemWatcher.Error += OnWatcherError;
      
      _systemWatcher.IncludeSubdirectories = mode == Mode.Directory;

      // Only directory mode takes an initial scan, so the first event has a baseline to diff
      // against; an exception from this scan escapes the constructor.
      if (mode == Mode.File) {
        _systemWatcher.Filter = Path.GetFileName(path);
      }
      else {
        Scan(path, _currScan);
      }

      // Raising is switched on only after the filter and baseline are in place.
      _systemWatcher.EnableRaisingEvents = true;
      Register(observer);
    }

    public void Register(IChangeObserver changeObserver) {
      lock (_observers) {
        _observers.Add(changeObserver);
      }
    }

    /// <summary>
    /// returns whether there are no more observers
    /// </summary>
    public bool Unregister(IChangeObserver changeObserver) {
      bool empty;
      lock (_observers) {
        _observers.Remove(changeObserver);
        empty = _observers.Count == 0;
      }

      // Disposal happens outside the lock; a true result tells the manager to drop this watcher.
      if (empty) {
        Stop();
        return true;
      }

      return false;
    }

    public void Stop() {
      lock (_observers) {
        _observers.Clear();
      }
      if (_systemWatcher != null) {
        _systemWatcher.Dispose();
        _systemWatcher = null;
      }
    }

    private void OnChange(object sender, FileSystemEventArgs e) {
      // FileSystemWatcher raises its events on thread-pool threads, so observers are copied under
      // the lock and then called without holding it.
      var observers = SnapshotObservers();
      if (_mode == Mode.File) {
        foreach (var obs in observers) {
          obs.OnWatchedFileChange(_path, e.ChangeType);
        }
      }
      else {
        // directory mode
        lock (_scanLock) {
          // The last full scan becomes _prevScan and the old previous dictionary is reused for the
          // new scan; the lock keeps overlapping events from diffing at the same time.
          Swap(ref _prevScan, ref _currScan);
          _currScan.Clear();

          // If the rescan throws, swapping back makes the last complete scan _currScan again for
          // the next diff; the partial results sit in _prevScan until they are cleared next time.
          try {
            Scan(_path, _currScan);
          }
          catch (Exception) {
            // cant access directory, probably removed, oh well
            Swap(ref _prevScan, ref _currScan);
            return;
          }

          // Each path found in both scans is removed from _prevScan, so whatever remains
          // afterwards has disappeared. E.g. prev {a:t1, b:t1}, curr {a:t2, c:t1}: a Changed, c
          // Created, b Deleted.
          foreach (var (path, info) in _currScan) {
            if (_prevScan.TryGetValue(path, out var prevInfo)) {
              if (!info.Equals(prevInfo)) {
                foreach (var obs in observers) {
                  obs.OnWatchedFileChange(path, WatcherChangeTypes.Changed);
                }
              }
              _prevScan.Remove(path);
            }
            else {
              // added
              foreach (var obs in observers) {
                obs.OnWatchedFileChange(path, WatcherChangeTypes.Created);
              }
            }
          }

          // all files left in the prev were deleted
          foreach (var (at, _) in _prevScan) {
            foreach (var obs in observers) {
              obs.OnWatchedFileChange(at, WatcherChangeTypes.Deleted);
            }
          }
        }
      }
    }

    /// <summary>
    /// Only the UTC last-write time is compared, so a change that leaves that time the same is not
    /// reported.
    /// </summary>
    private readonly struct Info : IEquatable<Info> {
      private readonly DateTime _lastWriteTime;

      public Info(DateTime lastWriteTime) {
        _lastWriteTime = lastWriteTime;
      }

      public bool Equals(Info other) => other._lastWriteTime == _lastWriteTime;
    }

    /// <summary>
    /// Recurses depth-first, skipping any file or directory whose name starts with a dot, and keys
    /// files by their full enumerated path; a missing directory adds nothing.
    /// </summary>
    private static void Scan(string path, Dictionary<string, Info> scanned) {
      if (Directory.Exists(path)) {
        foreach (var subDir in Directory.EnumerateDirectories(path)) {
          // starts with a dot, skip
          if (Path.GetFileName(subDir)[0] == '.') continue;
          Scan(subDir, scanned);
        }

        foreach (var file in Directory.EnumerateFiles(path)) {
          // starts with a dot, skip
          if (Path.GetFileName(file)[0] == '.') continue;
          try {
            scanned[file] = new Info(File.GetLastWriteTimeUtc(file));
          }
          catch {
            // gone or weird permissions, skip
          }
        }
      }
    }

    private void OnWatcherError(object sender, ErrorEventArgs e) {
      foreach (var observer in SnapshotObservers()) {
        observer.OnFileWatchError(_path, _mode, e);
      }
    }

    private List<IChangeObserver> SnapshotObservers() {
      lock (_observers) {
        return new List<IChangeObserver>(_observers);
      }
    }

    private static void Swap<T>(ref T a, ref T b) {
      var tmp = a;
      a = b;
      b = tmp;
    }
  }

  /// <summary>
  /// Shared by every watcher: name, size, last-write and creation-time changes.
  /// </summary>
  private const NotifyFilters WATCH_FILTER = NotifyFilters.FileName 
                                                   | NotifyFilters.DirectoryName 
                                                   | NotifyFilters.Size 
                                                   | NotifyFilters.LastWrite 
                                                   | NotifyFilters.CreationTime;

  /// <summary>
  /// Keyed by the path string exactly as passed in, so two spellings of one location get separate
  /// watchers.
  /// </summary>
  private readonly Dictionary<string, FileWatcher> _fileWatchers = new();

  protected override void OnInstanceDestroy() {
    foreach (var (_, watcher) in _fileWatchers) {
      watcher.Stop();
    }
    _fileWatchers.Clear();
  }

  /// <summary>
  /// True when the path already has a watcher (only the observer is added) or a new one starts.
  /// False when the path is neither a directory nor a file, or creating the watcher throws.
  /// </summary>
  public bool TryWatchFile(IChangeObserver observer, string path) {
    if (_fileWatchers.TryGetValue(path, out var watcher)) {
      watcher.Register(observer);
      return true;
    }

    try {
      if (Directory.Exists(path)) {
        _fileWatchers[path] = new FileWatcher(path, observer, Mode.Directory);
        return true;
      } 
      else if (File.Exists(path)) {
        _fileWatchers[path] = new FileWatcher(path, observer, Mode.File);
        return true;
      }

      // File under, prob invalid path
      return false;
    }
    catch (Exception) {
      return false;
    }
  }

  public void StopWatchingFile(IChangeObserver observer, string filePath) {
    if (_fileWatchers.TryGetValue(filePath, out var watcher)) {
      if (watcher.Unregister(observer)) {
        // no more observers
        _fileWatchers.Remove(filePath);
      }
    }
  }
}
