/*
 * Uploads compressed board sync data with a state machine: wait for the local compression, request
 * an upload URL and sync id, then upload the bytes. Unlike the sector upload, the constructor does
 * not begin the default state, so Start must be called first. Retry always declines, which makes
 * Failed final, and no state invokes the result callback; the caller checks HasCompleted and
 * HasSucceeded and then calls DeliverOnSuccess or DeliverOnFailure itself. Dispose releases the
 * compression data whatever the outcome.
 */
using System;
using UnityEngine;
using Bounce.Unmanaged;
using DataModel;

public class UploadSyncToBackend : StateM<UploadSyncToBackend>
{
    private const float MAX_TIME_ALLOWED_FOR_SAVE_TASK = 10f;
    private const int MAX_RETRIES = 3;

    private readonly CompressingSyncData _compressingSync;
    private readonly BoardInfo _info;
    private readonly Action<bool, string> _onResult;

    private string _uploadUri;
    private string _syncId;

    public bool HasCompleted => CurrentStateIs<Succeeded>() || CurrentStateIs<Failed>();
    public bool HasSucceeded => CurrentStateIs<Succeeded>();
    public bool NeedsSyncUI => false;

    public UploadSyncToBackend(CompressingSyncData compressingSync, BoardInfo boardInfo, Action<bool, string> onResult, bool noisy = false) : base(noisy)
    {
        AddState<WaitOnLocalSave>(defaultState: true);
        AddState<RequestingUploadUrl>();
        AddState<UploadData>();
        AddState<Succeeded>();
        AddState<Failed>();

        _compressingSync = compressingSync;
        _info = boardInfo;
        _onResult = onResult;
    }

    public void Start()
    {
        CurrentState.Begin();
    }

    /// <summary>
    /// Always false, so a failed sync is never restarted and the delay is ignored.
    /// </summary>
    public bool Retry(float delay)
    {
        return false;
    }

    /// <summary>
    /// Passes the sync id received with the upload URL, which is only set once that request has
    /// succeeded.
    /// </summary>
    public void DeliverOnSuccess()
    {
        _onResult(true, _syncId);
    }

    public void DeliverOnFailure()
    {
        _onResult(false, null);
    }

    public void Dispose()
    {
        _compressingSync.Dispose();
    }

    private class WaitOnLocalSave : State
    {
        private float _deadline;

        public override void Begin()
        {
            // Compression gets ten seconds from entering this state before the upload is marked
            // failed.
            _deadline = Time.time + MAX_TIME_ALLOWED_FOR_SAVE_TASK;
        }

        public override void Update()
        {
            if (Parent._compressingSync.HasCompleted)
            {
                if (Parent._compressingSync.CompletedSuccessfully)
                {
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

    private class RequestingUploadUrl : State
    {
        public override void Begin()
        {
            // The predicate below allows three retries (2, 1, 0), and none at all while
            // BackendManager.ShouldRetry is false.
            int urlRetries = MAX_RETRIES;

            GarteTro.Api3.SyncBoardGetUploadUrl(Parent._info.CampaignId.Value, _checksum: new NGuid(Parent._compressingSync.Md5Hash.Data), BackendManager.SessionId, resp =>
            {
                if (resp.Success)
                {
                    Parent._uploadUri = resp.Url;
                    Parent._syncId = resp.SyncId;
                    SwitchState<UploadData>();
                }

                else
                {
                    Debug.LogError("UploadBoardToBackend failure point 0");
                    SwitchState<Failed>();
                }
            }, e => 
            {
                SwitchState<Failed>();
            }, we =>
            {
                urlRetries--;
                return BackendManager.ShouldRetry && (urlRetries >= 0);
            }, timeout: 15f);
        }
    }

    private class UploadData : State
    {
        private DumberUploader.Request _upload;

        public override void Begin()
        {
            var md5B64 = Convert.ToBase64String(Parent._compressingSync.Md5Hash.ToArray());

            _upload = DumberUploader.S3(Parent._uploadUri, Parent._compressingSync.CompressedData, md5B64);
        }

        public override void Update()
        {
            if (_upload.HasCompleted)
            {
                if (_upload.CompletedSuccessfully)
                {
                    // Success here needs only the upload; there is no commit step as in the sector
                    // upload.
                    SwitchState<Succeeded>();
                }

                else
                {
                    Debug.LogError("UploadSyncToBackend failure point 2.\n" + _upload.ErrorMessage);
                    SwitchState<Failed>();
                }
            }
        }
    }

    /// <summary>
    /// Both end states are empty because results are delivered by the caller, not on entry.
    /// </summary>
    private class Succeeded : State { }

    private class Failed : State { }
}
