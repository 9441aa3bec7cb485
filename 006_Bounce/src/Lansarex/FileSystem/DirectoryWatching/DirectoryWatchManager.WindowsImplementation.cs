using System;
using System.Runtime.InteropServices;
using Bounce.UnsafeViews;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Lansarex.FileSystem.DirectoryWatching
{
	public partial class DirectoryWatchManager
	{
		private partial class WindowsImplementation
		{
			private partial struct SharedSystemState
			{
				/// <summary>
				/// Allocates the state shared with the watcher thread, with an empty (all null)
				/// table of MAX_ROOTS watch job pointers. It stays at a fixed address for good.
				/// </summary>
				public static unsafe UnsafeView<SharedSystemState> Create()
				{
					int tableSize = sizeof(IntPtr) * MAX_ROOTS;
					void* watchJobPtrsPtr = UnsafeUtility.Malloc(tableSize, 8, Allocator.Persistent);
					UnsafeUtility.MemClear(watchJobPtrsPtr, tableSize);

					var statePtr = (SharedSystemState*) UnsafeUtility.Malloc(
							sizeof(SharedSystemState), 8, Allocator.Persistent);
					*statePtr = new SharedSystemState(watchJobPtrsPtr);
					return new UnsafeView<SharedSystemState>(statePtr);
				}
			}


			/// <summary>
			/// Opens the job's root directory for overlapped reads and queues the first
			/// ReadDirectoryChangesW on it, the same way a detected change re-queues the next.
			/// On failure the directory handle is closed again and returned as default.
			/// </summary>
			private static unsafe TryWatchResult TryStartWatchingDirectory(
					ref WatchJobData job, out WindowsInternals.HANDLE dirHandle)
			{
				dirHandle = WindowsInternals.CreateFileW(
						job.RootPath.GetPathPtr(),
						WindowsInternals.FILE_LIST_DIRECTORY,
						WindowsInternals.FILE_SHARE_READ | WindowsInternals.FILE_SHARE_WRITE
						| WindowsInternals.FILE_SHARE_DELETE,
						IntPtr.Zero,
						WindowsInternals.OPEN_EXISTING,
						WindowsInternals.FILE_FLAG_BACKUP_SEMANTICS | WindowsInternals.FILE_FLAG_OVERLAPPED,
						IntPtr.Zero);

				if (!dirHandle.IsValid)
				{
					LogError($"Could not open directory '{job.RootPath.ToString()}'. " +
					         $"windows error-code = {Marshal.GetLastWin32Error()}");
					dirHandle = default;
					return TryWatchResult.FailedToAcquireDirectory;
				}

				if ((bool)WindowsInternals.ReadDirectoryChangesW(
						(IntPtr)dirHandle,
						job.GetNextBufferPtr(), BUFFER_SIZE, (WindowsInternals.BOOL)true,
						WindowsInternals.FILTER_CONDITIONS.FILE_NOTIFY_CHANGE_FILE_NAME
						| WindowsInternals.FILTER_CONDITIONS.FILE_NOTIFY_CHANGE_LAST_WRITE
						| WindowsInternals.FILTER_CONDITIONS.FILE_NOTIFY_CHANGE_CREATION,
						out _, job.GetOverlappedPtr(),
						OnReadDirectoryChangesDetectedChange))
				{
					return TryWatchResult.Success;
				}

				int lastError = Marshal.GetLastWin32Error();
				WindowsInternals.CloseHandle((IntPtr)dirHandle);
				dirHandle = default;
				LogError($"{nameof(WindowsInternals.ReadDirectoryChangesW)} failed for " +
				         $"'{job.RootPath.ToString()}'. windows error-code = {lastError}");
				switch (lastError)
				{
					// ERROR_INVALID_PARAMETER: a buffer over 64KB on a network drive.
					case 87: return TryWatchResult.InvalidSizeForNetworkDir;
					// ERROR_NOACCESS: the buffer is not DWORD aligned.
					case 998: return TryWatchResult.InvalidBufferAlignment;
					default: return TryWatchResult.GeneralReadDirectoryChangesWFailure;
				}
			}
		}
	}
}
