/*
 * Loads what a board needs before it opens: its stored state from the backend, an optional file of
 * non-unique creatures, and notice that the campaign's unique creatures and markers are available.
 * The board state response becomes a BoardInitState. A URL in the response sends the machine
 * through a cached download named by checksum, and a blank URL skips that step. The last waiting
 * state succeeds once both campaign callbacks have fired, or fails after twenty seconds. Cancel or
 * Dispose moves any active state to Failed and makes pending backend callbacks do nothing.
 */
using System;
using System.IO;
using DataModel;
using UnityEngine;
using GarteTro;
using Bounce.Unmanaged;

/// <summary>
/// Immutable bundle of the values a board starts with, filled from the backend response in
/// FetchingInfo.
/// </summary>
public readonly struct BoardInitState
{
  public readonly ulong MostRecentGlobalId;
  public readonly AtmosphereData Atmosphere;
  public readonly byte BoardMatColorIndex;
  public readonly WaterState WaterState;
  public readonly float North;

  public BoardInitState(ulong mostRecentGlobalId, AtmosphereData atmosphere, byte boardMatColorIndex, WaterState waterState, float north)
  {
    MostRecentGlobalId = mostRecentGlobalId;
    Atmosphere = atmosphere;
    BoardMatColorIndex = boardMatColorIndex;
    WaterState = waterState;
    North = north;
  }
}

internal class FetchBoardState : StateM<FetchBoardState>
{
  /// <summary>
  /// Counted against Time.time from when the awaiting state begins, not from construction.
  /// </summary>
  private const float FETCH_CAMPAIGN_STATE_TIMEOUT = 20; // seconds
  public readonly BoardInfo BoardInfo;

  /// <summary>
  /// Checked inside backend callbacks, which may run after the machine has already switched to
  /// Failed through CancelFetch.
  /// </summary>
  private bool _cancelled;
  private int _retriesRemaining;
  private string _nonUniqueCreaturesUrl;
  private MD5 _nonUniqueCreaturesChecksum;
  /// <summary>
  /// Set by campaign callbacks registered in the constructor, so either flag may already be true
  /// before the awaiting state starts.
  /// </summary>
  private bool _uniqueCreaturesReady;
  private bool _markersReady;

  public bool HasCompleted => CurrentStateIs<Succeeded>() || CurrentStateIs<Failed>();
  public bool HasSucceeded => CurrentStateIs<Succeeded>();

  public BoardInitState BoardInitState { get; private set; }
  public string NonUniqueCreatureFilePath { get; private set; }

  public FetchBoardState(BoardInfo boardInfo, bool noisy = false) : base(noisy)
  {
    BoardInfo = boardInfo;

    AddState<FetchingInfo>(defaultState: true);
    AddState<DownloadingNonUniqueCreatures>();
    AddState<AwaitingCampaignState>();
    AddState<Succeeded>();
    AddState<Failed>();

    // Registered before the first state begins, so readiness is recorded whatever state the fetch
    // is in when it arrives.
    CampaignSessionManager.AwaitUniqueCreatures(() =>
    {
      _uniqueCreaturesReady = true;
    });
    CampaignSessionManager.AwaitMarkers(() =>
    {
      _markersReady = true;
    });

    CurrentState.Begin();
  }

  public void Dispose()
  {
    Cancel();
  }
  public void Cancel()
  {
    _cancelled = true;
    // The flag covers pending callbacks. The message moves the current active state to Failed, and
    // the end states ignore it.
    Msg<CancelFetch>();
  }

  private class CancelFetch : Message
  {
  }

  private class FetchingInfo : State
  {
    public FetchingInfo()
    {
      ListenAndSwitch<CancelFetch, Failed>();
    }

    public override void Begin()
    {
      // Reset on every Begin. The predicate below compares before decrementing, so 3, 2 and 1
      // allow a retry and 0 stops: at most three retries.
      Parent._retriesRemaining = 3;

      GarteTro.Api5.GetBoardState(Parent.BoardInfo.Id.Value,
        resp =>
        {
          if (Parent._cancelled)
          {
            return;
          }

          // Any non-zero response code goes straight to Failed.
          if (resp.ResCode == 0)
          {
            var boardState = resp.BoardState;
            var atmosResp = boardState.Atmosphere;
            var waterResp = atmosResp?.WaterState;

            // A missing atmosphere falls back to the default data; an atmosphere with no water
            // block gets zero for each water field.
            var atmosphere = atmosResp == null
                ? AtmosphereManager.GetDefaultAtmosphereData()
                : new()
                {
                  music = atmosResp.Music,
                  musicVolume = atmosResp.MusicVolume,
                  ambientMusic = atmosResp.AmbientMusic,
                  ambientVolume = atmosResp.AmbientVolume,

                  dayCycle = atmosResp.DayCycle,
                  timeOfDay = atmosResp.TimeOfDay,
                  sunDirection = atmosResp.SunDirection,

                  posteffect = atmosResp.PostEffect,
                  postEffectAmount = atmosResp.PostEffectAmount,
                  fogMultiplier = atmosResp.FogMultiplier,

                  waterKind = waterResp?.WaterKind ?? 0,
                  waterDepth = waterResp?.WaterDepth ?? 0,
                  waterFogFactor = waterResp?.WaterFogFactor ?? 0,

                  exposure = atmosResp.Exposure
                };
            // The board-level water state is read apart from the atmosphere's copy and becomes the
            // struct default when absent.
            var waterState = boardState.WaterState == null ? default : new WaterState(
              boardState.WaterState.WaterKind,
              boardState.WaterState.WaterDepth,
              boardState.WaterState.WaterFogFactor);
            Parent.BoardInitState = new BoardInitState(
              Convert.ToUInt64(boardState.MostRecentGlobalId),
              atmosphere,
              boardState.BoardMatColorIndex,
              waterState,
              boardState.North);
            // A blank URL means the board has no non-unique creature file. The fetch then goes
            // straight to waiting for unique creatures and markers.
            if (string.IsNullOrWhiteSpace(boardState.Url))
            {
              SwitchState<AwaitingCampaignState>();
            }
            else
            {
              Parent._nonUniqueCreaturesUrl = boardState.Url;
              // The checksum is passed to the downloader and also names the cached file in the
              // next state.
              Parent._nonUniqueCreaturesChecksum = new MD5(boardState.Checksum.Data);
              SwitchState<DownloadingNonUniqueCreatures>();
            }
          }
          else
          {
            SwitchState<Failed>();
          }
        },
        e =>
        {
          if (Parent._cancelled)
          {
            return;
          }
          SwitchState<Failed>();
        },
        we =>
        {
          // Cancellation also stops any further retries.
          if (Parent._cancelled)
          {
            return false;
          }
          return Parent._retriesRemaining-- != 0;
        }
      );
    }
  }

  private class DownloadingNonUniqueCreatures : State
  {
    private DumberDownloader.Request _downloadRequest;
    private string _tmpFilePath;
    private string _finalFilePath;

    public DownloadingNonUniqueCreatures()
    {
      ListenAndSwitch<CancelFetch, Failed>();
    }

    public override void Begin()
    {
      var creaturesDir = CreatureManager.EnsureAndGetCreaturesDir(Parent.BoardInfo);
      // The cache file is named by checksum, so a repeat fetch of an unchanged file finds it
      // already present and skips the download.
      _finalFilePath = Path.Combine(creaturesDir, Parent._nonUniqueCreaturesChecksum.ToString());

      if (File.Exists(_finalFilePath))
      {
        // Don't need to re-download creatures if the file already exists in the cache
        Parent.NonUniqueCreatureFilePath = _finalFilePath;
        SwitchState<AwaitingCampaignState>();
      }
      else
      {
        // The download goes to a temp file and is moved into the cache only once complete, so the
        // checksum path exists only for finished downloads.
        _tmpFilePath = Path.GetTempFileName();
        _downloadRequest = DumberDownloader.S3(Parent._nonUniqueCreaturesUrl, _tmpFilePath, Parent._nonUniqueCreaturesChecksum);
      }
    }

    public override void Update()
    {
      // Only reached when a download was started; the cached case switches away in Begin.
      if (_downloadRequest.HasCompleted)
      {
        if (_downloadRequest.CompletedSuccessfully)
        {
          File.Move(_tmpFilePath, _finalFilePath);
          Parent.NonUniqueCreatureFilePath = _finalFilePath;
          SwitchState<AwaitingCampaignState>();
        }
        else
        {
          // This failure is logged with the URL and the downloader's error text.
          Debug.LogError($"Board download failed ({Parent._nonUniqueCreaturesUrl}):\n{_downloadRequest.ErrorMessage}");
          SwitchState<Failed>();
        }
      }
    }
  }

  private class AwaitingCampaignState : State
  {
    private float _deadline;

    public AwaitingCampaignState()
    {
      ListenAndSwitch<CancelFetch, Failed>();
    }

    public override void Begin()
    {
      // For example, entering at Time.time 100 gives a deadline of 120.
      _deadline = Time.time + FETCH_CAMPAIGN_STATE_TIMEOUT;
    }

    public override void Update()
    {
      // Readiness is checked before the deadline, so both flags being set on the deadline's update
      // still counts as success.
      if (Parent._uniqueCreaturesReady && Parent._markersReady)
      {
        SwitchState<Succeeded>();
      }
      else if (Time.time > _deadline)
      {
        SwitchState<Failed>();
      }
    }
  }

  private class Succeeded : State
  {
    public Succeeded()
    {
      // The end states ignore a late CancelFetch, so cancelling after the outcome leaves it
      // unchanged.
      Ignore<CancelFetch>();
    }
  }

  private class Failed : State
  {
    public Failed()
    {
      Ignore<CancelFetch>();
    }
  }
}
