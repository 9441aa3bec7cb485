/*
 * Uploads one serialized board sector through a small state machine: wait for serialization,
 * request an upload URL and token, upload the compressed bytes, then commit the upload so the
 * backend records it. Any failing step moves to Failed, which waits for a restart message that
 * Retry sends; DelayStart then waits the given delay and resumes at the earliest step still
 * needed. The serializer's hash, format, data and history id are read across all states, and the
 * URL and token pass from the request step to the later ones. The success and failure callbacks
 * are invoked from inside states, and Dispose must be called afterwards to release the serializer.
 */
using System;
using UnityEngine;
using Bounce.Unmanaged;

public class UploadSectorToBackend : StateM<UploadSectorToBackend>
{
    private const float MAX_TIME_ALLOWED_FOR_SAVE_TASK = 10f;
    private const int _maxRetries = 3;

    /// <summary>
    /// Counts whole-pipeline restarts left, starting at 3; each Retry call takes one, so only two
    /// calls restart before the third gives up.
    /// </summary>
    private int _fullRetriesRemaining = _maxRetries;
    private readonly SectorSerializer _sectorSectorSerializer;
    private float _delay;
    /// <summary>
    /// Set once the serializer has been completed, so a restart does not wait on it or call
    /// Complete on it again.
    /// </summary>
    private bool _serializeCompleted;
    private string _uploadUri;
    private string _uploadToken;
    private System.Action _onSuccess;
    private System.Action _onFailure;

    public bool HasCompleted => CurrentStateIs<Succeeded>() || CurrentStateIs<Failed>();
    public bool HasSucceeded => CurrentStateIs<Succeeded>();

    public BoardInfo BoardInfo;
    public DataModel.SubBoardSectorId SubBoardSectorId;

    /// <summary>
    /// The default state is WaitOnSerialize and Begin is called at the end, so the upload starts as
    /// soon as the object is constructed.
    /// </summary>
    public UploadSectorToBackend(in SectorUploadManager.Modified data, System.Action onSuccess = null, System.Action onFailure = null, bool noisy = false) : base(noisy)
    {
        AddState<DelayStart>();
        AddState<WaitOnSerialize>(defaultState: true);
        AddState<RequestingUploadUrl>();
        AddState<UploadData>();
        AddState<UpdateDbInfo>();
        AddState<Succeeded>();
        AddState<Failed>();

        BoardInfo = data.BoardInfo;
        SubBoardSectorId = data.Id;
        _sectorSectorSerializer = data.SectorSerializer;
        _onSuccess = onSuccess;
        _onFailure = onFailure;

        CurrentState.Begin();
    }

    /// <summary>
    /// Trace: 3 becomes 2 and the machine restarts, 2 becomes 1 and it restarts again, 1 becomes 0
    /// and it returns false without restarting. At that point the failure callback fires here if
    /// the machine is already in Failed.
    /// </summary>
    public bool Retry(float delay)
    {
        _fullRetriesRemaining--;

        if (_fullRetriesRemaining == 0)
        {
            if (CurrentStateIs<Failed>())
            {
                _onFailure?.Invoke();
            }

            return false;
        }

        _delay = delay;

        // Only Failed is shown listening for this message; it switches to DelayStart, which reads
        // the delay stored just above.
        CurrentState.Msg<RestartDownload>();

        return true;
    }

    /// <summary>
    /// Without a success the serializer is told to return its state for this board before being
    /// disposed; the serializer is disposed in both cases.
    /// </summary>
    public void Dispose()
    {
        if(!HasSucceeded)
        {
            _sectorSectorSerializer.ReturnStateOnFailure(BoardInfo);
        }

        _sectorSectorSerializer.Dispose();
    }

    private class WaitOnSerialize : State
    {
        private float _deadline;

        public override void Begin()
        {
            // Serialization gets ten seconds from entering this state; past that the upload fails,
            // though a restart can wait on it again.
            _deadline = Time.time + MAX_TIME_ALLOWED_FOR_SAVE_TASK;
        }

        public override void Update()
        {
            if(Parent._sectorSectorSerializer.HasCompleted)
            {
                Parent._sectorSectorSerializer.Complete();
                Parent._serializeCompleted = true;

                if(Parent._sectorSectorSerializer.CompletedSuccessfully)
                {
                    SwitchState<RequestingUploadUrl>();
                }

                else
                {
                    SwitchState<Failed>();
                }
            }

            else if(Time.time > _deadline)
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
            _deadline = Time.time + Parent._delay;
        }

        public override void Update()
        {
            // A restart goes straight to requesting a new URL when serialization succeeded. The
            // serialized data and its hash from the first run are reused, not rebuilt; one that
            // timed out is waited on again.
            if (Time.time > _deadline)
            {
                if (!Parent._serializeCompleted)
                {
                    SwitchState<WaitOnSerialize>();
                }

                else if (Parent._sectorSectorSerializer.CompletedSuccessfully)
                {
                    SwitchState<RequestingUploadUrl>();
                }

                else
                {
                    SwitchState<Failed>();
                }
            }
        }
    }

    private class RequestingUploadUrl : State
    {
        public override void Begin()
        {
            // Each call of the retry predicate below decrements this counter, so it answers true
            // three times (2, 1, 0) and false on the fourth call.
            int retries = _maxRetries;

            // The MD5 hash bytes are sent as the checksum wrapped in an NGuid; the same hash is
            // later base64-encoded for the upload itself.
            GarteTro.Api3.GetSectorUploadUrl(
              _checksum: new NGuid(Parent._sectorSectorSerializer.Md5Hash.Data),
              _format: Parent._sectorSectorSerializer.Format,
              _nonCritBoardId: Parent.BoardInfo.Id.Value,
              _nonCritCampaignId: Parent.BoardInfo.CampaignId.Value,
              Parent.SubBoardSectorId.AsUInt,
              resp =>
              {
                  // A response code of zero is the only success; the returned URL and token are
                  // stored for the upload and commit steps.
                  if (resp.ResCode == 0)
                  {
                      Parent._uploadUri = resp.Url;
                      Parent._uploadToken = resp.Token;
                      SwitchState<UploadData>();
                  }

                  else
                  {
                      Debug.LogError("UploadSectorToBackend failure point 0: " + resp.ResCode);
                      SwitchState<Failed>();
                  }
              },
              e =>
              {
                  Debug.LogError("UploadSectorToBackend failure point 1");
                  SwitchState<Failed>();
              }, we => 
              {
                  retries--;
                  return retries >= 0;
              }, timeout: 15);
        }
    }

    private class UploadData : State
    {
        private DumberUploader.Request _upload;

        public override void Begin()
        {
            // The upload is started once on entry, and Update polls it every frame until it
            // finishes.
            var md5B64 = Convert.ToBase64String(Parent._sectorSectorSerializer.Md5Hash.ToArray());

            _upload = DumberUploader.S3(Parent._uploadUri, Parent._sectorSectorSerializer.CompressedData, md5B64);
        }

        public override void Update()
        {
            if (_upload.HasCompleted)
            {
                if (_upload.CompletedSuccessfully)
                {
                    SwitchState<UpdateDbInfo>();
                }

                else
                {
                    Debug.LogError("UploadSectorToBackend failure point 2: " + _upload.ErrorMessage);
                    SwitchState<Failed>();
                }
            }
        }
    }

    private class UpdateDbInfo : State
    {
        public override void Begin()
        {
            BoardInfo b = Parent.BoardInfo;
            // Same retry budget as the URL request: three retries, then the predicate returns
            // false.
            int retries = _maxRetries;

            Debug.Log($"CommitSectorUpload: globalId={Parent._sectorSectorSerializer.GlobalHistoryId}");
            
            GarteTro.Api3.CommitSectorUpload(
              _isStateFile:        !Parent._sectorSectorSerializer.FullPersist,
              _mostRecentGlobalId:    Parent._sectorSectorSerializer.GlobalHistoryId,
              _nonCritBoardId:     b.Id.Value,
              _nonCritCampaignId:  b.CampaignId.Value,
              _uploadToken:       Parent._uploadToken,
              resp =>
              {
                  if (resp.ResCode == 0)
                  {
                      SwitchState<Succeeded>();
                  }

                  else
                  {
                      Debug.LogError("UploadSectorToBackend failure point 3: " + resp.ResCode);
                      SwitchState<Failed>();
                  }
              },
              e =>
              {
                  Debug.LogError("UploadSectorToBackend failure point 4");
                  SwitchState<Failed>();
              }, we =>
              {
                  retries--;
                  return retries >= 0;
              }, timeout: 15);
        }
    }

    private class Succeeded : State
    {
        public override void Begin()
        {
            // The success callback fires on entering Succeeded, before any caller sees
            // HasSucceeded become true.
            Parent._onSuccess?.Invoke();
        }
    }

    private class Failed : State
    {
        public Failed()
        {
            ListenAndSwitch<RestartDownload, DelayStart>();
        }

        public override void Begin()
        {
            // The failure callback fires here only if Retry has already run the counter down to
            // zero; otherwise Failed waits for a restart.
            if(Parent._fullRetriesRemaining == 0)
            {
                Parent._onFailure?.Invoke();
            }
        }
    }

    private class RestartDownload : Message { }
}
