/*
 * Runs a state machine that serializes and compresses collated non-unique creature data, uploads
 * it to the backend and writes it to the board's local creatures folder. The constructor schedules
 * the serialize job at once. WaitOnSerialize then stores the hash and schedules the file write
 * behind that job. The flow continues by requesting an upload URL, uploading the bytes, committing
 * with the returned token and waiting on the write. The states share data through fields on the
 * parent: the hash, the compressed buffer, the URI and the token. Any failure lands in Failed,
 * from which Retry can restart through DelayStart.
 */
using System;
using System.Runtime.CompilerServices;
using GarteTro;
using Bounce.TaleSpire.AssetManagement;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

/**
 * v0 - nonUnique
 */
public class UploadNonUniqueCreaturesToBackendV0 : StateM<UploadNonUniqueCreaturesToBackendV0>, CreatureUploadManager.IUpload, IDisposable
{
    /// <summary>
    /// Seconds that WaitOnSerialize allows the serialize job before switching to Failed.
    /// </summary>
    private const float MAX_TIME_ALLOWED_FOR_SAVE_TASK = 10f;
    /// <summary>
    /// Also used as the retry budget for each of the two API calls.
    /// </summary>
    private const int _maxRetries = 3; // full process

    private int _fullRetriesRemaining = _maxRetries;
    
    /// <summary>
    /// Failed counts as completed even though Retry can later move the machine out of it.
    /// </summary>
    public bool HasCompleted => CurrentStateIs<Succeeded>() || CurrentStateIs<Failed>();
    public bool HasSucceeded => CurrentStateIs<Succeeded>();

    private CollatedCreatureDataV0 _collatedCreatureData;

    /// <summary>
    /// _writeJh stays default until serialization succeeds; Dispose completes both handles before
    /// freeing the buffers they use.
    /// </summary>
    private JobHandle _serializeJh;
    private JobHandle _writeJh;

    private NativeList<byte> _compressedData;
    private NativeArray<CompressStatusAndMd5HashPair> _result;
    private Bounce.Unmanaged.MD5 _hash;
    private bool _serialized;

    private float _delay;
    
    // Stored here for end of the pipeline requests
    private string _uploadUri;
    private string _uploadToken;

    private readonly BoardInfo _boardInfo;

    public UploadNonUniqueCreaturesToBackendV0(BoardInfo boardInfo, CollatedCreatureDataV0 collatedCreatureData, bool noisy = false)
        : base(noisy)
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

        // The writer and tempBuffer are needed only by the job, so their disposal is chained to
        // its handle rather than waiting here.
        var writer = new BrSerialize.Writer(new NativeList<byte>(16384, Allocator.Persistent));
        _compressedData = new NativeList<byte>(16384, Allocator.Persistent);
        _result = new NativeArray<CompressStatusAndMd5HashPair>(1, Allocator.Persistent);
        var tempBuffer = NetMiniZ.MiniZ.MakeCompressionTempBuffer(Allocator.Persistent);
        _serializeJh = SerializeNonUniqueCreaturesJobV0.Create(writer, _compressedData, _result, tempBuffer, collatedCreatureData).Schedule();
        writer.Dispose(_serializeJh);
        tempBuffer.Dispose(_serializeJh);

        // Begin is invoked directly so the starting state's setup runs at construction.
        CurrentState.Begin();
    }

    /// <summary>
    /// Starting from 3, the first and second calls decrement to 2 and 1 and restart; the third
    /// reaches 0 and returns false, so at most two restarts happen. The message is acted on by
    /// Failed, which listens for it.
    /// </summary>
    public bool Retry(float delay)
    {
        if (--_fullRetriesRemaining == 0)
            return false;

        _delay = delay;
        CurrentState.Msg<RestartDownload>();
        return true;
    }

    /// <summary>
    /// Both jobs are completed first because they still reference _compressedData and _result.
    /// _collatedCreatureData is disposed here too, so this object owns it.
    /// </summary>
    public void Dispose()
    {
        _serializeJh.Complete();
        _writeJh.Complete();
        _collatedCreatureData.Dispose();
        _compressedData.Dispose();
        _result.Dispose();
    }

    void CreatureUploadManager.IUpload.Update()
    {
        base.Update();
    }

    ////////////////////////////////////////

    private class WaitOnSerialize : State
    {
        private float _deadline;

        public override void Begin()
        {
            // Set on each entry, so a restart gives a still-running job a fresh ten seconds.
            _deadline = Time.time + MAX_TIME_ALLOWED_FOR_SAVE_TASK;
        }

        public override void Update()
        {
            if (Parent._serializeJh.IsCompleted)
            {
                // Complete must run before _result is read, even after IsCompleted is true, so the
                // main thread regains access to the job's data.
                Parent._serializeJh.Complete();
                if (Parent._result[0].StatusCode == 0)
                {
                    Parent._hash = Parent._result[0].Md5Hash;
                    Parent._serialized = true;

                    // Setup the write job and schedule it so it starts while we go off to talk to the network.
                    var creatureDir = CreatureManager.EnsureAndGetCreaturesDir(Parent._boardInfo);
                    // Scheduled with the serialize handle as its dependency, so it runs while the
                    // network states proceed; WaitOnFileWrite joins it at the end.
                    Parent._writeJh = WriteNativeListToFileStreamJob.Create(Parent._compressedData, Parent._result, creatureDir).Schedule(Parent._serializeJh);
                    
                    SwitchState<RequestingUploadUrl>();
                }
                else
                {
                    // All failure just know we weren't happy
                    SwitchState<Failed>();
                }

            }
            else if (Time.time > _deadline)
            {
                SwitchState<Failed>();
            }
        }
    }

    private class DelayStart : State
    {
        private float _deadline;

        public override void Begin()
        {
            // A retry after a finished serialize starts at the upload address request rather than
            // serializing again, reusing the compressed data and hash from the first pass.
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

    private class RequestingUploadUrl : State
    {
        public override void Begin() 
        {
            // Local budget captured by the retry predicate, which returns true on its first three
            // calls and false after that.
            var retries = _maxRetries;
            
            // The MD5 bytes are wrapped as an NGuid to pass as the request's hash argument.
            Api3.GetNonuniqueCreaturesUploadUrl(
                new Bounce.Unmanaged.NGuid(Parent._hash.Data),
                2,
                Parent._boardInfo.Id.Value,
                Parent._boardInfo.CampaignId.Value,
                (resp) =>
                {
                    if (resp.ResCode == 0)
                    {
                        // The URI and token are stored on the parent because UploadData and
                        // UpdateDbInfo read them as separate states.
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
                (we) => --retries >= 0,
                15f);
        }
    }

    private class UploadData : State
    {
        private DumberUploader.Request _upload;

        public override void Begin()
        {
            // The upload receives the hash as base64 text alongside the compressed buffer.
            var csMd5String = Convert.ToBase64String(Parent._hash.ToArray());
            _upload = DumberUploader.S3(Parent._uploadUri, Parent._compressedData, csMd5String);
        }

        public override void Update()
        {
            // Polled every update with no deadline, so this state lasts until the request reports
            // completion.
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

    private class UpdateDbInfo : State
    {
        public override void Begin()
        {
            var board = Parent._boardInfo;
            var retries = _maxRetries;
            
            Debug.Log("CommitNonuniqueCreaturesUpload");
            Api3.CommitNonuniqueCreaturesUpload(
                board.Id.Value,
                board.CampaignId.Value,
                Parent._uploadToken,
                resp =>
                {
                    if (resp.ResCode == 0)
                    {
                        // The backend step is done, but success still waits for the local file
                        // write started after serialization.
                        SwitchState<WaitOnFileWrite>();
                    } 
                    else 
                    {
                        Debug.LogError("UploadNonUniqueCreaturesToBackendV0 failure point 3: " + resp.ResCode);
                        SwitchState<Failed>();
                    }
                },
                e =>
                {
                    Debug.LogError("UploadNonUniqueCreaturesToBackendV0 failure point 4");
                    SwitchState<Failed>();
                },
                (we) => --retries >= 0,
                15f);
        }
    }

    private class WaitOnFileWrite : State
    {
        public override void Update()
        {
            // Polled every update; the write job was scheduled back in WaitOnSerialize.
            if (Parent._writeJh.IsCompleted)
            {
                Parent._writeJh.Complete();
                SwitchState<Succeeded>();
            }
        }
    }

    private class Succeeded : State
    {
    }

    private class Failed : State
    {
        public Failed()
        {
            // Registers the restart path: a RestartDownload message sent by Retry moves a failed
            // upload into DelayStart.
            ListenAndSwitch<RestartDownload, DelayStart>();
        }
    }
    
    private class RestartDownload : Message {}
}
