/*
 * Saves and uploads a board's non-unique creatures as a state machine polled through
 * IUpload.Update. The constructor schedules the serialize-and-compress job; WaitOnSerialize then
 * polls it and, on success, schedules a file write of the compressed bytes that runs alongside the
 * network steps. RequestingUploadUrl gets a URL and token keyed by the MD5 hash, UploadData sends
 * the compressed bytes, UpdateDbInfo commits with the token, and WaitOnFileWrite holds Succeeded
 * back until the local write is done. Any failure goes to Failed, from which Retry restarts
 * through DelayStart.
 */
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using GarteTro;
using NetMiniZ;
using static BrSerialize;
using System;
using System.IO;
using System.Linq;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

/// <summary>
/// Uploads nonunique creatures attached to a board to the back end. 
/// Will serialize them into a compressed data and save it before uploading. 
/// </summary>
public class UploadNonUniqueCreaturesToBackendV1 : StateM<UploadNonUniqueCreaturesToBackendV1>, CreatureUploadManager.IUpload, IDisposable
{
    /// <summary>
    /// Seconds of Time.time, counted from WaitOnSerialize.Begin, before an unfinished serialize job
    /// counts as failure.
    /// </summary>
    private const float MAX_TIME_ALLOWED_FOR_SAVE_TASK = 10f;
    /// <summary>
    /// Used both as the budget for full restarts and as the per-request retry budget in the two API
    /// calls.
    /// </summary>
    private const int _maxRetries = 3;
    private int _fullRetriesRemaining = _maxRetries;

    private CollatedCreatureDataV1 _collatedCreatureData;
    public bool HasCompleted => CurrentStateIs<Succeeded>() || CurrentStateIs<Failed>();
    public bool HasSucceeded => CurrentStateIs<Succeeded>();
    private JobHandle _serializeJh;
    private JobHandle _writeJh;
    private NativeList<byte> _compressedData;
    private NativeArray<CompressStatusAndMd5HashPair> _result;
    /// <summary>
    /// Set once compression succeeds so a restart skips serialization and reuses _hash and
    /// _compressedData.
    /// </summary>
    private bool _serialized;

    // this is the md5 has of the compressed data
    private MD5 _hash;

    /// <summary>
    /// Written by Retry and read by DelayStart.Begin.
    /// </summary>
    private float _delay;

    // from requesting upload url
    private string _uploadUri;
    private string _uploadToken;

    private readonly BoardInfo _boardInfo;

    public UploadNonUniqueCreaturesToBackendV1(BoardInfo boardInfo, CollatedCreatureDataV1 collatedCreatureData, bool noisy = false) : base(noisy)
    {
        AddState<DelayStart>();
        AddState<WaitOnSerialize>(true);
        AddState<RequestingUploadUrl>();
        AddState<UploadData>();
        AddState<UpdateDbInfo>();
        AddState<WaitOnFileWrite>();
        AddState<Succeeded>();
        AddState<Failed>();
        _boardInfo = boardInfo;
        _collatedCreatureData = collatedCreatureData;

        const int initialListCapacity = 16384;
        // Only the job uses this writer; its buffer is released through the Dispose scheduled
        // against the job handle.
        Writer writer = new Writer(new NativeList<byte>(initialListCapacity, Allocator.Persistent));
        _compressedData = new NativeList<byte>(initialListCapacity, Allocator.Persistent);

        // One slot, filled by the serialize job and also handed to the file-write job.
        _result = new NativeArray<CompressStatusAndMd5HashPair>(1, Allocator.Persistent);
        NativeArray<byte> tmp = MiniZ.MakeCompressionTempBuffer(Allocator.Persistent);
        // The job reads the collated data through its handle, and Dispose frees that same object
        // only after completing this handle.
        _serializeJh = SerializeNonUniqueCreaturesJobV1.Create(writer, _compressedData, _result, tmp, collatedCreatureData).Schedule();

        // technically we can dispose these early once the job is scheduled, but i included the dependency in it anyways. 
        writer.Dispose(_serializeJh);
        tmp.Dispose(_serializeJh);


        // Begins the initial state, which sets the serialize deadline.
        CurrentState.Begin();
    }

    public bool Retry(float delay)
    {
        // With a budget of 3, the first two calls return true and the third returns false, so at
        // most two restarts happen.
        _fullRetriesRemaining--;
        if (_fullRetriesRemaining == 0)
        {
            return false;
        }
        _delay = delay;

        // assuming we were in Failure State already
        CurrentState.Msg<RestartDownload>();

        return true;
    }

    public void Dispose()
    {
        // Both jobs reference _compressedData and _result, so they must finish before those
        // buffers are freed; completing a never-scheduled default handle does nothing.
        _serializeJh.Complete();
        _writeJh.Complete();
        _collatedCreatureData.Dispose();
        _compressedData.Dispose();
        _result.Dispose();
    }

    void CreatureUploadManager.IUpload.Update()
    {
        Update();
    }

    class WaitOnSerialize : State
    {
        private float _deadline;

        public override void Begin()
        {
            _deadline = Time.time + MAX_TIME_ALLOWED_FOR_SAVE_TASK;
        }

        public override void Update()
        {
            if (Parent._serializeJh.IsCompleted)
            {
                // Complete must be called before the main thread reads _result written by the job.
                Parent._serializeJh.Complete();

                if (Parent._result[0].StatusCode == MiniZ.CompressResult.OK)
                {
                    Parent._hash = Parent._result[0].Md5Hash;
                    Parent._serialized = true;

                    string creaturePath = CreatureManager.EnsureAndGetCreaturesDir(Parent._boardInfo);
                    // Scheduled after the serialize job and only waited on in WaitOnFileWrite, so
                    // the disk write overlaps the network requests.
                    Parent._writeJh = WriteNativeListToFileStreamJob.Create(Parent._compressedData, Parent._result, creaturePath).Schedule(Parent._serializeJh);
                    SwitchState<RequestingUploadUrl>();
                }
                else
                {
                    SwitchState<Failed>();
                }
            }
            else if (Time.time > _deadline)
            {
                // The job is left running here; Dispose completes it later.
                SwitchState<Failed>();
            }
        }
    }

    class DelayStart : State
    {
        private float _deadline;

        public override void Begin()
        {
            // A restart after successful serialization reuses the hash and compressed data from the
            // first run.
            _deadline = Time.time + Parent._delay;
        }

        public override void Update()
        {
            if (Time.time > _deadline)
            {
                if (Parent._serialized)
                    SwitchState<RequestingUploadUrl>();
                else
                    SwitchState<WaitOnSerialize>();
            }
        }
    }

    class RequestingUploadUrl : State
    {
        public override void Begin()
        {
            int retries = _maxRetries;
            // The compressed data's hash is sent as a GUID built from its 16 bytes.
            GarteTro.Api3.GetNonuniqueCreaturesUploadUrl(
                new Bounce.Unmanaged.NGuid(Parent._hash.Data),
                2,
                Parent._boardInfo.Id.Value,
                Parent._boardInfo.CampaignId.Value,
                (resp) =>
                {
                    if (resp.ResCode == ResCode.Ok)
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
                (e) =>
                {
                    Debug.LogError("UploadNonUniqueCreaturesToBackendV0 failure point 1");
                    SwitchState<Failed>();
                },
                (we) =>
                {
                    // Called on each web error: retries goes 3→2, 2→1, 1→0 and returns true, then
                    // 0→-1 returns false, allowing three retries.
                    retries--;
                    return retries >= 0;
                }, timeout: 15);
        }
    }

    class UploadData : State
    {
        private DumberUploader.Request _upload;

        public override void Begin()
        {
            // The MD5 is sent Base64 encoded with the upload alongside the compressed bytes.
            var hashStr = Convert.ToBase64String(Parent._hash.ToArray());
            _upload = DumberUploader.S3(Parent._uploadUri, Parent._compressedData, hashStr);
        }

        public override void Update()
        {
            if (_upload.HasCompleted)
            {
                if (_upload.CompletedSuccessfully)
                    SwitchState<UpdateDbInfo>();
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
            var boardInfo = Parent._boardInfo;

            int retries = _maxRetries;
            Debug.Log("CommitNonuniqueCreaturesUpload");
            GarteTro.Api3.CommitNonuniqueCreaturesUpload(
                boardInfo.Id.Value,
                boardInfo.CampaignId.Value,
                Parent._uploadToken,
                (resp) =>
                {
                    if (resp.ResCode == ResCode.Ok)
                    {
                        // The server commit is done, but success still waits on the local file
                        // write.
                        SwitchState<WaitOnFileWrite>();
                    }
                    else
                    {
                        Debug.LogError("UploadNonUniqueCreaturesToBackendV0 failure point 3: " + resp.ResCode);
                        SwitchState<Failed>();
                    }
                },
                (e) =>
                {
                    Debug.LogError("UploadNonUniqueCreaturesToBackendV0 failure point 4");
                    SwitchState<Failed>();
                }, 
                (we) =>
                {
                    retries--;
                    return retries >= 0;
                }, timeout: 15);
        }
    }

    class WaitOnFileWrite : State
    {
        public override void Update()
        {
            if (Parent._writeJh.IsCompleted)
            {
                // Completing here makes the write job's results visible before Succeeded is
                // entered.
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
            // Failed does nothing on its own; only a Retry message moves it on.
            ListenAndSwitch<RestartDownload, DelayStart>();
        }
    }

    class RestartDownload : Message
    {
    }

}
