/*
 * Declares the kernel32 entry points, flags and blittable wrappers needed to watch a directory
 * with asynchronous ReadDirectoryChangesW calls. CreateFileW opens the directory handle, and reads
 * complete through a completion routine. QueueUserAPC together with alertable SleepEx lets work be
 * queued to and run on a chosen thread. BOOL and HANDLE keep the native sizes, so they marshal
 * without conversion.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Lansarex.FileSystem.DirectoryWatching
{
	/// <summary>
	/// The kernel32 calls and types the Windows directory watcher uses. They exist only on Windows.
	/// </summary>
	internal static unsafe class WindowsInternals
	{
		private const string KERNEL32 = "kernel32.dll";

		/// <summary>
		/// A Win32 BOOL: 4 bytes, zero is false and anything else true.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public readonly struct BOOL
		{
			/// <summary>
			/// An int rather than a C# bool keeps the field four bytes like the native BOOL; any
			/// nonzero value converts to true.
			/// </summary>
			private readonly int _value;

			private BOOL(int value) => _value = value;

			public static explicit operator BOOL(bool value) => new BOOL(value ? 1 : 0);
			public static explicit operator bool(BOOL value) => value._value != 0;
		}

		/// <summary>
		/// A Win32 handle; null and INVALID_HANDLE_VALUE (-1) are not valid.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public readonly struct HANDLE
		{
			private readonly IntPtr _value;

			/// <summary>
			/// CreateFileW reports failure with INVALID_HANDLE_VALUE while other handle-returning
			/// calls use null, so both are rejected.
			/// </summary>
			public bool IsValid => _value != IntPtr.Zero && _value != new IntPtr(-1);

			public static explicit operator IntPtr(HANDLE handle) => handle._value;
		}

		[Flags]
		public enum THREAD_PERMISSION : uint
		{
			THREAD_SET_CONTEXT = 0x0010,
		}

		[Flags]
		public enum FILTER_CONDITIONS : uint
		{
			FILE_NOTIFY_CHANGE_FILE_NAME = 0x0001,
			FILE_NOTIFY_CHANGE_LAST_WRITE = 0x0010,
			FILE_NOTIFY_CHANGE_CREATION = 0x0040,
		}

		public const uint FILE_LIST_DIRECTORY = 0x0001;
		public const uint FILE_SHARE_READ = 0x0001;
		public const uint FILE_SHARE_WRITE = 0x0002;
		public const uint FILE_SHARE_DELETE = 0x0004;
		public const uint OPEN_EXISTING = 3;
		/// <summary>
		/// CreateFileW needs FILE_FLAG_BACKUP_SEMANTICS to open a directory handle, and
		/// FILE_FLAG_OVERLAPPED makes reads on that handle asynchronous.
		/// </summary>
		public const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
		public const uint FILE_FLAG_OVERLAPPED = 0x40000000;

		/// <summary>
		/// Native code calls these delegates directly, so the managed delegate object must stay
		/// referenced for as long as a call may still arrive.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void PAPCFUNC(IntPtr dwParam);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate void LPOVERLAPPED_COMPLETION_ROUTINE(
				uint dwErrorCode, uint dwNumberOfBytesTransfered, ref NativeOverlapped lpOverlapped);

		[DllImport(KERNEL32)]
		public static extern uint GetCurrentThreadId();

		[DllImport(KERNEL32, SetLastError = true)]
		public static extern nint OpenThread(uint dwDesiredAccess, BOOL bInheritHandle, uint dwThreadId);

		[DllImport(KERNEL32, SetLastError = true)]
		public static extern BOOL CloseHandle(nint hObject);

		[DllImport(KERNEL32, SetLastError = true)]
		public static extern uint QueueUserAPC(PAPCFUNC pfnAPC, nint hThread, IntPtr dwData);

		/// <summary>
		/// Only an alertable wait lets the thread run queued APCs and I/O completion routines.
		/// </summary>
		[DllImport(KERNEL32)]
		public static extern uint SleepEx(uint dwMilliseconds, BOOL bAlertable);

		[DllImport(KERNEL32, SetLastError = true)]
		public static extern BOOL CancelIo(IntPtr hFile);

		[DllImport(KERNEL32, SetLastError = true)]
		public static extern HANDLE CreateFileW(
				char* lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
				uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

		[DllImport(KERNEL32, SetLastError = true)]
		public static extern BOOL ReadDirectoryChangesW(
				IntPtr hDirectory, IntPtr lpBuffer, uint nBufferLength, BOOL bWatchSubtree,
				FILTER_CONDITIONS dwNotifyFilter, out uint lpBytesReturned,
				NativeOverlapped* lpOverlapped, LPOVERLAPPED_COMPLETION_ROUTINE lpCompletionRoutine);
	}
}
