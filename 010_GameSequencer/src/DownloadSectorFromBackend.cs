/*
 * Downloads a board sector's two cache files, a persist file and an additive file, to local disk.
 * Each file goes from its URL into a temp file and is then moved over its destination path. A
 * state machine runs the steps in a fixed order: persist file, then additive file, then the
 * Succeeded or Failed end state. A file is skipped when its destination path is null or the file
 * already exists, so a sector whose files are both cached reaches Succeeded inside the
 * constructor.
 */
using System;
using System.IO;
using DataModel;
using UnityEngine;
using Bounce.Unmanaged;

public class DownloadSectorFromBackend : StateM<DownloadSectorFromBackend>
{
  public readonly BoardInfo BoardInfo;
  public readonly SubBoardSectorId SubBoardSectorId;
  public readonly string DestinationPersistPath;
  public readonly string DestinationAdditivePath;

  /// <summary>
  /// Decided once at construction: a file that appears on disk later is still downloaded, and one
  /// deleted later is not.
  /// </summary>
  private readonly bool _needToDownloadPersistFile;
  private readonly bool _needToDownloadAdditiveFile;
  /// <summary>
  /// Path.GetTempFileName creates an empty file. Temp paths are only made for files that need
  /// downloading and stay null otherwise.
  /// </summary>
  private readonly string _tempPersistPath;
  private readonly string _tempAdditivePath;
  private readonly string _persistUrl;
  private readonly string _additiveUrl;
  private readonly MD5 _expectedPersistMd5;
  private readonly MD5 _expectedAdditiveMd5;

  public bool HasCompleted => CurrentStateIs<Succeeded>() || CurrentStateIs<Failed>();
  public bool HasSucceeded => CurrentStateIs<Succeeded>();
  /// <summary>
  /// Set only on the paths into Failed; it stays null after success.
  /// </summary>
  public string ErrorMessage { get; private set; }

  public DownloadSectorFromBackend(SectorDownloadManager.PendingDownload pendingDownload, bool noisy = false) : base(noisy)
  {
    DestinationPersistPath = pendingDownload.PersistCacheFilePath;
    _needToDownloadPersistFile = DestinationPersistPath != null && !File.Exists(DestinationPersistPath);
    _tempPersistPath = _needToDownloadPersistFile ? Path.GetTempFileName() : null;
    _persistUrl = pendingDownload.PersistUrl;

    DestinationAdditivePath = pendingDownload.AdditiveCacheFilePath;
    _needToDownloadAdditiveFile = DestinationAdditivePath != null && !File.Exists(DestinationAdditivePath);
    _tempAdditivePath = _needToDownloadAdditiveFile ? Path.GetTempFileName() : null;
    _additiveUrl = pendingDownload.AdditiveUrl;

    _expectedPersistMd5 = pendingDownload.PersistMd5;
    _expectedAdditiveMd5 = pendingDownload.AdditiveMd5;

    // Starting in the persist state fixes the order: the additive file is only attempted after the
    // persist file is in place or was skipped.
    AddState<DownloadingPersistFile>(defaultState: true);
    AddState<DownloadingAdditiveFile>();
    AddState<Succeeded>();
    AddState<Failed>();

    SubBoardSectorId = pendingDownload.Id;
    BoardInfo = pendingDownload.BoardInfo;

    // Starts the default state right away, so the first download is requested during construction.
    CurrentState.Begin();
  }

  private class DownloadingPersistFile : State
  {
    private DumberDownloader.Request _downloadRequest;

    public override void Begin()
    {
      if (Parent._needToDownloadPersistFile)
      {
        // Downloads into the temp path, not the destination, and passes the expected MD5 to the
        // downloader.
        _downloadRequest = DumberDownloader.S3(Parent._persistUrl, Parent._tempPersistPath, Parent._expectedPersistMd5);
      }
      else
      {
        // Nothing to fetch, so go straight to the additive step.
        SwitchState<DownloadingAdditiveFile>();
      }
    }

    public override void Update()
    {
      // Polled until the request finishes; a request that is still running leaves the state
      // unchanged.
      if (_downloadRequest.HasCompleted)
      {
        if (_downloadRequest.CompletedSuccessfully)
        {
          try
          {
            // The destination is written only after the download has finished, so a later
            // construction sees the file as already cached.
            FileB.MoveOverwrite(Parent._tempPersistPath, Parent.DestinationPersistPath);
            SwitchState<DownloadingAdditiveFile>();
          }
          catch (Exception)
          {
            // Any exception from the move lands here; only this fixed message is kept, not the
            // exception.
            Parent.ErrorMessage = "Failed to copy sector file to destination";
            Debug.LogError(Parent.ErrorMessage);
            SwitchState<Failed>();
          }
        }
        else
        {
          Parent.ErrorMessage = $"Board download failed ({Parent._persistUrl}):\n{_downloadRequest.ErrorMessage}";
          Debug.LogError(Parent.ErrorMessage);
          SwitchState<Failed>();
        }
      }
    }
  }

  private class DownloadingAdditiveFile : State
  {
    private DumberDownloader.Request _downloadRequest;

    public override void Begin()
    {
      if (Parent._needToDownloadAdditiveFile)
      {
        _downloadRequest = DumberDownloader.S3(Parent._additiveUrl, Parent._tempAdditivePath, Parent._expectedAdditiveMd5);
      }
      else
      {
        // With no additive file to fetch, a skipped or finished persist step ends in success.
        SwitchState<Succeeded>();
      }
    }

    public override void Update()
    {
      if (_downloadRequest.HasCompleted)
      {
        if (_downloadRequest.CompletedSuccessfully)
        {
          try
          {
            FileB.MoveOverwrite(Parent._tempAdditivePath, Parent.DestinationAdditivePath);
            SwitchState<Succeeded>();
          }
          catch (Exception)
          {
            Parent.ErrorMessage = "Failed to copy sector file to destination";
            Debug.LogError(Parent.ErrorMessage);
            SwitchState<Failed>();
          }
        }
        else
        {
          Parent.ErrorMessage = $"Board download failed ({Parent._additiveUrl}):\n{_downloadRequest.ErrorMessage}";
          Debug.LogError(Parent.ErrorMessage);
          SwitchState<Failed>();
        }
      }
    }
  }

  /// <summary>
  /// These end states add no behaviour; HasCompleted and HasSucceeded test which one is current.
  /// </summary>
  private class Succeeded : State
  {
  }

  private class Failed : State
  {
  }
}
