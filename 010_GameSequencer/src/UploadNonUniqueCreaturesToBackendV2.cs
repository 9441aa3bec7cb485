/*
 * Uploads collated non-unique creature data to the backend as a state machine polled through
 * Update. The constructor schedules a job that serializes and compresses the data and produces an
 * MD5 hash. Once that succeeds, a file-write job saves the compressed bytes locally while the
 * states request an upload URL, upload the bytes, and commit the upload. The run ends in Succeeded
 * only after the file write finishes. From Failed, Retry restarts the run after a delay and reuses
 * the compressed data if serialization had already succeeded. Dispose completes both jobs before
 * freeing the shared native buffers.
 */
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

public class UploadNonUniqueCreaturesToBackendV2 : StateM<UploadNonUniqueCreaturesToBackendV2>, CreatureUploadManager.IUpload, System.IDisposable
{
	const float MAX_TIME_ALLOWED_FOR_SAVE_TASK = 10.0f;
	CollatedCreatureDataV2 _collatedCreatureData;
	JobHandle _serializeJh;
	JobHandle _writeJh;
	/// <summary>
	/// Filled by the serialize job and then read by the file-write job and the upload, so it lives
	/// until Dispose.
	/// </summary>
	NativeList<byte> _compressedData;
	/// <summary>
	/// One-element result slot; the serialize job writes the status code and hash into it, and the
	/// file-write job also receives it.
	/// </summary>
	NativeArray<CompressStatusAndMd5HashPair> _result;
	MD5 _hash;
	/// <summary>
	/// Set once serialization succeeds; DelayStart uses it to skip straight to requesting a URL.
	/// </summary>
	bool _serialized;
	float _delay = 0.0f;
	string _uploadUri;
	string _uploadToken;

	const int _maxRetries = 3;
	int _fullRetriesRemaining = _maxRetries;
	readonly BoardInfo _boardInfo;

	/// <summary>
	/// Failed also counts as completed, though a later Retry can move the machine back out of it.
	/// </summary>
	public bool HasCompleted => CurrentStateIs<UploadNonUniqueCreaturesToBackendV2.Succeeded>() || CurrentStateIs<UploadNonUniqueCreaturesToBackendV2.Failed>();
	public bool HasSucceeded => CurrentStateIs<UploadNonUniqueCreaturesToBackendV2.Succeeded>();

	public UploadNonUniqueCreaturesToBackendV2(BoardInfo boardInfo, CollatedCreatureDataV2 collatedCreatureData, bool noisy = false)
	: base(noisy)
	{
		AddState<UploadNonUniqueCreaturesToBackendV2.DelayStart>();
		AddState<UploadNonUniqueCreaturesToBackendV2.WaitOnSerialize>(true);
		AddState<UploadNonUniqueCreaturesToBackendV2.RequestingUploadUrl>();
		AddState<UploadNonUniqueCreaturesToBackendV2.UploadData>();
		AddState<UploadNonUniqueCreaturesToBackendV2.UpdateDbInfo>();
		AddState<UploadNonUniqueCreaturesToBackendV2.WaitOnFileWrite>();
		AddState<UploadNonUniqueCreaturesToBackendV2.Succeeded>();
		AddState<UploadNonUniqueCreaturesToBackendV2.Failed>();
		_boardInfo = boardInfo;
		_collatedCreatureData = collatedCreatureData;

		// The reason we need to allocate as TempJob is that we callo job.Complete() from main thread.
		BrSerialize.Writer		writer = new BrSerialize.Writer(new NativeList<byte>(16384, Allocator.TempJob));
		_compressedData			= new NativeList<byte>(16384, Allocator.TempJob);
		_result					= new NativeArray<CompressStatusAndMd5HashPair>(1, Allocator.TempJob, NativeArrayOptions.ClearMemory);

		// The writer and MiniZ temp buffer are disposed with a dependency on the serialize job, so
		// they are freed only after it finishes; the output buffers are kept for later states.
		NativeArray<byte>		miniz_temp_buffer = NetMiniZ.MiniZ.MakeCompressionTempBuffer(Allocator.TempJob);
		_serializeJh = SerializeNonUniqueCreaturesJobV2.Create(writer, _compressedData, _result, miniz_temp_buffer, collatedCreatureData).Schedule();
		writer.Dispose(_serializeJh);
		miniz_temp_buffer.Dispose(_serializeJh);

		CurrentState.Begin();
	}

	public bool Retry(float delay)
	{
		// With three retries, the first two calls restart the upload and the third returns false
		// without restarting.
		_fullRetriesRemaining--;
		if (_fullRetriesRemaining == 0)
		{
			return false;
		}

		_delay = delay;
		// Failed reacts to this message by switching to DelayStart.
		CurrentState.Msg<RestartDownload>();
		return true;
	}

	public void Dispose()
	{
		// Both jobs are completed before their buffers are freed, since either may still be using
		// _compressedData or _result.
		_serializeJh.Complete();
		_writeJh.Complete();
		_collatedCreatureData.Dispose();
		_compressedData.Dispose();
		_result.Dispose();
	}

	void CreatureUploadManager.IUpload.Update() { Update(); }

	class WaitOnSerialize : State
	{
		float _deadline;
		public override void Begin()
		{
			// The maximum time we will wait for the serialize task to complete.
			_deadline = Time.time + MAX_TIME_ALLOWED_FOR_SAVE_TASK;
		}

		public override void Update()
		{
			if (Parent._serializeJh.IsCompleted)
			{
				Parent._serializeJh.Complete();
				// A status code of zero means serialization succeeded; anything else ends in
				// Failed.
				if (Parent._result[0].StatusCode == 0)
				{
					Parent._hash = Parent._result[0].Md5Hash;
					Parent._serialized = true;
					string dir = CreatureManager.EnsureAndGetCreaturesDir(Parent._boardInfo);
					// The file write depends on the serialize job and runs while the network
					// states proceed; WaitOnFileWrite waits for it at the end.
					Parent._writeJh = WriteNativeListToFileStreamJob.Create(Parent._compressedData, Parent._result, dir).Schedule(Parent._serializeJh);
					SwitchState<RequestingUploadUrl>();
				}
				else
				{
					SwitchState<Failed>();
				}
			}
			else if (Time.time > _deadline)
			{
				SwitchState<Failed>();
			}
		}
	}

	class DelayStart : State
	{
		float _deadline;
		public override void Begin()
		{
			// A retry reuses the compressed data and hash from the first run once serialization
			// has succeeded; otherwise it waits on serialization again.
			_deadline = Time.time + Parent._delay;
		}

		public override void Update()
		{
			if (Time.time > _deadline)
			{
				if (Parent._serialized)
				{
					SwitchState<RequestingUploadUrl>();
				}
				else
				{
					SwitchState<WaitOnSerialize>();
				}
			}
		}
	}

	class RequestingUploadUrl : State
	{
		public override void Begin()
		{
			int retries = _maxRetries;
			// The MD5 hash is passed as an NGuid; the returned URL and token are kept for
			// UploadData and UpdateDbInfo.
			GarteTro.Api3.GetNonuniqueCreaturesUploadUrl(new NGuid(Parent._hash.Data), 2, Parent._boardInfo.Id.Value, Parent._boardInfo.CampaignId.Value,
			(resp)=> {
				if (resp.ResCode == 0)
				{
					Parent._uploadUri = resp.Url;
					Parent._uploadToken = resp.Token;
					SwitchState<UploadData>();
				}
				else
				{
					Debug.LogError("UploadNonUniqueCreaturesToBackendV0 failure point 0: " + resp.ResCode);
					SwitchState<Failed>();
				}
			},
			(e) => {
				Debug.LogError("UploadNonUniqueCreaturesToBackendV0 failure point 1");
				SwitchState<Failed>();
			},
			(we) =>
			{ 
				// This predicate answers true three times and then false, since the count goes 2,
				// 1, 0, then -1.
				retries--;
				return retries >= 0;
			},
			15);
		}
	}

	class UploadData : State
	{
		DumberUploader.Request _upload;
		public override void Begin()
		{
			// The upload carries the base64 form of the MD5 hash along with the compressed bytes.
			string base64Hash = System.Convert.ToBase64String(Parent._hash.ToArray());
			_upload = DumberUploader.S3(Parent._uploadUri, Parent._compressedData, base64Hash);
		}

		public override void Update()
		{
			// Polled every update until the uploader reports completion.
			if (_upload.HasCompleted)
			{
				if (_upload.CompletedSuccessfully)
				{
					SwitchState<UpdateDbInfo>();
				}
				else
				{
					Debug.LogError("UploadNonUniqueCreaturesToBackendV0 failure point 2: " + _upload.ErrorMessage);
					SwitchState<Failed>();
				}
			}
		}
	}

	class UpdateDbInfo : State
	{
		public override void Begin()
		{
			BoardInfo boardInfo = Parent._boardInfo;
			int retries = _maxRetries;
			Debug.Log("CommitNonuniqueCreaturesUpload");
			// Commits the upload using the token from RequestingUploadUrl; the retry predicate
			// matches the one in RequestingUploadUrl.
			GarteTro.Api3.CommitNonuniqueCreaturesUpload(boardInfo.Id.Value, boardInfo.CampaignId.Value, Parent._uploadToken, (resp) =>
			{
				if (resp.ResCode == 0)
				{
					SwitchState<WaitOnFileWrite>();
				}
				else
				{
					Debug.LogError("UploadNonUniqueCreaturesToBackendV0 failure point 3: " + resp.ResCode);
					SwitchState<Failed>();
				}
			},
			(e) => {
				Debug.LogError("UploadNonUniqueCreaturesToBackendV0 failure point 4");
				SwitchState<Failed>();
			},
			(we) =>
			{
				retries--;
				return retries >= 0;
			}, 15);
		}
	}

	class WaitOnFileWrite : State
	{
		public override void Update()
		{
			// Success waits for the local file write, so Succeeded means both the backend commit
			// and the file write have finished.
			if (Parent._writeJh.IsCompleted)
			{
				Parent._writeJh.Complete();
				SwitchState<Succeeded>();
			}
		}
	}

	class Succeeded : State
	{
	}

	class Failed : State
	{
		public Failed()
		{
			// The only way out of Failed shown here is a RestartDownload message, which Retry
			// sends.
			ListenAndSwitch<RestartDownload, DelayStart>();
		}
	}

	class RestartDownload : Message
	{
	}
}
