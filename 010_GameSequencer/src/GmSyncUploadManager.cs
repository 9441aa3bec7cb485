/*
 * Runs board sync uploads to the backend one at a time from a static queue, polling the active
 * upload each frame and handling success, retry or failure. Uploads queued without a callback
 * become proactive uploads, tracked per client and board pair, first as in progress and then, on
 * success, as completed entries that expire after a delay. A client can join an in-progress
 * proactive upload through a request id, or take a completed one once, so it does not have to
 * upload the same board again. Leaving the room clears both proactive tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DataModel;
using UnityEngine;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;

public partial class GmSyncUploadManager : Bounce.Singletons.SimpleSingletonBehaviour<GmSyncUploadManager>
{
	/// <summary>
	/// Measured in seconds against Time.time, it is how long a finished proactive upload waits to
	/// be claimed before being dropped.
	/// </summary>
	private const float DELAY_BEFORE_DISPOSING_PROACTIVE_UPLOAD = 45f;

	private static readonly Queue<UploadSyncToBackend> _uploadQueue = new Queue<UploadSyncToBackend>();
	private static UploadSyncToBackend _cuv = null;
	/// <summary>
	/// Assigning here disposes the previous upload first, so setting it to null after completion
	/// also releases the finished upload.
	/// </summary>
	private static UploadSyncToBackend _currentUpload
	{
		get => _cuv;
		set
		{
			_cuv?.Dispose();
			_cuv = value;
		}
	}

	private static readonly Dictionary<BoardClientGuid, ProactiveUpload> _proactiveUploadsCompleted = new Dictionary<BoardClientGuid, ProactiveUpload>();
	private static readonly Dictionary<BoardClientGuid, ProactiveUpload> _proactiveUploadsWip = new Dictionary<BoardClientGuid, ProactiveUpload>();

	/// <summary>
	/// Its OnResult is the callback of an upload queued without one, and it moves the record
	/// between the in-progress and completed tables.
	/// </summary>
	public class ProactiveUpload
	{
		public readonly BoardClientGuid Id;
		public readonly ClientGuid ClientThisIsFor;
		public string SyncId;
		/// <summary>
		/// Stays -1 until a client attaches; any positive value sends the result to that client's
		/// request instead of storing it.
		/// </summary>
		public int RequestId = -1;
		public float DisposeDeadline = -1f;

		public ProactiveUpload(BoardClientGuid id, ClientGuid clientThisIsFor)
		{
			this.Id = id;
			this.ClientThisIsFor = clientThisIsFor;
		}

		public void OnResult(bool success, string syncId)
		{
			// A record no longer in progress, for example after leaving the room, ignores its
			// result.
			if(_proactiveUploadsWip.Remove(Id) == false)
				return;

			if(RequestId > 0)
			{
				// Forwarded whether or not the upload succeeded, and the record is not kept as
				// completed.
				BoardSyncManager.OnClaimedUploadResult(ClientThisIsFor, RequestId, syncId);
			}
			else
			{
				if(success)
				{
					this.SyncId = syncId;
					DisposeDeadline = Time.time + DELAY_BEFORE_DISPOSING_PROACTIVE_UPLOAD;
					_proactiveUploadsCompleted[Id] = this;
				}
			}
		}
	}

	public readonly partial struct BoardClientGuid : IEquatable<BoardClientGuid>
	{
		public static BoardClientGuid Empty;

		public readonly NGuid Value;

		public BoardClientGuid(ClientGuid clientId, BoardGuid boardId)
		{
			// Merging both ids yields one key, so the same board uploaded for two clients gives
			// two separate entries.
			this.Value = NGuid.Merge(clientId.Value, boardId.Value);
		}

		public override bool Equals(object obj)
		{
			if(obj is BoardClientGuid)
			{
				var other = (BoardClientGuid)obj;
				return Equals(other);
			}

			return false;
		}

		public static bool operator ==(BoardClientGuid left, BoardClientGuid right)
		{
			return left.Value == right.Value;
		}

		public static bool operator !=(BoardClientGuid left, BoardClientGuid right)
		{
			return left.Value != right.Value;
		}
	}

	private static string SyncPath
	{
		get
		{
			// The folder is created on demand, so every access returns an existing directory.
			string path = Path.Combine(Application.persistentDataPath, "Sync");
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			return path;
		}
	}

	private void Start()
	{
		var syncPath = SyncPath;
		// Runs on a background thread so the directory scan and deletes do not block the main
		// thread; any file that cannot be read or deleted is skipped.
		var thread = new Thread(() =>
			{
				var files = Directory.GetFiles(syncPath, "*", SearchOption.AllDirectories);
				foreach (var file in files)
				{
					try
					{
						var lastWriteTime = File.GetLastAccessTime(file);
						// Deletes files last accessed more than 24 hours before now.
						if ((DateTime.Now - lastWriteTime).TotalHours > 24)
							File.Delete(file);
					}
					catch
					{
					}

				}
			});
		thread.Start();
	}

	private void Update()
	{
		// are we currently handling an upload?
		if(_currentUpload != null)
		{
			_currentUpload.Update();
			if (_currentUpload.HasCompleted)
			{
				// upload either failed or was successful
				if (_currentUpload.HasSucceeded)
				{
					try
					{
						_currentUpload.DeliverOnSuccess();
					}
					catch (Exception e)
					{
						Debug.LogError($"Completion of successful upload threw exception in GmSyncUploadManager: {e.Message}");
					}
					finally // always executed
					{
						LoadingOverlayManager.HideSyncIcon();
						_currentUpload = null;
					}
				}
				else
				{
					// see if we should try again
					bool shouldRetry = false;
					try
					{
						// When this returns true the same upload stays current and is polled again
						// next frame.
						shouldRetry = _currentUpload.Retry(0.5f);
					}
					catch (Exception e)
					{
						Debug.LogError($"Board sync failed due to exception during GmSyncUploadManager's retry request: {e.Message}");
						shouldRetry = false;
					}

					if (shouldRetry)
					{
						Debug.LogError($"Board sync restarting");
						return;
					}
					else
					{
						try
						{
							_currentUpload.DeliverOnFailure();
						}
						catch (Exception e)
						{
							Debug.LogError($"Exception occured during DeliverOnFailure in GmSyncUploadManager: {e.Message}");
						}
						finally // always executed
						{
							LoadingOverlayManager.HideSyncIcon();
							_currentUpload = null;
						}
					}
				}
			}
		}
		else if(_uploadQueue.Count > 0)
		{
			// A new upload starts only on a frame with no current upload, so uploads run strictly
			// in queue order.
			_currentUpload = _uploadQueue.Dequeue();
			_currentUpload.Start();

			if(_currentUpload.NeedsSyncUI)
				LoadingOverlayManager.ShowSyncIcon("Syncing");
		}

		UpdateTimeoutsForFreeingCompletedProactiveUploads();
	}

	public static void OnLeftPhotonRoom()
	{
		_proactiveUploadsWip.Clear();
		_proactiveUploadsCompleted.Clear();
	}

	private static void UpdateTimeoutsForFreeingCompletedProactiveUploads()
	{
		float now = Time.time;
		// Returns after the first removal because changing the dictionary would break the running
		// enumeration, so at most one entry expires per frame.
		foreach (var (id, upload) in _proactiveUploadsCompleted)
		{
			if (upload.DisposeDeadline > 0.0f && upload.DisposeDeadline < now)
			{
				_proactiveUploadsCompleted.Remove(id);
				return;
			}
		}
	}

	public static bool MaybeAttachToOngoingUploadForClient(ClientGuid client, BoardInfo boardInfo, int requestId)
	{
		var id = new BoardClientGuid(client, boardInfo.Id);
		if (_proactiveUploadsWip.TryGetValue(id, out var proactiveUpload))
		{
			proactiveUpload.RequestId = requestId;
			return true;
		}
		return false;
	}

	public static bool MaybeClaimAnAlreadySyncdBoardForClient(ClientGuid client, BoardInfo boardInfo, out ProactiveUpload upload)
	{
		var id = new BoardClientGuid(client, boardInfo.Id);
		if(_proactiveUploadsCompleted.TryGetValue(id, out upload))
		{
			// client has claimed this upload, HOT DIGGITY
			// remove it so we don't end up with a memory leak
			// or (down the line) feed the same data to multiple clients
			_proactiveUploadsCompleted.Remove(id);
			return true;
		}
		return false;
	}

	public static void UploadForSync(ClientGuid client, CompressingSyncData saveTask, BoardInfo boardInfo, Action<bool, string> onResult = null)
	{
		// No callback marks this as a proactive upload; a stale completed entry for the same pair
		// is dropped so a claim cannot return older data.
		if(onResult == null)
		{
			var id = new BoardClientGuid(client, boardInfo.Id);
			var upload = new ProactiveUpload(id, client);
			_proactiveUploadsWip[id] = upload;
			_proactiveUploadsCompleted.Remove(id);
			onResult = upload.OnResult;
		}

		var uploadBoard = new UploadSyncToBackend(saveTask, boardInfo, onResult);
		_uploadQueue.Enqueue(uploadBoard);
	}
}
