using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Bounce;
using Bounce.IO;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using Bounce.Unmanaged;
using Bounce.UnsafeViews;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace Lansarex.FileSystem.DirectoryWatching
{
	/// <summary>
	///     Simple portable API for watching the change status of an arbitrary
	///     number of directories.
	/// </summary>
	[BurstCompile]
	public partial class DirectoryWatchManager : SimpleSingletonBehaviour<DirectoryWatchManager>
	{
		/// <summary>
		///     An observer interface used to query change status on watched directories.
		/// </summary>
		public interface IChangeObserver
		{
			/// <summary>
			///     Called when a file-system change is detected on a watched root.
			/// </summary>
			/// <param name="rootPath">Fully qualified path to the root that
			/// had a change detected. This path is NOT guaranteed to be the
			/// path the user passed to <see cref="WatchDirectory"/>, meaning
			/// it may have missing escape codes, or the outer-most path that
			/// was watched and contained the subpath the user passed to
			/// <see cref="WatchDirectory"/>.</param>
			void OnWatchedRootContainedChange(string rootPath);

			/// <summary>
			///     Called when an error was encountered while trying to watch
			///     a directory.
			/// </summary>
			/// <param name="rootPath">Fully qualified path to the root
			/// that was requested inside of <see cref="WatchDirectory"/>
			/// when the error occurred.</param>
			/// <param name="e">Reason for failure.</param>
			void OnFileWatchError(string rootPath, WatchError e);
		}
		
		
		/// <summary>
		///     This contains the platform-specific watch implementation. The
		///     implementations are not threadsafe and can only be accessed from
		///     the main thread.
		/// </summary>
		private abstract class WatchImpl
		{
			public abstract void WatchDirectory(string path, IChangeObserver changeObserver);
			public abstract void StopWatchingDirectory(
				string rootPath, IChangeObserver changeObserver);
			public abstract void DoUpdate();
			public abstract void StartShutdown();
			public abstract bool GetHasShutDown();
		}


		// ReSharper disable UnassignedGetOnlyAutoProperty MemberCanBePrivate.Local UnusedMember.Local UnassignedField.Local ConvertToAutoProperty
#pragma warning disable CS0169, CS0649
#pragma warning restore CS0169, CS0649

		
		/// <summary>
		///     The standard fallback implementation that is available on all
		///     platforms. This implementation uses the .NET <see cref="FileSystemWatcher"/>
		///     class which is known to be fragile, so use of the Windows implementation
		///     is recommended where possible.
		/// </summary>
		private class FallbackImplementation : WatchImpl
		{
			/// <summary>
			///     Watches a single directory and all its' subdirectories.
			/// </summary>
			private sealed class FileWatcher
			{
				private const NotifyFilters WATCH_FILTER = NotifyFilters.FileName |
				                                           NotifyFilters.DirectoryName |
				                                           NotifyFilters.Size |
				                                           NotifyFilters.LastWrite |
				                                           NotifyFilters.CreationTime;


				public readonly string Path;

				private FileSystemWatcher _systemWatcher;

				private readonly BList<IChangeObserver> _observers =
						new BList<IChangeObserver>(10);

				private readonly ConcurrentQueue<WatchError> _changeQueue =
						new ConcurrentQueue<WatchError>();


				public FileWatcher(string path, IChangeObserver observer)
				{
					Path = path;
					_systemWatcher = new FileSystemWatcher(path)
					{
							NotifyFilter = WATCH_FILTER
					};
					
					_systemWatcher.Changed += OnChange;
					_systemWatcher.Created += OnChange;
					_systemWatcher.Deleted += OnChange;
					_systemWatcher.Renamed += OnChange;
					_systemWatcher.Error += OnWatcherError;
					
					_systemWatcher.IncludeSubdirectories = true;
					_systemWatcher.EnableRaisingEvents = true;
					
					Register(observer);
				}


				public void MainThreadUpdate()
				{
					var observers = _observers.GetBufferUnsafe(out var oCount);

					bool hasSentChange = false;
					
					while (_changeQueue.TryDequeue(out var error))
					{
						if (error == WatchError.Success)
						{
							// Only send change once for each watcher per frame,
							// since we don't care the full details.
							if (!hasSentChange)
							{
								Debug.Log($"Reporting change in '{Path}'");
								
								hasSentChange = true;
								
								for (int i = 0; i < oCount; i++)
								{
									observers[i].OnWatchedRootContainedChange(Path);
								}
							}
						}
						else
						{
							for (int i = 0; i < oCount; i++)
							{
								Debug.LogWarning($"Reporting watch error for '{Path}'");
								observers[i].OnFileWatchError(Path, error);
							}
						}
					}
				}


				public void Register(IChangeObserver changeObserver)
				{
					_observers.Add(changeObserver); 
				}


				/// <summary>
				/// Unregisters the observer.
				/// </summary>
				/// <returns> True if this was the last observer, so the watch
				/// was stopped. </returns>
				public bool Unregister(IChangeObserver changeObserver)
				{
					int i = _observers.IndexOf(changeObserver);
					if (i != -1)
					{
						_observers.RemoveAtSwapBack(i);
					}

					if (_observers.IsEmpty)
					{
						Stop();
						return true;
					}
					
					return false;
				}


				public void Stop()
				{
					_observers.Clear();
					if (_systemWatcher != null)
					{
						_systemWatcher.Dispose();
						_systemWatcher = null;
					}
				}


				private void OnChange(object sender, FileSystemEventArgs e)
				{
					_changeQueue.Enqueue(WatchError.Success);
				}


				private void OnWatcherError(object sender, ErrorEventArgs eArgs)
				{
					var ex = eArgs.GetException();
					if (ex.GetType() == typeof(InternalBufferOverflowException))
					{
						// A change was dropped, but that's fine because we'll
						// mark somethign as changed anyway.
						_changeQueue.Enqueue(WatchError.Success);
					}
					else
					{
						Debug.LogException(ex);
						_changeQueue.Enqueue(WatchError.UnspecifiedError);
					}
				}
			}


			private readonly BList<PendingWatch> _pendingWatches =
					new BList<PendingWatch>(10);

			private readonly Dictionary<string, int> _watcherLookup =
					new Dictionary<string, int>();
			
			private readonly BList<FileWatcher> _watchers = 
					new BList<FileWatcher>(10);

			private bool _hasShutDown;


			public override void StartShutdown()
			{
				_hasShutDown = true;
				
				var watchers = _watchers.GetBufferUnsafe(out var count);
				for (int i = 0; i < count; i++)
				{
					watchers[i].Stop();
				}

				_watcherLookup.Clear();
				_watchers.Clear();

				_pendingWatches.Clear();
			}


			public override void WatchDirectory(string path, IChangeObserver changeObserver)
			{
				Debug.Log("Requested directory watch on '" + path + "'");
				_pendingWatches.Add(new PendingWatch(path, changeObserver));
			}


			public override void StopWatchingDirectory(
				string rootPath, IChangeObserver changeObserver)
			{
				// Stop the observer on the existing watchers.
				if (_watcherLookup.TryGetValue(rootPath, out int index))
				{
					var watcher = _watchers[index];
					if (watcher.Unregister(changeObserver))
					{
						_watcherLookup.Remove(rootPath);
						_watchers.RemoveAtSwapBack(index);
						if (index != _watchers.Length)
						{
							// An element was swapped back, so update its index.
							_watcherLookup[_watchers[index].Path] = index;
						}
					}
				}
				
				// Remove the observer from the pending elements.
				{
					var pendings = _pendingWatches.GetBufferUnsafe(out var count);
					for (int i = count - 1; i >= 0; i--)
					{
						var pending = pendings[i];
						if (pending.Path == rootPath && pending.ChangeObserver == changeObserver)
						{
							_pendingWatches.RemoveAtSwapBack(i);
						}
					}
				}
			}


			public override void DoUpdate()
			{
				if (_hasShutDown) return;

				var pendings = _pendingWatches.GetBufferUnsafe(out var pCount);
				// Find pendings that are the same exact path and launch
				// them on the same chain.
				for (int p = 0; p < pCount; p++)
				{
					var pending = pendings[p];
					var observer = pending.ChangeObserver;

					if (!TryProcessRootPath(
							pending.Path, out string rootPath, out WatchError resCode))
					{
						Debug.LogWarning($"Couldn't start watching " +
						                 $"'{pending.Path}': {resCode}");
						
						observer.OnFileWatchError(rootPath, resCode);
						
						continue;
					}

					if (_watcherLookup.TryGetValue(rootPath, out int index))
					{
						// Watch already existed from a different call,
						// so register this observer on it.
						var watcher = _watchers[index];
						watcher.Register(observer);
					}
					else
					{
						// New watcher, so register this observer on it.
						_watchers.Add(new FileWatcher(rootPath, observer), out index);
						_watcherLookup[rootPath] = index;
					}
				}

				_pendingWatches.Clear();

				var watchers = _watchers.GetBufferUnsafe(out var wCount);
				for (int i = 0; i < wCount; i++)
				{
					watchers[i].MainThreadUpdate();
				}
			}


			public override bool GetHasShutDown() => _hasShutDown;
		}
		
		
		/// <summary>
		/// OS-specific implementation that uses direct APIs for watching
		/// directories.
		/// </summary>
		[BurstCompile]
		private partial class WindowsImplementation : WatchImpl
		{
			[StructLayout(LayoutKind.Explicit, Size = 16)]
			private readonly struct RootPath
			{
				/// <summary>
				/// These are *ALWAYS* null terminated (not through Length!). Note
				/// that the size of char* is platform-dependent!
				/// </summary>
				[FieldOffset(0)]
				private readonly unsafe char* _charsPtr;

				[FieldOffset(8)]
				public readonly int Length;


				[FieldOffset(12)]
				public readonly int RootIndex;

				public unsafe bool IsCreated => (nint)_charsPtr != 0;

				public unsafe RootPath(string processedAndValidatedPath, int rootIndex)
				{
					Length = processedAndValidatedPath.Length;
					RootIndex = rootIndex;
					fixed (char* charsPtr = processedAndValidatedPath)
					{
						BDebug.Assert(charsPtr[Length] == '\0', "Was not null terminated");
						int allocSize = (Length + 1) * sizeof(char);
						_charsPtr = (char*) UnsafeUtility.Malloc(allocSize, 4, Allocator.Persistent);
						UnsafeUtility.MemCpy(_charsPtr, charsPtr, allocSize);
					}
				}

				public unsafe char* GetPathPtr() => _charsPtr;

				public override unsafe string ToString() => new string(_charsPtr, 0, Length);
			}


			private const string LOG_HEADER =
					nameof(DirectoryWatchManager) + "." + nameof(WindowsImplementation) + ": ";
			private const byte MAX_ROOTS = 128;
			private const int BUFFER_SIZE = 65536;
			
			
			enum State
			{
				WaitingOnThreads,
				Active,
				ShuttingDown,
				HasShutDown
			}


			enum ProcessPathResult
			{
				SuccessNew,
				SuccessExisting,
				Failure
			}


			enum DirChange
			{
				NoChange = 0,
				SomeChange = 1,
				PermanentlyDead = 2 
			}


			enum EnqueueApcResult
			{
				Success,
				ThreadShuttingDown,
				UnknownQueueApcError
			}


			enum TryWatchResult
			{
				Success,
				FailedToAcquireDirectory,
				InvalidSizeForNetworkDir,
				InvalidBufferAlignment,
				GeneralReadDirectoryChangesWFailure
			}


			private State _currentState;

			private readonly Thread _watcherThread;

			private UnsafeView<SharedSystemState> _sharedState;
			
			private readonly BList<PendingWatch> _pendingWatches =
					new BList<PendingWatch>(10);

			private readonly BList<BList<IChangeObserver>> _watchers = 
					new BList<BList<IChangeObserver>>(10);

			private readonly Dictionary<string, int> _rootPathsLookup =
					new Dictionary<string, int>();

			private readonly BList<RootPath> _rootPaths = new BList<RootPath>(10);

			private readonly BList<string> _rootPathsAsStrings = 
					new BList<string>(10);

			private NativeList<int> _tempChangedIndices;


			public WindowsImplementation()
			{
				_currentState = State.WaitingOnThreads;
				_sharedState = SharedSystemState.Create();
				
				_watcherThread = new Thread(WatcherThreadExecute)
				{
						Name = $"{nameof(DirectoryWatchManager)} - Watcher thread"
				};

				_watcherThread.Start(new WatcherThreadArgs
				{
					SharedSysState = _sharedState
				});

				_tempChangedIndices = new NativeList<int>(16, Allocator.Persistent);
				
				Log($"Main thread id is {WindowsInternals.GetCurrentThreadId()}");
			}


			public override unsafe void StartShutdown()
			{
				switch (_currentState)
				{
					case State.WaitingOnThreads:
					{
						_pendingWatches.Clear();

						ref var sys = ref _sharedState.Value;
						sys.IsShuttingDown = true;
						Interlocked.MemoryBarrier();
						if (sys.WatcherThreadIdAsInt != default)
						{
							// The watcher thread may already sleep, so wake it as an active one.
							DoUpdate();
							goto case State.Active;
						}

						// The watcher thread sees the shutdown before it first sleeps.
						NativeHelpers.MaybeDisposeAndSetDefault(ref _tempChangedIndices);
						_currentState = State.ShuttingDown;
						break;
					}
					case State.Active:
					{
						_currentState = State.ShuttingDown;
						
						NativeHelpers.MaybeDisposeAndSetDefault(ref _tempChangedIndices);

						Log("Shutdown started");

						ref var sys = ref _sharedState.Value;
						sys.IsShuttingDown = true;
						
						int errCode;
						var sendResult = TryEnqueueApcToWatcher(
								ref _sharedState.Value, APC_OnStartShutdown, 
								(IntPtr)_sharedState.GetUnsafePtr(), out errCode);
						
						switch (sendResult)
						{
							case EnqueueApcResult.Success: break;
							case EnqueueApcResult.ThreadShuttingDown:
							case EnqueueApcResult.UnknownQueueApcError:
							{
								LogError(
										$"error sending shutdown message to watcher thread. errCode:{errCode}");
								break;
							}
							default:
								Debug.LogException(new ArgumentOutOfRangeException());
								break;
						}
						
						WindowsInternals.CloseHandle(sys.WatcherThreadHandle);
						break;
					}
					case State.ShuttingDown:
					case State.HasShutDown:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}


			public override bool GetHasShutDown() => _currentState == State.HasShutDown;


			public override unsafe void DoUpdate()
			{
				switch (_currentState)
				{
					case State.WaitingOnThreads:
					{
						ref var sys = ref _sharedState.Value;
						if (sys.WatcherThreadIdAsInt == default)
						{
	 						// Need to wait for watcher thread to become ready.
	 						break;
						}
						
						sys.WatcherThreadHandle = 
								WindowsInternals.OpenThread(
										(uint)WindowsInternals.THREAD_PERMISSION.
										             THREAD_SET_CONTEXT, 
										(WindowsInternals.BOOL)false, (uint)sys.WatcherThreadIdAsInt);

						_currentState = State.Active;
						break;
					}
					case State.Active:
					{
						DispatchPendingWatches();
						
						FetchAndDeliverChangeNotifications();

						break;
					}
					case State.ShuttingDown:
					{
						if (_watcherThread.IsAlive)
						{
							// Wait.
							break;
						}
						
						Log("Has shut down");

						_sharedState = default;
						_currentState = State.HasShutDown;
						break;
					}
					case State.HasShutDown:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}


			private void FetchAndDeliverChangeNotifications()
			{
				_tempChangedIndices.Clear();
				new CollectChangesJob(_sharedState.Value.RootChangeIndicator,
				                             _tempChangedIndices,
				                             _rootPathsAsStrings.Length).Run();

				int changedCount = _tempChangedIndices.Length;
				for (int i = 0; i < changedCount; i++)
				{
					int rootIndex = _tempChangedIndices[i];
					string rootPath = _rootPathsAsStrings[rootIndex];
					Log($"Detected changed for: {rootPath}");
					var observers = _watchers[rootIndex]
					                .GetBufferUnsafe(out var observersCount);
					
					for (int j = 0; j < observersCount; j++)
					{
						try
						{
							var observer = observers[j];
							Log($"Delivering change to: {observer}");
							observer.OnWatchedRootContainedChange(rootPath);
						}
						catch (Exception e)
						{
							Debug.LogException(e);
							continue;
						}
					}
				}
			}


			private unsafe void DispatchPendingWatches()
			{
				var pendingWatches = _pendingWatches.GetBufferUnsafe(out int count);
				// Find pendings that are the same exact path and launch
				// them on the same chain.
				for (int i = 0; i < count; i++)
				{
					var pending = pendingWatches[i];
					
					// Process subscription.
					var processPathResult = TryProcessRootPath(
							pending.Path, out RootPath rootPath, out WatchError resCode);
					
					switch (processPathResult)
					{
						case ProcessPathResult.SuccessExisting:
						{
							int rootPathIndex = rootPath.RootIndex;
							var observers = _watchers[rootPathIndex];
							if (observers.Contains(pending.ChangeObserver))
							{
								// Shouldn't request this twice.
								pending.ChangeObserver.OnFileWatchError(
										pending.Path, WatchError.
										ObserverAlreadyRegisteredForThatPath);
								
								continue;
							}
							
							observers.Add(pending.ChangeObserver);
							break;
						}
						case ProcessPathResult.SuccessNew:
						{
							int rootPathIndex = rootPath.RootIndex;
							var observers = _watchers[rootPathIndex];
							if (observers.Contains(pending.ChangeObserver))
							{
								// Shouldn't request this twice.
								pending.ChangeObserver.OnFileWatchError(
										pending.Path, WatchError.
										ObserverAlreadyRegisteredForThatPath);
								
								continue;
							}
							
							var resultApcEnqueue = TryEnqueueApcToWatcher(
									ref _sharedState.Value, APC_OnStartWatchingDirectory, 
									(IntPtr)WatchJobData.Create(_sharedState, rootPath), 
									out int errCode);

							switch (resultApcEnqueue)
							{
								case EnqueueApcResult.Success:
								{
									observers.Add(pending.ChangeObserver);
									break;
								}
								case EnqueueApcResult.ThreadShuttingDown:
								{
									// Should retry on new thread.
									pending.ChangeObserver.OnFileWatchError(
											_rootPathsAsStrings[rootPath.RootIndex],
											WatchError.ThreadShuttingDown);
									break;
								}
								case EnqueueApcResult.UnknownQueueApcError:
								{
									LogError("Unknown QueueUserAPC error code: " + errCode);
									pending.ChangeObserver.OnFileWatchError(
											_rootPathsAsStrings[rootPath.RootIndex],
											WatchError.UnknownQueueApcError);
									break;
								}
								default:
									throw new ArgumentOutOfRangeException();
							}
							break;
						}
						case ProcessPathResult.Failure:
						{
							pending.ChangeObserver.OnFileWatchError(pending.Path, resCode);
							break;
						}
						default:
							throw new ArgumentOutOfRangeException();
					}
				}

				_pendingWatches.Clear();
			}


			public override void WatchDirectory(string path, IChangeObserver changeObserver)
			{
				_pendingWatches.Add(new PendingWatch(path, changeObserver));
			}

			public override void StopWatchingDirectory(
				string rootPath, IChangeObserver changeObserver)
			{
				Log("todo: stop watching dir");
			}


			private ProcessPathResult TryProcessRootPath(
					string srcPath, out RootPath rootPath, out WatchError resCode)
			{
				int prevRootsLen = _rootPaths.Length;

				if (!DirectoryWatchManager.TryProcessRootPath(srcPath, out string normedPath,
				                                              out resCode))
				{
					rootPath = default;
					return ProcessPathResult.Failure;
				}

				if (!IsPathLocal(normedPath))
				{
					rootPath = default;
	 				resCode = WatchError.DirectoryIsOnNonFixedDrive;
	 				return ProcessPathResult.Failure;
				}

				if (_rootPathsLookup.TryGetValue(normedPath, out int oldRootIndex))
				{
					rootPath = _rootPaths[oldRootIndex];
					resCode = WatchError.Success;
					return ProcessPathResult.SuccessExisting;
				}
				
				if (prevRootsLen == MAX_ROOTS)
				{
					rootPath = default;
					resCode = WatchError.TooManyActiveRoots;
					return ProcessPathResult.Failure;
				}
				
				rootPath = new RootPath(normedPath, prevRootsLen);
				_rootPathsAsStrings.Add(normedPath);
				_rootPaths.Add(rootPath);
				_rootPathsLookup[normedPath] = prevRootsLen;
				_watchers.Add(new BList<IChangeObserver>(10));
				
				resCode = WatchError.Success;
				return ProcessPathResult.SuccessNew;
			}


			private static bool IsPathLocal(string path)
			{
				string pathRoot;
				try
				{
					pathRoot = Path.GetPathRoot(path);
				}
				catch (Exception getPathRootException)
				{
					LogWarning($"failed to get path-root for '{path}'. " +
					         $"Exception: {getPathRootException}");
					return false;   
				}
				
				if (pathRoot.StartsWith("\\\\?\\"))
				{
					// Remove extended prefix.
					pathRoot =
							pathRoot.Substring("\\\\?\\".Length);
				}

				try
				{
					var driveInfo = new DriveInfo(pathRoot);

					if (driveInfo.DriveType != DriveType.Fixed)
					{
						return false;
					}
				}
				catch (Exception getDriveException)
				{
					LogWarning($"failed to get drive-info for '{pathRoot}'. " +
					         $"Exception: {getDriveException}");
					return false;
				}

				return true;
			}


			private static EnqueueApcResult TryEnqueueApcToWatcher(
					ref SharedSystemState sharedSystemState, WindowsInternals.PAPCFUNC apcFunc,
					IntPtr tpRef, out int errCode)
			{
				if (WindowsInternals.QueueUserAPC(
						apcFunc, sharedSystemState.WatcherThreadHandle, tpRef) != 0)
				{
					Log("QueueUserAPC succeeded");
					errCode = 0;
					return EnqueueApcResult.Success;
				}
				
				// Failed to assign APC.
				LogWarning("QueueUserAPC error");
				errCode = Marshal.GetLastWin32Error();
				return errCode == 31 ?
						       EnqueueApcResult.ThreadShuttingDown
						       : EnqueueApcResult.UnknownQueueApcError;
			}


			private class WatcherThreadArgs
			{
				public UnsafeView<SharedSystemState> SharedSysState;
			}


			private static unsafe void WatcherThreadExecute(object argsObj)
			{
				var args = (WatcherThreadArgs)argsObj;
				ref var sys = ref args.SharedSysState.Value;
				
				Interlocked.MemoryBarrier();
				int currentThreadIdAsInt = (int)WindowsInternals.GetCurrentThreadId();
				if (Interlocked.CompareExchange(
						ref sys.WatcherThreadIdAsInt, currentThreadIdAsInt, 0) != 0)
				{
					LogError("DOUBLE WATCHER THREAD");
					return;
				}
				
				Log(
						$"{nameof(WatcherThreadExecute)} thread id is {currentThreadIdAsInt}");

				while (!sys.IsShuttingDown || sys.WatcherThreadActiveWatchCount != 0)
				{
					Log($"{nameof(WatcherThreadExecute)} heading back to sleep. " +
					           $"{nameof(sys.IsShuttingDown)}={sys.IsShuttingDown} " +
					           $"ActiveWatchCount=" +
					           $"{sys.WatcherThreadActiveWatchCount}");
					WindowsInternals.SleepEx(
							uint.MaxValue, 
							(WindowsInternals.BOOL)true);
				}
				
				Log("Returning from WatcherThreadExecute");
			}


			private static unsafe void APC_OnStartShutdown(IntPtr sharedStatePtr)
			{
				Log($"{nameof(APC_OnStartShutdown)}" +
				                       $" thread id is {WindowsInternals.GetCurrentThreadId()}");
                
				var sys = UnsafeView<SharedSystemState>.UnsafeCreateFromPtr(sharedStatePtr);
				var jobPtrs = (WatchJobData**)sys.Value.WatchJobPtrsPtr;
				if (jobPtrs == default)
				{
					LogError("Assertion failed: shutdown on invalid system state");
					return;
				}

				int shutdownWatchCount = 0;
				for (int i = 0; i < MAX_ROOTS; i++)
				{


					var jobPtr = *(WatchJobData**)((IntPtr*)jobPtrs + i);

					if (jobPtr != default)
					{
						// NOTE: This must be read/zeroed before the cancel call 
						// so that the canceled callback knows about it.

						var dirHandle = jobPtr->WatchDirHandle;
						jobPtr->WatchDirHandle = default;
						
						if (dirHandle.IsValid)
						{
							WindowsInternals.CancelIo((IntPtr)dirHandle);
							++shutdownWatchCount;
						}
					}
				}
				
				Log($"Requesting shutdown of {shutdownWatchCount} watches");
			}


			private static void APC_OnStartWatchingDirectory(IntPtr jobPtr)
			{
				Log($"{nameof(APC_OnStartWatchingDirectory)}" +
				       $" thread id is {WindowsInternals.GetCurrentThreadId()}");
				var jobView = UnsafeView<WatchJobData>.UnsafeCreateFromPtr(jobPtr);

				ref var job = ref jobView.Value;
				ref var sys = ref job.SharedSysState.Value;

				var tryStartResult = TryStartWatchingDirectory(
						ref job, out WindowsInternals.HANDLE dirHandle);
				
				if (tryStartResult == TryWatchResult.Success)
				{
					Log($"{nameof(APC_OnStartWatchingDirectory)} " +
					           $"path: {job.RootPath.ToString()}");
                    
					Interlocked.Increment(ref sys.WatcherThreadActiveWatchCount);
					job.WatchDirHandle = dirHandle;

					// A watch with a real change sends a change
					// notification at enqueue time, so we don't need to
					// manually do that here.
				}
				else
				{
					Interlocked.Exchange(
							ref sys.RootChangeIndicator[job.RootPath.RootIndex], 
							(int)DirChange.PermanentlyDead);
				}
			}

#if DEBUG
			[BurstDiscard, Conditional("DEBUG")]
#endif
			private static void Log(string msg)
			{
#if DEBUG
				Debug.Log(LOG_HEADER + msg);
#endif
			}
			
#if DEBUG
			[BurstDiscard, Conditional("DEBUG")]
#endif
			private static void Log<V0>(string msg, V0 val0)
			{
#if DEBUG
				Log(string.Format(msg, val0));
#endif
			}
			
#if DEBUG
			[BurstDiscard, Conditional("DEBUG")]
#endif
			private static void Log<V0, V1>(string msg, V0 val0, V1 val1)
			{
#if DEBUG
				Log(string.Format(msg, val0, val1));
#endif
			}
			
			
			private static void LogWarning(string msg)
			{
				Debug.LogWarning(LOG_HEADER + msg);
			}
			
			
			private static void LogError(string msg)
			{
				Debug.LogError(LOG_HEADER + msg);
			}


			private static unsafe void OnReadDirectoryChangesDetectedChange(
					uint dwErrorCode, uint dwNumberOfBytesTransferred, 
					ref NativeOverlapped lpOverlapped)
			{
				var jobView = UnsafeView<WatchJobData>.
						UnsafeCreateFromPtr(lpOverlapped.EventHandle);
				ref var job = ref jobView.Value;
				ref var sys = ref job.SharedSysState.Value;
				
				if (dwErrorCode == 995)
				{
					// The almost-certain cause is requested shutdown of watching.
					
					if (Interlocked.Exchange(
							ref sys.RootChangeIndicator[job.RootPath.RootIndex], 
							(int)DirChange.PermanentlyDead) == 
					    (int)DirChange.PermanentlyDead)
					{
						LogError("Unexpected cancel on dead directory watcher");
						return;
					}

					Log($"Cancel watching {job.RootPath.RootIndex}");
					
					Interlocked.Decrement(ref sys.WatcherThreadActiveWatchCount);
				}
				else
				{
					// Change detected and cancel was not called.
					if (Interlocked.CompareExchange(
								ref sys.RootChangeIndicator[job.RootPath.RootIndex], 
								(int)DirChange.SomeChange, 
								(int)DirChange.NoChange) 
						== (int)DirChange.PermanentlyDead)
					{
						LogError("OnReadDirectoryChangesDetectedChange " +
						               "on dead watch");
						return;
					}
					
					Log($"Change apparently recorded " +
					    $"for root[{job.RootPath.RootIndex}]='{job.RootPath}'");
					
					// Queue up next event in lock-step, as it seems better to avoid the
					// risk of ReadDirectoryChangesW corrupting shared variables of the watcher
					// thread and ruining the sync point.
					if (!(bool)WindowsInternals.ReadDirectoryChangesW(
							(IntPtr)job.WatchDirHandle, 
							job.GetNextBufferPtr(), BUFFER_SIZE, (WindowsInternals.BOOL)true, 
							WindowsInternals.FILTER_CONDITIONS.
							               FILE_NOTIFY_CHANGE_FILE_NAME 
							| WindowsInternals.FILTER_CONDITIONS.
							                  FILE_NOTIFY_CHANGE_LAST_WRITE
							| WindowsInternals.FILTER_CONDITIONS.
							                  FILE_NOTIFY_CHANGE_CREATION,
							out _, job.GetOverlappedPtr(),
							OnReadDirectoryChangesDetectedChange))
					{
						int lastError = Marshal.GetLastWin32Error();
						LogError($"Error re-enqueuing {nameof(WindowsInternals.ReadDirectoryChangesW)}" +
						         $"windows error-code = {lastError}");
						Interlocked.Exchange(
								ref sys.RootChangeIndicator[job.RootPath.RootIndex], 
								(int)DirChange.PermanentlyDead);
						Interlocked.Decrement(ref sys.WatcherThreadActiveWatchCount);
					}
				}
			}



			/// <summary>
			/// This struct must remain at a fixed address for its lifetime
			/// because it is passed to Windows functions.
			/// </summary>
			private struct WatchJobData
			{
				private const int ALIGN = 4;
				
				
				private static readonly unsafe int BUFFER_0_OFFSET =
						(sizeof(WatchJobData) + ALIGN - 1) / ALIGN * ALIGN; // Align
				private static readonly int BUFFER_1_OFFSET = BUFFER_0_OFFSET + BUFFER_SIZE;
				private static readonly int OVERLAPPED_OFFSET = BUFFER_1_OFFSET + BUFFER_SIZE;
				private static readonly unsafe int SIZE_IN_BYTES =
						OVERLAPPED_OFFSET + sizeof(NativeOverlapped); 
				
				
				public readonly UnsafeView<SharedSystemState> SharedSysState;

				public readonly RootPath RootPath;

				public WindowsInternals.HANDLE WatchDirHandle;

				private unsafe void* _currentBufferPtr;

				private unsafe void* _nextBufferPtr;

				private unsafe NativeOverlapped* _overlappedPtr;


				private unsafe WatchJobData(UnsafeView<SharedSystemState> sharedSysState,
				                in RootPath rootPath)
				{
					SharedSysState = sharedSysState;
					RootPath = rootPath;
					WatchDirHandle = default;
					_currentBufferPtr = default;
					_nextBufferPtr = default;
					_overlappedPtr = default;
				}


				public static unsafe WatchJobData* Create(
						UnsafeView<SharedSystemState> sharedSysState, 
						in RootPath rootPath)
				{
					// Allocate single-contiguous chunk to not confuse
					// the low-level file watcher API.
					var allocPtr = (byte*) UnsafeUtility.
							Malloc(SIZE_IN_BYTES, ALIGN, Allocator.Persistent);

					var ptr = (WatchJobData*) allocPtr;
					*ptr = new WatchJobData(sharedSysState, rootPath);
					UnsafeUtility.MemClear(allocPtr + BUFFER_0_OFFSET, 
					                       SIZE_IN_BYTES - BUFFER_0_OFFSET);
					(*ptr)._currentBufferPtr = allocPtr + BUFFER_0_OFFSET;
					(*ptr)._nextBufferPtr = allocPtr + BUFFER_1_OFFSET;
					(*ptr)._overlappedPtr = (NativeOverlapped*) (allocPtr + OVERLAPPED_OFFSET);
					(*ptr)._overlappedPtr->EventHandle = (IntPtr) allocPtr;

					var rootPtrs = (WatchJobData**) sharedSysState.Value.WatchJobPtrsPtr;
					rootPtrs[rootPath.RootIndex] = ptr;

					// Note: this is not expected to EVER be copied.
					return ptr;
				}


				public unsafe NativeOverlapped* GetOverlappedPtr() => _overlappedPtr;
				public unsafe ref NativeOverlapped GetOverlappedRef() => 
						ref UnsafeUtility.AsRef<NativeOverlapped>(_overlappedPtr);
				
				public unsafe IntPtr GetNextBufferPtr()
				{
					var prev = _currentBufferPtr;
					_currentBufferPtr = _nextBufferPtr;
					_nextBufferPtr = prev;
					return (IntPtr)_currentBufferPtr;
				}
			}
			

			/// <summary>
			/// This struct contains all fields that are shared AND and expected to be concurrently
			/// changed by the main thread and watcher thread. 
			///
			/// I.e:
			///  * This SHOULD include things like RootChangeIndicator which are allowed
			///    to be modified in parallel by either thread. 
			/// </summary>
			private partial struct SharedSystemState
			{
				public readonly UnsafeArrayView<int> RootChangeIndicator;

				public int WatcherThreadIdAsInt;

				public nint WatcherThreadHandle;

				public bool IsShuttingDown;

				public int WatcherThreadActiveWatchCount;

				public readonly IntPtr WatchJobPtrsPtr;


				private unsafe SharedSystemState(void* watchJobPtrsPtr)
				{
					this = default;
					WatchJobPtrsPtr = (IntPtr) watchJobPtrsPtr;
					
					void* rootChangeIndicatorPtr = UnsafeUtility.Malloc(
							sizeof(int) * MAX_ROOTS, 4, Allocator.Persistent);
					UnsafeUtility.MemClear(rootChangeIndicatorPtr, sizeof(int) * MAX_ROOTS);
					RootChangeIndicator = new UnsafeArrayView<int>(rootChangeIndicatorPtr, MAX_ROOTS);
				}
			}
			
			
			// ReSharper restore UnassignedGetOnlyAutoProperty MemberCanBePrivate.Local UnusedMember.Local

			
			/// <summary>
			/// Collects up all the changes from the <see cref="CollectChangesJob._changeIndicators"/>
			/// into the list of changed root indices.
			/// <para>
			/// Note that this job makes no guarantee of ordering with respect
			/// to its side effects because of its parallel access.
			/// </para>
			/// </summary>
			[BurstCompile]
			private struct CollectChangesJob : IJob
			{
				[NativeDisableUnsafePtrRestriction]
				private readonly UnsafeArrayView<int> _changeIndicators;

				[NoAlias]
				private NativeList<int> _changedRootIndices;

				private readonly int _activeHead;


				public CollectChangesJob(UnsafeArrayView<int> changeIndicators, 
				                         NativeList<int> changedRootIndices, 
				                         int activeHead)
				{
					_changeIndicators = changeIndicators;
					_changedRootIndices = changedRootIndices;
					_activeHead = activeHead;
				}

				public void Execute()
				{
					for (int i = 0; i < _activeHead; i++)
					{
						var changeRes = _changeIndicators[i];
						switch ((DirChange)changeRes)
						{
							case DirChange.SomeChange:
							{
								_changedRootIndices.Add(i);
								break;
							}
							case DirChange.NoChange:
							case DirChange.PermanentlyDead:
								break;
						}
					}

					// Remove matches from the collection if TryMarkRootNoChange failed.
					// This should be exceedingly rare, since TryMarkRootNoChange can
					// really only fail if ReadDirectoryChangesW returns with a change
					// notification, AND, the watcher thread is getting OS-preempted,
					// AND we are observing the transactionally misordered
					// modifications on distinct memory locations from ReadDirectoryChangesW's
					// callback. So like, either optimally rare or a malicious API client.
					for (int i = _changedRootIndices.Length - 1; i >= 0; i--)
					{
						if (Interlocked.CompareExchange(
								ref _changeIndicators[_changedRootIndices[i]], 
								(int) DirChange.NoChange,
								(int) DirChange.SomeChange) != 
						    (int) DirChange.SomeChange)
						{
							_changedRootIndices.RemoveAtSwapBack(i);
						}
					}
				}
			}
		}


		/// <summary>
		/// Possible errors that can occur during watch requests
		/// (notified through <see cref="IChangeObserver.OnFileWatchError"/>).
		/// </summary>
		public enum WatchError
		{
			/// <summary>
			///     There was no watch error.
			/// </summary>
			Success = 0,

			/// <summary>
			///     Errors occurred when normalizing the requested root path.
			/// </summary>
			CouldNotNormalizePath,

			/// <summary>
			///     The directory was requested for watching but it does not exist at
			///     processing time.
			/// </summary>
			DirectoryDoesNotExistAtDispatchTime,

			/// <summary>
			///     Too many root directories are being watched so this directory could
			///     not be added. In this case, perhaps the common parent directory
			///     should be watched instead, and the user should be responsible for
			///     processing which child directory changed.
			/// </summary>
			TooManyActiveRoots,

			/// <summary>
			///     Tried to watch a directory while the watcher thread is shutting down.
			/// </summary>
			ThreadShuttingDown,

			/// <summary>
			/// Happens when <see cref="WindowsInternals.QueueUserAPC"/> returns a new error code
			/// that isn't known in this implementation. It's recommended to open a new issue.
			/// </summary>
			UnknownQueueApcError,

			/// <summary>
			/// There are uncaught errors. 
			/// </summary>
			UnspecifiedError,
			
			/// <summary>
			/// Directory is a non-local drive.
			/// </summary>
			DirectoryIsOnNonFixedDrive,

			/// <summary>
			///	The input observer was already registered and pending for
			/// a watch so it cannot be pending for a watch on the same path 
			/// twice. Use <see cref="StopWatchingDirectory(string, IChangeObserver)"/>
			/// before requesting again if necessary.
			/// </summary>
			ObserverAlreadyRegisteredForThatPath
		}


		/// <summary>
		/// Platform directory watch implementation.
		/// </summary>
		private WatchImpl _implementation;
		
		
		protected override void OnSetupInternals()
		{
			// The Windows implementation calls kernel32; elsewhere the fallback watches.
			_implementation = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? new WindowsImplementation() : new FallbackImplementation();
		}


		private void Update()
		{
			_implementation?.DoUpdate();
		}


		protected override void OnInstanceDestroy()
		{
			StartShutdown();
			_implementation = null;
		}


		/// <summary>
		/// Requests notification of file-system changes happening on the
		/// path <paramref name="path"/>, and on its' subdirectories.
		/// </summary>
		/// <param name="path">The directory path that should be watched.</param>
		/// <param name="changeObserver">
		///     Change observer to report changes to.
		/// </param>
		public void WatchDirectory(string path, IChangeObserver changeObserver)
		{
			_implementation?.WatchDirectory(path, changeObserver);
		}


		/// <summary>
		/// Cancels an active watch on a given directory path. Generally, one should
		/// request this unsubscription on the same change observer reference that
		/// originally requested the watch.
		/// </summary>
		public void StopWatchingDirectory(string rootPath, IChangeObserver changeObserver)
		{
			_implementation?.StopWatchingDirectory(rootPath, changeObserver);
		}


		/// <summary>
		/// Starts shutting down the directory watcher manager and any background threads
		/// it needs to operate. Use <see cref="GetHasShutDown"/> to differentiate whether
		/// background threads have at least shutdown by the time this call has returned.
		/// <para>
		/// This method should be called before returning from Main to ensure background
		/// threads are shutdown to prevent the process from hanging on a minimizable
		/// 'Console' window.
		/// </para>
		/// </summary>
		public void StartShutdown()
		{
			_implementation?.StartShutdown();
		}


		/// <summary>
		/// Returns true if the manager is in a state where background threads are no
		/// longer in operation. To start a shut down, one must call <see cref="StartShutdown"/>.
		/// </summary>
		public bool GetHasShutDown() => _implementation == null || _implementation.GetHasShutDown();


		/// <summary>
		/// Attempts to normalize the given <paramref name="srcPath"/>.
		/// </summary>
		/// <param name="srcPath">Raw user path to try processing into the root path. </param>
		/// <param name="rootPath">Output normalized path version. </param>
		/// <returns> True on success. </returns>
		private static bool TryNormalizedRootPath(string srcPath, out string rootPath)
		{
			try
			{
				// Normalize path.
				rootPath = Path.GetFullPath(srcPath).TrimEnd('\\');
				rootPath = FileUtilities.EnsureRootedPathIsLongPath(rootPath);
				return true;
			}
			catch (Exception)
			{
				// Unhandled error.
				rootPath = default;
				return false;
			}
		}


		private static bool TryProcessRootPath(
				string srcPath, out string rootPath, out WatchError resCode)
		{
			// Disregard whether or not real root is not a valid OS directory.
			// The watcher directory should filter out whether or not it's valid.
			
			// Note that multiple non-equal root-paths can still be mutually 
			// exclusive (e.g. seeking '.' and '..').
			
			if (!TryNormalizedRootPath(srcPath, out var processedPath))
			{
				rootPath = default;
				resCode = WatchError.CouldNotNormalizePath;
				return false;
			}

			if (!Directory.Exists(processedPath))
			{
				rootPath = default;
				resCode = WatchError.DirectoryDoesNotExistAtDispatchTime;
				return false;
			}

			rootPath = processedPath;
			resCode = WatchError.Success;
			
			return true;
		}


		private readonly struct PendingWatch
		{
			public readonly string Path;
			public readonly IChangeObserver ChangeObserver;

			public PendingWatch(string path, IChangeObserver changeObserver)
			{
				Path = path;
				ChangeObserver = changeObserver;
			}
		}
	}
}
