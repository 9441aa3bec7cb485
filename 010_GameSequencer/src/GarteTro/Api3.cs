/*
 * Sends typed requests to a backend over a socket client and turns incoming event messages back
 * into objects. Each public request method works the same way. It takes a message object from its
 * own static BackendSocketClient.Requestor and calls Reset on it with the method's arguments. It
 * then passes that object to Request, together with a fixed integer id, the caller's response
 * callback, exception callback, optional retry predicate and timeout in seconds, and returns the
 * WsRequestHandle that Request gives back. Incoming traffic goes the other way through
 * DecodeMessage, which maps an integer id to one of the static VerySimpleThreadSafePool fields,
 * reads the message from a byte view and records the source pool on the message. Ids without a
 * case yield null.
 */
using ExitGames.Client.Photon;
using Bounce.Unmanaged;
using System;

namespace GarteTro
{
  public static class Api3
  {
    /// <summary>
    /// Because this is const, its value is compiled into every assembly that reads it, so a change
    /// here reaches those readers only after they are rebuilt.
    /// </summary>
    public const string Sha = "d55354de35eb75978c7fa23cfbcffb5c6287c9d7a91c747c96c1ea568b6b2f66";

    /// <summary>
    /// Every request method below follows the pattern set up here: one static readonly requestor
    /// per request/response pair, created once with the class and shared by all calls to that
    /// method. Its type arguments decide which response type the callback receives.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CreateCampaignRequest, Api3CreateCampaignResponse> _requestorCreateCampaign = new BackendSocketClient.Requestor<Api3CreateCampaignRequest, Api3CreateCampaignResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CreateCampaign(string _name, string _region, NGuid _sessionId, Action<Api3CreateCampaignResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      // GetMsgObj is called on the same requestor that sends the object two steps later, so the
      // message type always matches the typed Request call.
      var msg = _requestorCreateCampaign.GetMsgObj();
      // _name and _region are both strings, so swapping them here would still compile. The
      // method's parameters and the Reset arguments share the same alphabetical order, and keeping
      // the two lists in step is the only guard.
      msg.Reset(_name, _region, _sessionId);
      // Request receives the caller's callbacks unchanged, the timeout in seconds (15 unless
      // given), the fixed id 770 and the prepared message. When the caller omits
      // shouldRetryCallback, the default null is forwarded as is. The handle Request returns goes
      // straight back to the caller.
      return _requestorCreateCampaign.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 770, msg);
    }

    /// <summary>
    /// Shared by every CampaignSetDefaultBoard call. Its request is filled from three values of one
    /// type, the case where argument order is easiest to get wrong.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignSetDefaultBoardRequest, Api3CampaignSetDefaultBoardResponse> _requestorCampaignSetDefaultBoard = new BackendSocketClient.Requestor<Api3CampaignSetDefaultBoardRequest, Api3CampaignSetDefaultBoardResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignSetDefaultBoard(NGuid _boardId, NGuid _campaignId, NGuid _sessionId, Action<Api3CampaignSetDefaultBoardResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignSetDefaultBoard.GetMsgObj();
      // _boardId, _campaignId and _sessionId are all NGuid, so any permutation compiles. Only
      // matching the alphabetical order of the parameters keeps each id in its slot.
      msg.Reset(_boardId, _campaignId, _sessionId);
      // Uses id 771. The ids passed to Request in this class all differ and rise in file order,
      // but they are not contiguous: 772 does not appear.
      return _requestorCampaignSetDefaultBoard.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 771, msg);
    }

    /// <summary>
    /// Requestor for member removal. Like the other campaign requests above, its message is keyed
    /// by campaign and session id plus one extra id.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignRemoveMemberRequest, Api3CampaignRemoveMemberResponse> _requestorCampaignRemoveMember = new BackendSocketClient.Requestor<Api3CampaignRemoveMemberRequest, Api3CampaignRemoveMemberResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignRemoveMember(NGuid _campaignId, NGuid _sessionId, NGuid _userId, Action<Api3CampaignRemoveMemberResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignRemoveMember.GetMsgObj();
      // The three values are all NGuid again. _userId sits last only because of the alphabetical
      // ordering, so callers passing positionally must follow the parameter names, not an assumed
      // importance order.
      msg.Reset(_campaignId, _sessionId, _userId);
      return _requestorCampaignRemoveMember.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 773, msg);
    }

    /// <summary>
    /// Requestor for member rights. Its request carries the widest set of flags among the campaign
    /// membership calls in this class.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignUpdateMemberRightsRequest, Api3CampaignUpdateMemberRightsResponse> _requestorCampaignUpdateMemberRights = new BackendSocketClient.Requestor<Api3CampaignUpdateMemberRightsRequest, Api3CampaignUpdateMemberRightsResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignUpdateMemberRights(NGuid _campaignId, bool _canGm, bool _canInvite, bool _canPlay, bool _canPromote, NGuid _sessionId, NGuid _userId, Action<Api3CampaignUpdateMemberRightsResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignUpdateMemberRights.GetMsgObj();
      // Seven values go to Reset, four of them bools in a row (_canGm, _canInvite, _canPlay,
      // _canPromote). A call such as (c, true, false, true, false, s, u) reaches Reset in exactly
      // that order. Reordering would compile and move each flag into a different slot, so edits
      // here must be checked name by name.
      msg.Reset(_campaignId, _canGm, _canInvite, _canPlay, _canPromote, _sessionId, _userId);
      // Id 774 follows 773 without a gap, unlike the jumps elsewhere in the sequence.
      return _requestorCampaignUpdateMemberRights.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 774, msg);
    }

    /// <summary>
    /// Requestor whose response type, Api3CampaignListMembersResponse, is the only channel through
    /// which the member list reaches the caller.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignListMembersRequest, Api3CampaignListMembersResponse> _requestorCampaignListMembers = new BackendSocketClient.Requestor<Api3CampaignListMembersRequest, Api3CampaignListMembersResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignListMembers(NGuid _campaignId, NGuid _sessionId, Action<Api3CampaignListMembersResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignListMembers.GetMsgObj();
      // Only the campaign and session ids go out. Nothing here filters or pages the result.
      msg.Reset(_campaignId, _sessionId);
      // The return value is a WsRequestHandle, not the response. The listing reaches the caller
      // only through callback, and any Exception reaches it only through exceptionCallback.
      return _requestorCampaignListMembers.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 775, msg);
    }

    /// <summary>
    /// Requestor for marking a campaign deleted. It takes the same two-id argument list as several
    /// neighbours, so the requestor and id are what make the call distinct.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignMarkDeletedRequest, Api3CampaignMarkDeletedResponse> _requestorCampaignMarkDeleted = new BackendSocketClient.Requestor<Api3CampaignMarkDeletedRequest, Api3CampaignMarkDeletedResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignMarkDeleted(NGuid _campaignId, NGuid _sessionId, Action<Api3CampaignMarkDeletedResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignMarkDeleted.GetMsgObj();
      // The same (_campaignId, _sessionId) pair is sent by CampaignMarkDeleted,
      // CampaignUpdateLastPlayed, CampaignCreateInvite, CampaignBoardsSummaries,
      // CampaignListMembers and CampaignGetInventory. Copying one of these methods to make another
      // means changing the requestor and the id, not this line.
      msg.Reset(_campaignId, _sessionId);
      // Id 779. The ids 776 to 778 do not appear anywhere in this class.
      return _requestorCampaignMarkDeleted.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 779, msg);
    }

    /// <summary>
    /// Requestor for the last-played update. Its argument list is identical to the one used for
    /// deletion just above.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignUpdateLastPlayedRequest, Api3CampaignUpdateLastPlayedResponse> _requestorCampaignUpdateLastPlayed = new BackendSocketClient.Requestor<Api3CampaignUpdateLastPlayedRequest, Api3CampaignUpdateLastPlayedResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignUpdateLastPlayed(NGuid _campaignId, NGuid _sessionId, Action<Api3CampaignUpdateLastPlayedResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignUpdateLastPlayed.GetMsgObj();
      msg.Reset(_campaignId, _sessionId);
      // Id 780. A copy-paste slip between this and CampaignMarkDeleted would show up only in the
      // id and requestor, since the arguments match exactly.
      return _requestorCampaignUpdateLastPlayed.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 780, msg);
    }

    /// <summary>
    /// Requestor for creating an invite. Its response type is where the created invite comes back,
    /// as the request carries no invite value of its own.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignCreateInviteRequest, Api3CampaignCreateInviteResponse> _requestorCampaignCreateInvite = new BackendSocketClient.Requestor<Api3CampaignCreateInviteRequest, Api3CampaignCreateInviteResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignCreateInvite(NGuid _campaignId, NGuid _sessionId, Action<Api3CampaignCreateInviteResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignCreateInvite.GetMsgObj();
      msg.Reset(_campaignId, _sessionId);
      // Id 781. The invite produced by this call is returned only inside
      // Api3CampaignCreateInviteResponse through callback.
      return _requestorCampaignCreateInvite.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 781, msg);
    }

    /// <summary>
    /// Requestor for revoking an invite. Unlike creation, this request is keyed by the invite
    /// string instead of a campaign id.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignRevokeInviteRequest, Api3CampaignRevokeInviteResponse> _requestorCampaignRevokeInvite = new BackendSocketClient.Requestor<Api3CampaignRevokeInviteRequest, Api3CampaignRevokeInviteResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignRevokeInvite(string _invite, NGuid _sessionId, Action<Api3CampaignRevokeInviteResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignRevokeInvite.GetMsgObj();
      // _invite goes to Reset as the caller gave it. Nothing here checks it for null or empty
      // before it reaches the message.
      msg.Reset(_invite, _sessionId);
      // Id 783, leaving 782 unused by this class.
      return _requestorCampaignRevokeInvite.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 783, msg);
    }

    /// <summary>
    /// Requestor for board summaries of a campaign. It takes the same campaign and session pair as
    /// the other campaign-scoped reads.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignBoardsSummariesRequest, Api3CampaignBoardsSummariesResponse> _requestorCampaignBoardsSummaries = new BackendSocketClient.Requestor<Api3CampaignBoardsSummariesRequest, Api3CampaignBoardsSummariesResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignBoardsSummaries(NGuid _campaignId, NGuid _sessionId, Action<Api3CampaignBoardsSummariesResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignBoardsSummaries.GetMsgObj();
      msg.Reset(_campaignId, _sessionId);
      // Id 785. The summaries arrive only through callback as Api3CampaignBoardsSummariesResponse.
      return _requestorCampaignBoardsSummaries.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 785, msg);
    }

    /// <summary>
    /// Requestor for marking a board deleted. It shares its exact argument list with BoardGetInfo
    /// below.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3BoardMarkDeletedRequest, Api3BoardMarkDeletedResponse> _requestorBoardMarkDeleted = new BackendSocketClient.Requestor<Api3BoardMarkDeletedRequest, Api3BoardMarkDeletedResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle BoardMarkDeleted(NGuid _boardId, NGuid _campaignId, NGuid _sessionId, Action<Api3BoardMarkDeletedResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorBoardMarkDeleted.GetMsgObj();
      // BoardMarkDeleted and BoardGetInfo pass identical argument lists to Reset. Only the
      // requestor and the id (788 versus 792) tell the two operations apart.
      msg.Reset(_boardId, _campaignId, _sessionId);
      // Id 788. A destructive call differs from the read-only BoardGetInfo only by this number and
      // the requestor field, so both must change together when copying code.
      return _requestorBoardMarkDeleted.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 788, msg);
    }

    /// <summary>
    /// Requestor for reading board info. Same three NGuid arguments as the delete call above.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3BoardGetInfoRequest, Api3BoardGetInfoResponse> _requestorBoardGetInfo = new BackendSocketClient.Requestor<Api3BoardGetInfoRequest, Api3BoardGetInfoResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle BoardGetInfo(NGuid _boardId, NGuid _campaignId, NGuid _sessionId, Action<Api3BoardGetInfoResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorBoardGetInfo.GetMsgObj();
      msg.Reset(_boardId, _campaignId, _sessionId);
      // Id 792. The ids 789 to 791 do not appear here.
      return _requestorBoardGetInfo.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 792, msg);
    }

    /// <summary>
    /// Requestor for a unique creature leaving a board. Its request takes four ids, the most of any
    /// call so far.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignUniqueCreatureLeaveBoardRequest, Api3CampaignUniqueCreatureLeaveBoardResponse> _requestorCampaignUniqueCreatureLeaveBoard = new BackendSocketClient.Requestor<Api3CampaignUniqueCreatureLeaveBoardRequest, Api3CampaignUniqueCreatureLeaveBoardResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignUniqueCreatureLeaveBoard(NGuid _boardId, NGuid _campaignId, NGuid _creatureId, NGuid _sessionId, Action<Api3CampaignUniqueCreatureLeaveBoardResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignUniqueCreatureLeaveBoard.GetMsgObj();
      // Four NGuid values in alphabetical order: board, campaign, creature, session. Any swap
      // compiles, so the names on the caller side are the only guide.
      msg.Reset(_boardId, _campaignId, _creatureId, _sessionId);
      // Id 794. The exception callback is required by the signature, though nothing here checks it
      // for null.
      return _requestorCampaignUniqueCreatureLeaveBoard.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 794, msg);
    }

    /// <summary>
    /// Requestor for giving control of a unique creature. It shares a signature with the
    /// remove-control call that follows.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignGiveControlOfUniqueCreatureRequest, Api3CampaignGiveControlOfUniqueCreatureResponse> _requestorCampaignGiveControlOfUniqueCreature = new BackendSocketClient.Requestor<Api3CampaignGiveControlOfUniqueCreatureRequest, Api3CampaignGiveControlOfUniqueCreatureResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignGiveControlOfUniqueCreature(NGuid _campaignId, NGuid _creatureId, NGuid _sessionId, NGuid _userId, Action<Api3CampaignGiveControlOfUniqueCreatureResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignGiveControlOfUniqueCreature.GetMsgObj();
      // Give and remove control pass the same four NGuid values in the same order. Only the
      // requestor and the id (800 or 801) differ.
      msg.Reset(_campaignId, _creatureId, _sessionId, _userId);
      // Id 800. There is a jump from 794 to 800 in the sequence.
      return _requestorCampaignGiveControlOfUniqueCreature.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 800, msg);
    }

    /// <summary>
    /// Requestor for removing control of a unique creature. It is the counterpart of the
    /// give-control requestor above.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignRemoveControlOfUniqueCreatureRequest, Api3CampaignRemoveControlOfUniqueCreatureResponse> _requestorCampaignRemoveControlOfUniqueCreature = new BackendSocketClient.Requestor<Api3CampaignRemoveControlOfUniqueCreatureRequest, Api3CampaignRemoveControlOfUniqueCreatureResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignRemoveControlOfUniqueCreature(NGuid _campaignId, NGuid _creatureId, NGuid _sessionId, NGuid _userId, Action<Api3CampaignRemoveControlOfUniqueCreatureResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignRemoveControlOfUniqueCreature.GetMsgObj();
      // Identical to the give-control Reset call, argument for argument.
      msg.Reset(_campaignId, _creatureId, _sessionId, _userId);
      // Id 801, directly after the give-control id.
      return _requestorCampaignRemoveControlOfUniqueCreature.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 801, msg);
    }

    /// <summary>
    /// Requestor for reading a campaign inventory. The inventory itself arrives in
    /// Api3CampaignGetInventoryResponse.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignGetInventoryRequest, Api3CampaignGetInventoryResponse> _requestorCampaignGetInventory = new BackendSocketClient.Requestor<Api3CampaignGetInventoryRequest, Api3CampaignGetInventoryResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignGetInventory(NGuid _campaignId, NGuid _sessionId, Action<Api3CampaignGetInventoryResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignGetInventory.GetMsgObj();
      msg.Reset(_campaignId, _sessionId);
      // Id 802. Reading and writing the inventory are separate requests with separate requestors
      // and ids.
      return _requestorCampaignGetInventory.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 802, msg);
    }

    /// <summary>
    /// Requestor for writing a campaign inventory. The inventory travels as one string.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignSetInventoryRequest, Api3CampaignSetInventoryResponse> _requestorCampaignSetInventory = new BackendSocketClient.Requestor<Api3CampaignSetInventoryRequest, Api3CampaignSetInventoryResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignSetInventory(NGuid _campaignId, string _inventory, NGuid _sessionId, Action<Api3CampaignSetInventoryResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignSetInventory.GetMsgObj();
      // _inventory sits between the two ids only because of alphabetical ordering. Nothing here
      // validates its content or length.
      msg.Reset(_campaignId, _inventory, _sessionId);
      // Id 803, right after the matching get request.
      return _requestorCampaignSetInventory.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 803, msg);
    }

    /// <summary>
    /// Requestor for obtaining a board upload URL. Its checksum is passed as an NGuid, not as a
    /// string or byte array.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3SyncBoardGetUploadUrlRequest, Api3SyncBoardGetUploadUrlResponse> _requestorSyncBoardGetUploadUrl = new BackendSocketClient.Requestor<Api3SyncBoardGetUploadUrlRequest, Api3SyncBoardGetUploadUrlResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle SyncBoardGetUploadUrl(NGuid _campaignId, NGuid _checksum, NGuid _sessionId, Action<Api3SyncBoardGetUploadUrlResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorSyncBoardGetUploadUrl.GetMsgObj();
      // All three values are NGuid, so _checksum could be swapped with either id without a compile
      // error.
      msg.Reset(_campaignId, _checksum, _sessionId);
      // Id 804. The URL comes back only inside the response passed to callback.
      return _requestorSyncBoardGetUploadUrl.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 804, msg);
    }

    /// <summary>
    /// Requestor for obtaining a board download URL. It is keyed by a string _syncId, not by a
    /// checksum as the upload request is.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3SyncBoardGetDownloadUrlRequest, Api3SyncBoardGetDownloadUrlResponse> _requestorSyncBoardGetDownloadUrl = new BackendSocketClient.Requestor<Api3SyncBoardGetDownloadUrlRequest, Api3SyncBoardGetDownloadUrlResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle SyncBoardGetDownloadUrl(NGuid _campaignId, NGuid _sessionId, string _syncId, Action<Api3SyncBoardGetDownloadUrlResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorSyncBoardGetDownloadUrl.GetMsgObj();
      // _syncId comes last by alphabetical order, after both NGuid ids.
      msg.Reset(_campaignId, _sessionId, _syncId);
      // Id 805, next to the upload request.
      return _requestorSyncBoardGetDownloadUrl.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 805, msg);
    }

    /// <summary>
    /// Requestor for sending an error report string to the backend.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3ReportErrorRequest, Api3ReportErrorResponse> _requestorReportError = new BackendSocketClient.Requestor<Api3ReportErrorRequest, Api3ReportErrorResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle ReportError(string _msg, NGuid _sessionId, Action<Api3ReportErrorResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorReportError.GetMsgObj();
      // _msg is the caller's string and msg is the pooled request object. Dropping the underscore
      // would pass the object to its own Reset and fail to compile, so the two names must stay
      // distinct.
      msg.Reset(_msg, _sessionId);
      // Id 810. The ids 806 to 809 do not appear in this class.
      return _requestorReportError.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 810, msg);
    }

    /// <summary>
    /// Requestor for duplicating a board within a campaign.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignBoardDuplicateRequest, Api3CampaignBoardDuplicateResponse> _requestorCampaignBoardDuplicate = new BackendSocketClient.Requestor<Api3CampaignBoardDuplicateRequest, Api3CampaignBoardDuplicateResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignBoardDuplicate(string _newBoardAlias, NGuid _noncritBoardId, NGuid _noncritCampaignId, NGuid _sessionId, Action<Api3CampaignBoardDuplicateResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignBoardDuplicate.GetMsgObj();
      // The new alias string comes first only alphabetically. The two noncrit ids and the session
      // id are all NGuid, so their order must follow the parameter names.
      msg.Reset(_newBoardAlias, _noncritBoardId, _noncritCampaignId, _sessionId);
      // Id 812. The duplicate's details come back only through callback.
      return _requestorCampaignBoardDuplicate.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 812, msg);
    }

    /// <summary>
    /// Requestor for subscribing to campaign events. Its request carries no session id, unlike most
    /// campaign calls above.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3SubscribeToCampaignEventsRequest, Api3SubscribeToCampaignEventsResponse> _requestorSubscribeToCampaignEvents = new BackendSocketClient.Requestor<Api3SubscribeToCampaignEventsRequest, Api3SubscribeToCampaignEventsResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle SubscribeToCampaignEvents(NGuid _campaignId, Action<Api3SubscribeToCampaignEventsResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorSubscribeToCampaignEvents.GetMsgObj();
      // Only the campaign id goes to Reset. Nothing here records that a subscription exists, so
      // repeated calls are each sent as separate requests.
      msg.Reset(_campaignId);
      // Id 814. The subscribe and unsubscribe calls for campaigns and boards use 814 to 817 in
      // that order.
      return _requestorSubscribeToCampaignEvents.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 814, msg);
    }

    /// <summary>
    /// Requestor for unsubscribing from campaign events. It is separate from the subscribe
    /// requestor, so the two calls never share a message object.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3UnsubscribeFromCampaignEventsRequest, Api3UnsubscribeFromCampaignEventsResponse> _requestorUnsubscribeFromCampaignEvents = new BackendSocketClient.Requestor<Api3UnsubscribeFromCampaignEventsRequest, Api3UnsubscribeFromCampaignEventsResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle UnsubscribeFromCampaignEvents(NGuid _campaignId, Action<Api3UnsubscribeFromCampaignEventsResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorUnsubscribeFromCampaignEvents.GetMsgObj();
      // Takes the same single id as the subscribe call. Nothing here checks that a matching
      // subscribe was sent first.
      msg.Reset(_campaignId);
      // Id 815.
      return _requestorUnsubscribeFromCampaignEvents.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 815, msg);
    }

    /// <summary>
    /// Requestor for subscribing to board events. It is keyed by board id alone.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3SubscribeToBoardEventsRequest, Api3SubscribeToBoardEventsResponse> _requestorSubscribeToBoardEvents = new BackendSocketClient.Requestor<Api3SubscribeToBoardEventsRequest, Api3SubscribeToBoardEventsResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle SubscribeToBoardEvents(NGuid _boardId, Action<Api3SubscribeToBoardEventsResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorSubscribeToBoardEvents.GetMsgObj();
      // Only _boardId goes out. No campaign or session id is attached here.
      msg.Reset(_boardId);
      // Id 816.
      return _requestorSubscribeToBoardEvents.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 816, msg);
    }

    /// <summary>
    /// Requestor for unsubscribing from board events, paired with the board subscribe requestor
    /// above.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3UnsubscribeFromBoardEventsRequest, Api3UnsubscribeFromBoardEventsResponse> _requestorUnsubscribeFromBoardEvents = new BackendSocketClient.Requestor<Api3UnsubscribeFromBoardEventsRequest, Api3UnsubscribeFromBoardEventsResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle UnsubscribeFromBoardEvents(NGuid _boardId, Action<Api3UnsubscribeFromBoardEventsResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorUnsubscribeFromBoardEvents.GetMsgObj();
      // Same single board id as the subscribe call.
      msg.Reset(_boardId);
      // Id 817, the last of the four subscription ids.
      return _requestorUnsubscribeFromBoardEvents.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 817, msg);
    }

    /// <summary>
    /// Event pools start here, one static readonly pool per incoming message type. DecodeMessage
    /// draws from this one for msgId 53 and stores it on the message it returns, so each decoded
    /// message refers back to the pool it came from.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3NewUniqueAdded> _Api3NewUniqueAddedPool = new VerySimpleThreadSafePool<Api3NewUniqueAdded>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 54.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3UniqueUpdated> _Api3UniqueUpdatedPool = new VerySimpleThreadSafePool<Api3UniqueUpdated>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 55.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3UniqueRemoved> _Api3UniqueRemovedPool = new VerySimpleThreadSafePool<Api3UniqueRemoved>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 56. It is a different pool from the one for the 2
    /// variant at msgId 66.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3MemberRightsUpdated> _Api3MemberRightsUpdatedPool = new VerySimpleThreadSafePool<Api3MemberRightsUpdated>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 57.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3CampaignInviteAdded> _Api3CampaignInviteAddedPool = new VerySimpleThreadSafePool<Api3CampaignInviteAdded>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 58.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3CampaignInviteRemoved> _Api3CampaignInviteRemovedPool = new VerySimpleThreadSafePool<Api3CampaignInviteRemoved>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 59.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3CampaignMemberAdded> _Api3CampaignMemberAddedPool = new VerySimpleThreadSafePool<Api3CampaignMemberAdded>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 60.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3CampaignMemberRemoved> _Api3CampaignMemberRemovedPool = new VerySimpleThreadSafePool<Api3CampaignMemberRemoved>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 61.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3CampaignBoardUpdated> _Api3CampaignBoardUpdatedPool = new VerySimpleThreadSafePool<Api3CampaignBoardUpdated>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 62.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3CampaignBoardRemoved> _Api3CampaignBoardRemovedPool = new VerySimpleThreadSafePool<Api3CampaignBoardRemoved>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 63, the last of the unbroken run 53 to 63.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3UserCampaignPlayStateChanged> _Api3UserCampaignPlayStateChangedPool = new VerySimpleThreadSafePool<Api3UserCampaignPlayStateChanged>(3);

    /// <summary>
    /// Requestor for the second campaign listing form. It coexists with CampaignList3 further down,
    /// and each has its own requestor and id.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignList2Request, Api3CampaignList2Response> _requestorCampaignList2 = new BackendSocketClient.Requestor<Api3CampaignList2Request, Api3CampaignList2Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignList2(NGuid _sessionId, Action<Api3CampaignList2Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignList2.GetMsgObj();
      // Only the session id is sent. The list comes back in Api3CampaignList2Response.
      msg.Reset(_sessionId);
      // Id 832. The jump from 817 to 832 leaves ids in between unused by this class.
      return _requestorCampaignList2.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 832, msg);
    }

    /// <summary>
    /// Requestor for redeeming an invite by its string value.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignRedeemInvite2Request, Api3CampaignRedeemInvite2Response> _requestorCampaignRedeemInvite2 = new BackendSocketClient.Requestor<Api3CampaignRedeemInvite2Request, Api3CampaignRedeemInvite2Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignRedeemInvite2(string _invite, NGuid _sessionId, Action<Api3CampaignRedeemInvite2Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignRedeemInvite2.GetMsgObj();
      // Same (string, NGuid) shape as CampaignRevokeInvite, so only the requestor and the id 833
      // separate redeeming from revoking.
      msg.Reset(_invite, _sessionId);
      return _requestorCampaignRedeemInvite2.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 833, msg);
    }

    /// <summary>
    /// DecodeMessage uses this pool for msgId 66. It is kept apart from the msgId 56 pool because
    /// the two message types differ.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3MemberRightsUpdated2> _Api3MemberRightsUpdated2Pool = new VerySimpleThreadSafePool<Api3MemberRightsUpdated2>(3);

    /// <summary>
    /// Requestor for listing invites. It is keyed by campaign id only, with no session id.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignListInvites2Request, Api3CampaignListInvites2Response> _requestorCampaignListInvites2 = new BackendSocketClient.Requestor<Api3CampaignListInvites2Request, Api3CampaignListInvites2Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignListInvites2(NGuid _campaignId, Action<Api3CampaignListInvites2Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignListInvites2.GetMsgObj();
      // The single campaign id is the whole request.
      msg.Reset(_campaignId);
      // Id 836.
      return _requestorCampaignListInvites2.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 836, msg);
    }

    /// <summary>
    /// Requestor for turning a creature into a unique one. It carries the largest argument list in
    /// the class.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignMakeCreatureUnique2Request, Api3CampaignMakeCreatureUnique2Response> _requestorCampaignMakeCreatureUnique2 = new BackendSocketClient.Requestor<Api3CampaignMakeCreatureUnique2Request, Api3CampaignMakeCreatureUnique2Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignMakeCreatureUnique2(string _alias, string _avatarThumbnailUrl, NGuid _boardAssetId, NGuid _boardId, NGuid _campaignId, int[] _colors, bool _explicitlyHidden, float _hp, float _hpMax, string _inventory, NGuid _nonuniqueCreatureId, string[] _owners, float[] _position, float[] _rotation, float _scale, NGuid _sessionId, float[] _stats, float[] _statsMax, bool _torchState, Action<Api3CampaignMakeCreatureUnique2Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignMakeCreatureUnique2.GetMsgObj();
      // Nineteen values go to Reset in the alphabetical order of the parameters, from _alias to
      // _torchState. Several neighbours share a type (_hp and _hpMax, _stats and _statsMax,
      // _position and _rotation), so a swap among them would compile. Nothing here checks the
      // arrays for null or for matching lengths.
      msg.Reset(_alias, _avatarThumbnailUrl, _boardAssetId, _boardId, _campaignId, _colors, _explicitlyHidden, _hp, _hpMax, _inventory, _nonuniqueCreatureId, _owners, _position, _rotation, _scale, _sessionId, _stats, _statsMax, _torchState);
      // Id 839. The created unique creature's details come back only through callback.
      return _requestorCampaignMakeCreatureUnique2.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 839, msg);
    }

    /// <summary>
    /// Requestor for removing a unique creature. It is keyed by three NGuid values.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignRemoveUniqueCreatureRequest, Api3CampaignRemoveUniqueCreatureResponse> _requestorCampaignRemoveUniqueCreature = new BackendSocketClient.Requestor<Api3CampaignRemoveUniqueCreatureRequest, Api3CampaignRemoveUniqueCreatureResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignRemoveUniqueCreature(NGuid _campaignId, NGuid _sessionId, NGuid _uniqueCreatureId, Action<Api3CampaignRemoveUniqueCreatureResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignRemoveUniqueCreature.GetMsgObj();
      // _uniqueCreatureId comes last alphabetically. All three are NGuid, so order must follow the
      // names.
      msg.Reset(_campaignId, _sessionId, _uniqueCreatureId);
      // Id 840.
      return _requestorCampaignRemoveUniqueCreature.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 840, msg);
    }

    /// <summary>
    /// DecodeMessage uses this pool for msgId 75.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3NewUniqueAdded2> _Api3NewUniqueAdded2Pool = new VerySimpleThreadSafePool<Api3NewUniqueAdded2>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 76, separate from the pools for msgId 54 and msgId
    /// 93.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3UniqueUpdated2> _Api3UniqueUpdated2Pool = new VerySimpleThreadSafePool<Api3UniqueUpdated2>(3);

    /// <summary>
    /// Requestor for setting one bookmark. It is the only request here that takes a
    /// Unity.Mathematics.float3.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3BookmarkSetRequest, Api3BookmarkSetResponse> _requestorBookmarkSet = new BackendSocketClient.Requestor<Api3BookmarkSetRequest, Api3BookmarkSetResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle BookmarkSet(string _alias, NGuid _boardId, NGuid _bookmarkId, string _description, float _height, Unity.Mathematics.float3 _position, Action<Api3BookmarkSetResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorBookmarkSet.GetMsgObj();
      // _position goes to Reset as a float3 value, unlike BookmarksSet, which splits positions
      // into three float arrays. _alias and _description are both strings, so swapping them would
      // compile.
      msg.Reset(_alias, _boardId, _bookmarkId, _description, _height, _position);
      // Id 847. No session id is part of this request.
      return _requestorBookmarkSet.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 847, msg);
    }

    /// <summary>
    /// Requestor for deleting a bookmark by its id.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3BookmarkDeleteRequest, Api3BookmarkDeleteResponse> _requestorBookmarkDelete = new BackendSocketClient.Requestor<Api3BookmarkDeleteRequest, Api3BookmarkDeleteResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle BookmarkDelete(NGuid _bookmarkId, Action<Api3BookmarkDeleteResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorBookmarkDelete.GetMsgObj();
      // The bookmark id alone identifies what is deleted. No board id is sent.
      msg.Reset(_bookmarkId);
      // Id 848.
      return _requestorBookmarkDelete.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 848, msg);
    }

    /// <summary>
    /// Requestor for listing bookmarks. Its request takes no caller input.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3BookmarkListBoardRequest, Api3BookmarkListBoardResponse> _requestorBookmarkListBoard = new BackendSocketClient.Requestor<Api3BookmarkListBoardRequest, Api3BookmarkListBoardResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle BookmarkListBoard(Action<Api3BookmarkListBoardResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorBookmarkListBoard.GetMsgObj();
      // Reset is called with no arguments, as in every parameterless method here. The call is kept
      // so the message object goes through the same step as in the other methods before Request
      // sees it.
      msg.Reset();
      // Id 849. Which board is listed is not chosen by anything passed in this call.
      return _requestorBookmarkListBoard.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 849, msg);
    }

    /// <summary>
    /// DecodeMessage uses this pool for msgId 82.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3BookmarkWasSet> _Api3BookmarkWasSetPool = new VerySimpleThreadSafePool<Api3BookmarkWasSet>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 83.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3BookmarkWasDeleted> _Api3BookmarkWasDeletedPool = new VerySimpleThreadSafePool<Api3BookmarkWasDeleted>(3);

    /// <summary>
    /// Requestor for summoning online players. Its request carries both camera-like floats and a
    /// position array.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3SummonAllOnlinePlayersRequest, Api3SummonAllOnlinePlayersResponse> _requestorSummonAllOnlinePlayers = new BackendSocketClient.Requestor<Api3SummonAllOnlinePlayersRequest, Api3SummonAllOnlinePlayersResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle SummonAllOnlinePlayers(NGuid _boardId, bool _forceLocation, float _hidePlaneHeight, float[] _position, float _rotation, NGuid _summonerId, float _tilt, float _zoom, Action<Api3SummonAllOnlinePlayersResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorSummonAllOnlinePlayers.GetMsgObj();
      // Eight values in alphabetical order. _hidePlaneHeight, _rotation, _tilt and _zoom are all
      // float, so any reordering among them compiles silently. _position is an array while
      // _rotation is a single float here.
      msg.Reset(_boardId, _forceLocation, _hidePlaneHeight, _position, _rotation, _summonerId, _tilt, _zoom);
      // Id 852.
      return _requestorSummonAllOnlinePlayers.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 852, msg);
    }

    /// <summary>
    /// DecodeMessage uses this pool for msgId 85.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3SummonsToBoardPosition> _Api3SummonsToBoardPositionPool = new VerySimpleThreadSafePool<Api3SummonsToBoardPosition>(3);

    /// <summary>
    /// Requestor for setting creature stat names as a string array.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CreatureStatNamesSetRequest, Api3CreatureStatNamesSetResponse> _requestorCreatureStatNamesSet = new BackendSocketClient.Requestor<Api3CreatureStatNamesSetRequest, Api3CreatureStatNamesSetResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CreatureStatNamesSet(string[] _statNames, Action<Api3CreatureStatNamesSetResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCreatureStatNamesSet.GetMsgObj();
      // The array reference goes to Reset as given. Nothing here checks for null entries or a
      // particular length.
      msg.Reset(_statNames);
      // Id 854.
      return _requestorCreatureStatNamesSet.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 854, msg);
    }

    /// <summary>
    /// DecodeMessage uses this pool for msgId 87.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3CreatureStatNamesWereSet> _Api3CreatureStatNamesWereSetPool = new VerySimpleThreadSafePool<Api3CreatureStatNamesWereSet>(3);

    /// <summary>
    /// Requestor for the first campaign settings read. It sits alongside CampaignSettingsGet2,
    /// which has its own requestor and response type.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignSettingsGetRequest, Api3CampaignSettingsGetResponse> _requestorCampaignSettingsGet = new BackendSocketClient.Requestor<Api3CampaignSettingsGetRequest, Api3CampaignSettingsGetResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignSettingsGet(Action<Api3CampaignSettingsGetResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignSettingsGet.GetMsgObj();
      // No arguments, so the request carries nothing from the caller.
      msg.Reset();
      // Id 856, while the second settings read uses 862.
      return _requestorCampaignSettingsGet.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 856, msg);
    }

    /// <summary>
    /// Requestor for listing legacy nonunique creatures of a board.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3BoardListLegacyNonuniqueCreaturesRequest, Api3BoardListLegacyNonuniqueCreaturesResponse> _requestorBoardListLegacyNonuniqueCreatures = new BackendSocketClient.Requestor<Api3BoardListLegacyNonuniqueCreaturesRequest, Api3BoardListLegacyNonuniqueCreaturesResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle BoardListLegacyNonuniqueCreatures(NGuid _boardId, Action<Api3BoardListLegacyNonuniqueCreaturesResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorBoardListLegacyNonuniqueCreatures.GetMsgObj();
      // Only the board id is sent.
      msg.Reset(_boardId);
      // Id 857.
      return _requestorBoardListLegacyNonuniqueCreatures.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 857, msg);
    }

    /// <summary>
    /// Requestor for the third form of the unique creature update.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignUpdateUniqueCreature3Request, Api3CampaignUpdateUniqueCreature3Response> _requestorCampaignUpdateUniqueCreature3 = new BackendSocketClient.Requestor<Api3CampaignUpdateUniqueCreature3Request, Api3CampaignUpdateUniqueCreature3Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignUpdateUniqueCreature3(string _alias, NGuid _boardId, NGuid _creatureId, bool _explicitlyHidden, bool _flying, bool _forceSummon, float _hp, float _hpMax, string _inventory, float[] _position, float[] _rotation, float _scale, float[] _stats, float[] _statsMax, bool _torchState, Action<Api3CampaignUpdateUniqueCreature3Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignUpdateUniqueCreature3.GetMsgObj();
      // Fifteen values in alphabetical order. Unlike CampaignMakeCreatureUnique2, there is no
      // campaign or session id, and there are _flying and _forceSummon bools next to
      // _explicitlyHidden, three adjacent bools that swap without a compile error.
      msg.Reset(_alias, _boardId, _creatureId, _explicitlyHidden, _flying, _forceSummon, _hp, _hpMax, _inventory, _position, _rotation, _scale, _stats, _statsMax, _torchState);
      // Id 859.
      return _requestorCampaignUpdateUniqueCreature3.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 859, msg);
    }

    /// <summary>
    /// Requestor for listing unique creatures, third form. It takes no caller input.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignListUniqueCreatures3Request, Api3CampaignListUniqueCreatures3Response> _requestorCampaignListUniqueCreatures3 = new BackendSocketClient.Requestor<Api3CampaignListUniqueCreatures3Request, Api3CampaignListUniqueCreatures3Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignListUniqueCreatures3(Action<Api3CampaignListUniqueCreatures3Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignListUniqueCreatures3.GetMsgObj();
      // No arguments are passed.
      msg.Reset();
      // Id 860.
      return _requestorCampaignListUniqueCreatures3.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 860, msg);
    }

    /// <summary>
    /// DecodeMessage uses this pool for msgId 93.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3UniqueUpdated3> _Api3UniqueUpdated3Pool = new VerySimpleThreadSafePool<Api3UniqueUpdated3>(3);

    /// <summary>
    /// Requestor for the second campaign settings read.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignSettingsGet2Request, Api3CampaignSettingsGet2Response> _requestorCampaignSettingsGet2 = new BackendSocketClient.Requestor<Api3CampaignSettingsGet2Request, Api3CampaignSettingsGet2Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignSettingsGet2(Action<Api3CampaignSettingsGet2Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignSettingsGet2.GetMsgObj();
      // No arguments. Same shape as CampaignSettingsGet, so the requestor and id are all that
      // separate them.
      msg.Reset();
      // Id 862.
      return _requestorCampaignSettingsGet2.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 862, msg);
    }

    /// <summary>
    /// Requestor for setting length units as two parallel arrays.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3LengthUnitsSetRequest, Api3LengthUnitsSetResponse> _requestorLengthUnitsSet = new BackendSocketClient.Requestor<Api3LengthUnitsSetRequest, Api3LengthUnitsSetResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle LengthUnitsSet(string[] _unitNames, float[] _unitSizes, Action<Api3LengthUnitsSetResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorLengthUnitsSet.GetMsgObj();
      // _unitNames and _unitSizes are passed as separate references. Nothing here compares their
      // lengths or checks either for null.
      msg.Reset(_unitNames, _unitSizes);
      // Id 863.
      return _requestorLengthUnitsSet.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 863, msg);
    }

    /// <summary>
    /// DecodeMessage uses this pool for msgId 96.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3LengthUnitsWereSet> _Api3LengthUnitsWereSetPool = new VerySimpleThreadSafePool<Api3LengthUnitsWereSet>(3);

    /// <summary>
    /// Requestor for adding a board and subscribing to it in one request.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3BoardAddNewAndSubscribeRequest, Api3BoardAddNewAndSubscribeResponse> _requestorBoardAddNewAndSubscribe = new BackendSocketClient.Requestor<Api3BoardAddNewAndSubscribeRequest, Api3BoardAddNewAndSubscribeResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle BoardAddNewAndSubscribe(bool _makeDefault, string _name, Action<Api3BoardAddNewAndSubscribeResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorBoardAddNewAndSubscribe.GetMsgObj();
      // The bool comes before the name only because of alphabetical ordering.
      msg.Reset(_makeDefault, _name);
      // Id 868.
      return _requestorBoardAddNewAndSubscribe.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 868, msg);
    }

    /// <summary>
    /// Requestor for updating a board's alias and description.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3BoardUpdateInfoRequest, Api3BoardUpdateInfoResponse> _requestorBoardUpdateInfo = new BackendSocketClient.Requestor<Api3BoardUpdateInfoRequest, Api3BoardUpdateInfoResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle BoardUpdateInfo(string _alias, NGuid _boardId, string _description, Action<Api3BoardUpdateInfoResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorBoardUpdateInfo.GetMsgObj();
      // _alias and _description are both strings, separated by _boardId. Swapping the two strings
      // compiles, so their order must follow the parameter names.
      msg.Reset(_alias, _boardId, _description);
      // Id 869.
      return _requestorBoardUpdateInfo.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 869, msg);
    }

    /// <summary>
    /// Requestor for a chat message to a single target string.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3SendChatMessageRequest, Api3SendChatMessageResponse> _requestorSendChatMessage = new BackendSocketClient.Requestor<Api3SendChatMessageRequest, Api3SendChatMessageResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle SendChatMessage(string[] _attachments, string _body, string _target, Action<Api3SendChatMessageResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorSendChatMessage.GetMsgObj();
      // Attachments, body and target reach Reset in alphabetical order. _body and _target are both
      // strings, so a swap would compile.
      msg.Reset(_attachments, _body, _target);
      // Id 870.
      return _requestorSendChatMessage.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 870, msg);
    }

    /// <summary>
    /// Requestor for a chat message to several targets.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3SendChatMessageExplicitMultiRequest, Api3SendChatMessageExplicitMultiResponse> _requestorSendChatMessageExplicitMulti = new BackendSocketClient.Requestor<Api3SendChatMessageExplicitMultiRequest, Api3SendChatMessageExplicitMultiResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle SendChatMessageExplicitMulti(string[] _attachments, string _body, string[] _target, Action<Api3SendChatMessageExplicitMultiResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorSendChatMessageExplicitMulti.GetMsgObj();
      // Same argument order as SendChatMessage, but _target is a string array here. The two
      // methods differ in that parameter type, the requestor and the id.
      msg.Reset(_attachments, _body, _target);
      // Id 871.
      return _requestorSendChatMessageExplicitMulti.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 871, msg);
    }

    /// <summary>
    /// DecodeMessage uses this pool for msgId 104.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3ChatMessage> _Api3ChatMessagePool = new VerySimpleThreadSafePool<Api3ChatMessage>(3);

    /// <summary>
    /// Requestor for obtaining a sector upload URL.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3GetSectorUploadUrlRequest, Api3GetSectorUploadUrlResponse> _requestorGetSectorUploadUrl = new BackendSocketClient.Requestor<Api3GetSectorUploadUrlRequest, Api3GetSectorUploadUrlResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle GetSectorUploadUrl(NGuid _checksum, int _format, NGuid _nonCritBoardId, NGuid _nonCritCampaignId, uint _packedSectorIds, Action<Api3GetSectorUploadUrlResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorGetSectorUploadUrl.GetMsgObj();
      // Five values: checksum, format, two noncrit ids and packed sector ids. _nonCritBoardId and
      // _nonCritCampaignId are both NGuid, as is _checksum, so those three can be swapped without
      // a compile error. _packedSectorIds is passed as the uint given.
      msg.Reset(_checksum, _format, _nonCritBoardId, _nonCritCampaignId, _packedSectorIds);
      // Id 874.
      return _requestorGetSectorUploadUrl.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 874, msg);
    }

    /// <summary>
    /// Requestor for committing a sector upload.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CommitSectorUploadRequest, Api3CommitSectorUploadResponse> _requestorCommitSectorUpload = new BackendSocketClient.Requestor<Api3CommitSectorUploadRequest, Api3CommitSectorUploadResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CommitSectorUpload(bool _isStateFile, ulong _mostRecentGlobalId, NGuid _nonCritBoardId, NGuid _nonCritCampaignId, string _uploadToken, Action<Api3CommitSectorUploadResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCommitSectorUpload.GetMsgObj();
      // _mostRecentGlobalId is a ulong and passes through unchanged. _uploadToken goes last by
      // alphabetical order and is not checked here.
      msg.Reset(_isStateFile, _mostRecentGlobalId, _nonCritBoardId, _nonCritCampaignId, _uploadToken);
      // Id 875, directly after the URL request.
      return _requestorCommitSectorUpload.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 875, msg);
    }

    /// <summary>
    /// Requestor for updating board atmosphere state. It takes one Api3Atmosphere0 value.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3UpdateBoardAtmosphereState0Request, Api3UpdateBoardAtmosphereState0Response> _requestorUpdateBoardAtmosphereState0 = new BackendSocketClient.Requestor<Api3UpdateBoardAtmosphereState0Request, Api3UpdateBoardAtmosphereState0Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle UpdateBoardAtmosphereState0(Api3Atmosphere0 _atmosphere, Action<Api3UpdateBoardAtmosphereState0Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorUpdateBoardAtmosphereState0.GetMsgObj();
      // The whole atmosphere object is the request. No board id is sent with it.
      msg.Reset(_atmosphere);
      // Id 876. The four state updates use 876 to 879 in file order.
      return _requestorUpdateBoardAtmosphereState0.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 876, msg);
    }

    /// <summary>
    /// Requestor for updating board mat state with one byte.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3UpdateBoardMatState0Request, Api3UpdateBoardMatState0Response> _requestorUpdateBoardMatState0 = new BackendSocketClient.Requestor<Api3UpdateBoardMatState0Request, Api3UpdateBoardMatState0Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle UpdateBoardMatState0(byte _boardMatColorIndex, Action<Api3UpdateBoardMatState0Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorUpdateBoardMatState0.GetMsgObj();
      // _boardMatColorIndex is a byte, so any value from 0 to 255 passes the type check. Nothing
      // here narrows that range.
      msg.Reset(_boardMatColorIndex);
      // Id 877.
      return _requestorUpdateBoardMatState0.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 877, msg);
    }

    /// <summary>
    /// Requestor for updating board water state with one Api3WaterState0 value.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3UpdateBoardWaterState0Request, Api3UpdateBoardWaterState0Response> _requestorUpdateBoardWaterState0 = new BackendSocketClient.Requestor<Api3UpdateBoardWaterState0Request, Api3UpdateBoardWaterState0Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle UpdateBoardWaterState0(Api3WaterState0 _waterState, Action<Api3UpdateBoardWaterState0Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorUpdateBoardWaterState0.GetMsgObj();
      // Only the water state value is sent.
      msg.Reset(_waterState);
      // Id 878.
      return _requestorUpdateBoardWaterState0.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 878, msg);
    }

    /// <summary>
    /// Requestor for updating board navigation state with one float.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3UpdateBoardNavState0Request, Api3UpdateBoardNavState0Response> _requestorUpdateBoardNavState0 = new BackendSocketClient.Requestor<Api3UpdateBoardNavState0Request, Api3UpdateBoardNavState0Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle UpdateBoardNavState0(float _north, Action<Api3UpdateBoardNavState0Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorUpdateBoardNavState0.GetMsgObj();
      // _north is a single float. Nothing here limits its range.
      msg.Reset(_north);
      // Id 879.
      return _requestorUpdateBoardNavState0.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 879, msg);
    }

    /// <summary>
    /// Requestor for reading board state. Unlike the updates above, it does name a board.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3GetBoardState0Request, Api3GetBoardState0Response> _requestorGetBoardState0 = new BackendSocketClient.Requestor<Api3GetBoardState0Request, Api3GetBoardState0Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle GetBoardState0(NGuid _nonCritBoardId, Action<Api3GetBoardState0Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorGetBoardState0.GetMsgObj();
      // Only _nonCritBoardId is sent.
      msg.Reset(_nonCritBoardId);
      // Id 880.
      return _requestorGetBoardState0.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 880, msg);
    }

    /// <summary>
    /// Requestor for sub-board sector masks, keyed by a ushort array of sub-board ids.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3GetSubBoardSectorMasks0Request, Api3GetSubBoardSectorMasks0Response> _requestorGetSubBoardSectorMasks0 = new BackendSocketClient.Requestor<Api3GetSubBoardSectorMasks0Request, Api3GetSubBoardSectorMasks0Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle GetSubBoardSectorMasks0(ushort[] _subBoardIds, Action<Api3GetSubBoardSectorMasks0Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorGetSubBoardSectorMasks0.GetMsgObj();
      // The ushort array goes to Reset as given. Nothing here checks it for null or empty.
      msg.Reset(_subBoardIds);
      // Id 881.
      return _requestorGetSubBoardSectorMasks0.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 881, msg);
    }

    /// <summary>
    /// Requestor for sub-board sector summaries. It takes masks and sub-board ids as two arrays.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3GetSubBoardSectorSummaries0Request, Api3GetSubBoardSectorSummaries0Response> _requestorGetSubBoardSectorSummaries0 = new BackendSocketClient.Requestor<Api3GetSubBoardSectorSummaries0Request, Api3GetSubBoardSectorSummaries0Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle GetSubBoardSectorSummaries0(long[] _sectorMasks, ushort[] _subBoardIds, Action<Api3GetSubBoardSectorSummaries0Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorGetSubBoardSectorSummaries0.GetMsgObj();
      // _sectorMasks (long[]) comes before _subBoardIds (ushort[]) alphabetically. Nothing here
      // compares their lengths.
      msg.Reset(_sectorMasks, _subBoardIds);
      // Id 882.
      return _requestorGetSubBoardSectorSummaries0.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 882, msg);
    }

    /// <summary>
    /// Requestor for obtaining a nonunique creatures upload URL. It has the same shape as
    /// GetSectorUploadUrl without the packed sector ids.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3GetNonuniqueCreaturesUploadUrlRequest, Api3GetNonuniqueCreaturesUploadUrlResponse> _requestorGetNonuniqueCreaturesUploadUrl = new BackendSocketClient.Requestor<Api3GetNonuniqueCreaturesUploadUrlRequest, Api3GetNonuniqueCreaturesUploadUrlResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle GetNonuniqueCreaturesUploadUrl(NGuid _checksum, int _format, NGuid _nonCritBoardId, NGuid _nonCritCampaignId, Action<Api3GetNonuniqueCreaturesUploadUrlResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorGetNonuniqueCreaturesUploadUrl.GetMsgObj();
      // Checksum, format and both noncrit ids are passed. Three of the four values are NGuid and
      // swap without a compile error.
      msg.Reset(_checksum, _format, _nonCritBoardId, _nonCritCampaignId);
      // Id 883.
      return _requestorGetNonuniqueCreaturesUploadUrl.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 883, msg);
    }

    /// <summary>
    /// Requestor for committing a nonunique creatures upload.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CommitNonuniqueCreaturesUploadRequest, Api3CommitNonuniqueCreaturesUploadResponse> _requestorCommitNonuniqueCreaturesUpload = new BackendSocketClient.Requestor<Api3CommitNonuniqueCreaturesUploadRequest, Api3CommitNonuniqueCreaturesUploadResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CommitNonuniqueCreaturesUpload(NGuid _nonCritBoardId, NGuid _nonCritCampaignId, string _uploadToken, Action<Api3CommitNonuniqueCreaturesUploadResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCommitNonuniqueCreaturesUpload.GetMsgObj();
      // Two NGuid ids and the upload token string go to Reset, with no state-file flag or global
      // id as in CommitSectorUpload.
      msg.Reset(_nonCritBoardId, _nonCritCampaignId, _uploadToken);
      // Id 884.
      return _requestorCommitNonuniqueCreaturesUpload.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 884, msg);
    }

    /// <summary>
    /// Requestor for marking a board upgraded. It takes no caller input.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3MarkBoardUpgradedForEarlyAccessRequest, Api3MarkBoardUpgradedForEarlyAccessResponse> _requestorMarkBoardUpgradedForEarlyAccess = new BackendSocketClient.Requestor<Api3MarkBoardUpgradedForEarlyAccessRequest, Api3MarkBoardUpgradedForEarlyAccessResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle MarkBoardUpgradedForEarlyAccess(Action<Api3MarkBoardUpgradedForEarlyAccessResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorMarkBoardUpgradedForEarlyAccess.GetMsgObj();
      // No arguments are passed.
      msg.Reset();
      // Id 885.
      return _requestorMarkBoardUpgradedForEarlyAccess.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 885, msg);
    }

    /// <summary>
    /// Requestor for marking a campaign upgraded. It takes no caller input.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3MarkCampaignUpgradedForEarlyAccessRequest, Api3MarkCampaignUpgradedForEarlyAccessResponse> _requestorMarkCampaignUpgradedForEarlyAccess = new BackendSocketClient.Requestor<Api3MarkCampaignUpgradedForEarlyAccessRequest, Api3MarkCampaignUpgradedForEarlyAccessResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle MarkCampaignUpgradedForEarlyAccess(Action<Api3MarkCampaignUpgradedForEarlyAccessResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorMarkCampaignUpgradedForEarlyAccess.GetMsgObj();
      // No arguments. Same shape as the board form, so the requestor and id tell them apart.
      msg.Reset();
      // Id 886.
      return _requestorMarkCampaignUpgradedForEarlyAccess.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 886, msg);
    }

    /// <summary>
    /// DecodeMessage uses this pool for msgId 119.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3CampaignUpgradedForEarlyAccess> _Api3CampaignUpgradedForEarlyAccessPool = new VerySimpleThreadSafePool<Api3CampaignUpgradedForEarlyAccess>(3);

    /// <summary>
    /// Requestor for publishing a board.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3PublishBoardRequest, Api3PublishBoardResponse> _requestorPublishBoard = new BackendSocketClient.Requestor<Api3PublishBoardRequest, Api3PublishBoardResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle PublishBoard(NGuid _boardId, string _description, string _name, Action<Api3PublishBoardResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorPublishBoard.GetMsgObj();
      // _description and _name are both strings, separated only by nothing after _boardId, so
      // swapping them compiles.
      msg.Reset(_boardId, _description, _name);
      // Id 888.
      return _requestorPublishBoard.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 888, msg);
    }

    /// <summary>
    /// Requestor for listing the caller's published boards. It takes no caller input.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3ListOwnPublishedBoardsRequest, Api3ListOwnPublishedBoardsResponse> _requestorListOwnPublishedBoards = new BackendSocketClient.Requestor<Api3ListOwnPublishedBoardsRequest, Api3ListOwnPublishedBoardsResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle ListOwnPublishedBoards(Action<Api3ListOwnPublishedBoardsResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorListOwnPublishedBoards.GetMsgObj();
      // No arguments are passed.
      msg.Reset();
      // Id 889.
      return _requestorListOwnPublishedBoards.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 889, msg);
    }

    /// <summary>
    /// Requestor for deleting a published board by its id.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3DeletePublishedBoardRequest, Api3DeletePublishedBoardResponse> _requestorDeletePublishedBoard = new BackendSocketClient.Requestor<Api3DeletePublishedBoardRequest, Api3DeletePublishedBoardResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle DeletePublishedBoard(NGuid _publishedBoardId, Action<Api3DeletePublishedBoardResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorDeletePublishedBoard.GetMsgObj();
      // Only _publishedBoardId is sent.
      msg.Reset(_publishedBoardId);
      // Id 890.
      return _requestorDeletePublishedBoard.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 890, msg);
    }

    /// <summary>
    /// Requestor for enabling or disabling a published board.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3SetPublishedBoardStateRequest, Api3SetPublishedBoardStateResponse> _requestorSetPublishedBoardState = new BackendSocketClient.Requestor<Api3SetPublishedBoardStateRequest, Api3SetPublishedBoardStateResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle SetPublishedBoardState(bool _enabled, NGuid _publishedBoardId, Action<Api3SetPublishedBoardStateResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorSetPublishedBoardState.GetMsgObj();
      // The bool comes first only because of alphabetical ordering.
      msg.Reset(_enabled, _publishedBoardId);
      // Id 891.
      return _requestorSetPublishedBoardState.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 891, msg);
    }

    /// <summary>
    /// DecodeMessage uses this pool for msgId 124.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3PublishedBoardUpdated> _Api3PublishedBoardUpdatedPool = new VerySimpleThreadSafePool<Api3PublishedBoardUpdated>(3);
    /// <summary>
    /// DecodeMessage uses this pool for msgId 125.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3PublishedBoardDeleted> _Api3PublishedBoardDeletedPool = new VerySimpleThreadSafePool<Api3PublishedBoardDeleted>(3);

    /// <summary>
    /// Requestor for adding a published board to a campaign under a given name.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3AddPublishedBoardToCampaignRequest, Api3AddPublishedBoardToCampaignResponse> _requestorAddPublishedBoardToCampaign = new BackendSocketClient.Requestor<Api3AddPublishedBoardToCampaignRequest, Api3AddPublishedBoardToCampaignResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle AddPublishedBoardToCampaign(string _name, NGuid _publishedBoardId, Action<Api3AddPublishedBoardToCampaignResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorAddPublishedBoardToCampaign.GetMsgObj();
      // The name string and published board id go to Reset in alphabetical order.
      msg.Reset(_name, _publishedBoardId);
      // Id 894.
      return _requestorAddPublishedBoardToCampaign.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 894, msg);
    }

    /// <summary>
    /// Requestor for setting several bookmarks at once as parallel arrays.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3BookmarksSetRequest, Api3BookmarksSetResponse> _requestorBookmarksSet = new BackendSocketClient.Requestor<Api3BookmarksSetRequest, Api3BookmarksSetResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle BookmarksSet(string[] _alias, string[] _description, float[] _height, float[] _posXs, float[] _posYs, float[] _posZs, Action<Api3BookmarksSetResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorBookmarksSet.GetMsgObj();
      // Six arrays go to Reset: alias, description, height and three coordinate arrays. Nothing
      // here checks that they are non-null or of equal length. _height, _posXs, _posYs and _posZs
      // are all float[], so a swap among them compiles.
      msg.Reset(_alias, _description, _height, _posXs, _posYs, _posZs);
      // Id 895.
      return _requestorBookmarksSet.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 895, msg);
    }

    /// <summary>
    /// Requestor for rolling back a campaign upgrade.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3RollbackEarlyAccessCampaignUpgradeRequest, Api3RollbackEarlyAccessCampaignUpgradeResponse> _requestorRollbackEarlyAccessCampaignUpgrade = new BackendSocketClient.Requestor<Api3RollbackEarlyAccessCampaignUpgradeRequest, Api3RollbackEarlyAccessCampaignUpgradeResponse>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle RollbackEarlyAccessCampaignUpgrade(NGuid _campaignId, Action<Api3RollbackEarlyAccessCampaignUpgradeResponse> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorRollbackEarlyAccessCampaignUpgrade.GetMsgObj();
      // Only the campaign id is sent.
      msg.Reset(_campaignId);
      // Id 896.
      return _requestorRollbackEarlyAccessCampaignUpgrade.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 896, msg);
    }

    /// <summary>
    /// DecodeMessage uses this pool for msgId 129, the highest id with a case.
    /// </summary>
    private static readonly VerySimpleThreadSafePool<Api3CampaignDowngradedFromEarlyAccess> _Api3CampaignDowngradedFromEarlyAccessPool = new VerySimpleThreadSafePool<Api3CampaignDowngradedFromEarlyAccess>(3);

    /// <summary>
    /// Requestor for the third campaign listing form, the last request in the class.
    /// </summary>
    private static readonly BackendSocketClient.Requestor<Api3CampaignList3Request, Api3CampaignList3Response> _requestorCampaignList3 = new BackendSocketClient.Requestor<Api3CampaignList3Request, Api3CampaignList3Response>();

    /// <param name="timeout">Number of seconds to wait before timeout, defaults to 15 seconds if not set.</param>
    public static WsRequestHandle CampaignList3(NGuid _sessionId, Action<Api3CampaignList3Response> callback, Action<Exception> exceptionCallback, System.Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
    {
      var msg = _requestorCampaignList3.GetMsgObj();
      // Only the session id is sent, as in CampaignList2.
      msg.Reset(_sessionId);
      // Id 898, the highest request id passed in this class.
      return _requestorCampaignList3.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 898, msg);
    }

    /// <summary>
    /// Turns one incoming message into an object chosen by msgId. Each known id takes an item from
    /// its pool, lets the item read itself from data starting at byteOffset, sets the item's Pool
    /// to that same pool and returns it as IWsMsg. byteOffset is passed by ref so that the caller
    /// sees how far Read advanced.
    /// </summary>
    public static IWsMsg DecodeMessage(int msgId, NativeRefView<byte> data, ref int byteOffset)
    {
      // Each case follows the same three steps. A new message type needs its own pool field and a
      // case that uses that one pool for both GetItem and the Pool assignment.
      switch (msgId)
      {
        // msgId 53 is the lowest handled id. Any id below 53 falls to default.
        case 53:
          {
            // The item comes from the pool dedicated to this message type, never from another
            // case's pool.
            var msg = _Api3NewUniqueAddedPool.GetItem();
            // Read receives byteOffset by ref, so after a successful decode the caller's offset
            // points past this message's bytes.
            msg.Read(data, ref byteOffset);
            // Pool is set after Read. If Read throws, the exception leaves the method before this
            // step and nothing is returned.
            msg.Pool = _Api3NewUniqueAddedPool;
            return msg;
          }
        // msgId 54. The ids 53 to 63 each have a case, with no gaps.
        case 54:
          {
            var msg = _Api3UniqueUpdatedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3UniqueUpdatedPool;
            return msg;
          }
        case 55:
          {
            var msg = _Api3UniqueRemovedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3UniqueRemovedPool;
            return msg;
          }
        case 56:
          {
            var msg = _Api3MemberRightsUpdatedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3MemberRightsUpdatedPool;
            return msg;
          }
        case 57:
          {
            var msg = _Api3CampaignInviteAddedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3CampaignInviteAddedPool;
            return msg;
          }
        case 58:
          {
            var msg = _Api3CampaignInviteRemovedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3CampaignInviteRemovedPool;
            return msg;
          }
        case 59:
          {
            var msg = _Api3CampaignMemberAddedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3CampaignMemberAddedPool;
            return msg;
          }
        case 60:
          {
            var msg = _Api3CampaignMemberRemovedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3CampaignMemberRemovedPool;
            return msg;
          }
        case 61:
          {
            var msg = _Api3CampaignBoardUpdatedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3CampaignBoardUpdatedPool;
            return msg;
          }
        case 62:
          {
            var msg = _Api3CampaignBoardRemovedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3CampaignBoardRemovedPool;
            return msg;
          }
        case 63:
          {
            var msg = _Api3UserCampaignPlayStateChangedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3UserCampaignPlayStateChangedPool;
            return msg;
          }
        // msgId 66. The ids 64 and 65 have no case, so they fall to default and return null.
        case 66:
          {
            var msg = _Api3MemberRightsUpdated2Pool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3MemberRightsUpdated2Pool;
            return msg;
          }
        // msgId 75. The ids 67 to 74 have no case and return null.
        case 75:
          {
            var msg = _Api3NewUniqueAdded2Pool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3NewUniqueAdded2Pool;
            return msg;
          }
        case 76:
          {
            var msg = _Api3UniqueUpdated2Pool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3UniqueUpdated2Pool;
            return msg;
          }
        // msgId 82. The ids 77 to 81 have no case and return null.
        case 82:
          {
            var msg = _Api3BookmarkWasSetPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3BookmarkWasSetPool;
            return msg;
          }
        case 83:
          {
            var msg = _Api3BookmarkWasDeletedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3BookmarkWasDeletedPool;
            return msg;
          }
        // msgId 85. The id 84 has no case and returns null.
        case 85:
          {
            var msg = _Api3SummonsToBoardPositionPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3SummonsToBoardPositionPool;
            return msg;
          }
        // msgId 87. The id 86 has no case and returns null.
        case 87:
          {
            var msg = _Api3CreatureStatNamesWereSetPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3CreatureStatNamesWereSetPool;
            return msg;
          }
        // msgId 93. The ids 88 to 92 have no case and return null.
        case 93:
          {
            var msg = _Api3UniqueUpdated3Pool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3UniqueUpdated3Pool;
            return msg;
          }
        // msgId 96. The ids 94 and 95 have no case and return null.
        case 96:
          {
            var msg = _Api3LengthUnitsWereSetPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3LengthUnitsWereSetPool;
            return msg;
          }
        // msgId 104. The ids 97 to 103 have no case and return null.
        case 104:
          {
            var msg = _Api3ChatMessagePool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3ChatMessagePool;
            return msg;
          }
        // msgId 119. The ids 105 to 118 have no case and return null.
        case 119:
          {
            var msg = _Api3CampaignUpgradedForEarlyAccessPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3CampaignUpgradedForEarlyAccessPool;
            return msg;
          }
        // msgId 124. The ids 120 to 123 have no case and return null.
        case 124:
          {
            var msg = _Api3PublishedBoardUpdatedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3PublishedBoardUpdatedPool;
            return msg;
          }
        case 125:
          {
            var msg = _Api3PublishedBoardDeletedPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3PublishedBoardDeletedPool;
            return msg;
          }
        // msgId 129. The ids 126 to 128 have no case and return null, as does every id above 129.
        case 129:
          {
            var msg = _Api3CampaignDowngradedFromEarlyAccessPool.GetItem();
            msg.Read(data, ref byteOffset);
            msg.Pool = _Api3CampaignDowngradedFromEarlyAccessPool;
            return msg;
          }
        // Unknown ids take no item from any pool and do not call Read, so byteOffset comes back
        // unchanged.
        default:
          // The caller receives null and must handle it.
          return null;
      }
    }
  }
}
