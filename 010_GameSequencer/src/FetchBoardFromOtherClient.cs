/*
 * Obtains a board from another connected client. It asks that client to sync the board, waits for
 * a sync id, then downloads the synced file from the backend into a generated local path. Progress
 * is driven by messages posted to this machine and by polling the download in Update.
 * RemoteFailure covers the other client declining, leaving, timing out or returning a blank sync
 * id. LocalFailure covers a request that cannot be sent or a failed URL lookup or download.
 */
using GarteTro;
using Bounce.Unmanaged;
using UnityEngine;

public class FetchBoardFromOtherClient : StateM<FetchBoardFromOtherClient>
{
  public readonly ClientGuid ClientId;

  private readonly BoardGuid _boardId;
  private readonly CampaignGuid _campaignGuid;
  private readonly string _filePath;
  /// <summary>
  /// Filled in from the sync result message and used by Fetching to ask for the download URL.
  /// </summary>
  private string _syncId;
  /// <summary>
  /// Stays null until Succeeded begins.
  /// </summary>
  public string FinalBoardPath;

  /// <summary>
  /// This is true if the fetch operation is done - it doesn't tell you how it went, only that it's over. If you want to know
  /// if it succeeded, then check HasSucceeded.
  /// </summary>
  public bool HasCompleted => CurrentStateIs<Succeeded>() || CurrentStateIs<RemoteFailure>() || CurrentStateIs<LocalFailure>();
  public bool HasSucceeded => CurrentStateIs<Succeeded>();

  public FetchBoardFromOtherClient(ClientGuid clientGuid, BoardInfo boardInfo, bool noisy = false) : base(noisy)
  {
    _boardId = boardInfo.Id;
    _campaignGuid = boardInfo.CampaignId;
    ClientId = clientGuid;
    // The local download target is chosen up front, before any request is made.
    _filePath = BoardSessionManager.GenFetchFilePath();

    AddState<RequestingBoard>(defaultState: true);
    AddState<WaitingOnMessageSayingItsAvailable>();
    AddState<Fetching>();
    AddState<Succeeded>();
    AddState<RemoteFailure>();
    AddState<LocalFailure>();

    CurrentState.Begin();
  }

  /// <summary>
  /// Message types that other code posts into this machine; each state decides which ones it
  /// listens to or ignores.
  /// </summary>
  public class Timeout : Message { }
  public class ClientHasLeft : Message { }
  public class OtherClientHasSyncIntentResponse : Message { public bool WillSync; }

  public class OtherClientHasSyncResult : Message
  {
    public string SyncId;
  }

  private class RequestingBoard : State
  {
    public RequestingBoard()
    {
      Listen<Timeout>(On);
      Listen<ClientHasLeft>(On);
      Listen<OtherClientHasSyncIntentResponse>(On);
      Listen<OtherClientHasSyncResult>(On);
    }

    public override void Begin()
    {
      // Passes this machine so replies can come back as the messages below; a false return means
      // the request never went out.
      if (!BoardSyncManager.AskClientForBoard(Parent, Parent.ClientId, Parent._boardId))
      {
        SwitchState<LocalFailure>();
      }
    }

    private void On(Timeout msg)
    {
      SwitchState<RemoteFailure>();
    }

    private void On(ClientHasLeft msg)
    {
      SwitchState<RemoteFailure>();
    }

    /// <summary>
    /// A yes only moves to waiting; the sync id arrives later in a separate result message.
    /// </summary>
    private void On(OtherClientHasSyncIntentResponse msg)
    {
      if (msg.WillSync)
      {
        SwitchState<WaitingOnMessageSayingItsAvailable>();
      }
      else
      {
        SwitchState<RemoteFailure>();
      }
    }

    /// <summary>
    /// The result can also arrive before any intent response, in which case the waiting state is
    /// skipped.
    /// </summary>
    private void On(OtherClientHasSyncResult msg)
    {
      // A blank or whitespace-only id counts as the other client failing to sync.
      if (string.IsNullOrWhiteSpace(msg.SyncId))
      {
        SwitchState<RemoteFailure>();
      }
      else
      {
        Parent._syncId = msg.SyncId;
        SwitchState<Fetching>();
      }
    }
  }

  private class WaitingOnMessageSayingItsAvailable : State
  {
    public WaitingOnMessageSayingItsAvailable()
    {
      Listen<OtherClientHasSyncResult>(On);
      Listen<ClientHasLeft>(On);
      Listen<Timeout>(On);
    }

    private void On(Timeout msg)
    {
      SwitchState<RemoteFailure>();
    }

    private void On(ClientHasLeft msg)
    {
      SwitchState<RemoteFailure>();
    }

    private void On(OtherClientHasSyncResult msg)
    {
      if (string.IsNullOrWhiteSpace(msg.SyncId))
      {
        SwitchState<RemoteFailure>();
      }
      else
      {
        Parent._syncId = msg.SyncId;
        SwitchState<Fetching>();
      }
    }
  }

  private class Fetching : State
  {
    private DumberDownloader.Request _fetchRequest;

    public Fetching()
    {
      // Once a sync id exists, the other client leaving or a timeout no longer matters, because
      // the file comes from the backend.
      Ignore<ClientHasLeft, Timeout>();
    }

    public override void Begin()
    {
      // The retry predicate decrements first: it returns true on its first three calls (2, 1, 0)
      // and false on the fourth (-1).
      int urlRetries = 3;
      Api3.SyncBoardGetDownloadUrl(Parent._campaignGuid.Value, BackendManager.SessionId, Parent._syncId,
        (resp) =>
        {
          // Keeps a late callback from overriding a RemoteFailure reached while the request was in
          // flight.
          if (Parent.CurrentState.Is<RemoteFailure>()) return;
          // Storing the request is what lets Update start polling it.
          _fetchRequest = DumberDownloader.S3(resp.Url, Parent._filePath);
        },
        (e) =>
        {
          if (Parent.CurrentState.Is<RemoteFailure>()) return;
          SwitchState<LocalFailure>();
        }, we => --urlRetries >= 0);
    }

    public override void Update()
    {
      // The request is null until the URL callback runs, so updates before then do nothing.
      if (_fetchRequest != null && _fetchRequest.HasCompleted)
      {
        if (_fetchRequest.CompletedSuccessfully)
        {
          if (Parent.CurrentState.Is<RemoteFailure>()) return;
          SwitchState<Succeeded>();
        }
        else
        {
          if (Parent.CurrentState.Is<RemoteFailure>()) return;
          SwitchState<LocalFailure>();
        }
      }
    }
  }

  private class Succeeded : State
  {
    public Succeeded()
    {
      Ignore<Timeout, ClientHasLeft, OtherClientHasSyncIntentResponse, OtherClientHasSyncResult>();
    }

    public override void Begin()
    {
      // The download path is published only now, so callers see a path only for a finished
      // download.
      Parent.FinalBoardPath = Parent._filePath;
    }
  }

  private class RemoteFailure : State
  {
    public RemoteFailure()
    {
      // The failure states ignore all four messages, so stray replies after the outcome change
      // nothing.
      Ignore<Timeout, ClientHasLeft, OtherClientHasSyncIntentResponse, OtherClientHasSyncResult>();
    }
  }

  private class LocalFailure : State
  {
    public LocalFailure()
    {
      Ignore<Timeout, ClientHasLeft, OtherClientHasSyncIntentResponse, OtherClientHasSyncResult>();
    }
  }
}
