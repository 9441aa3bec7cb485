/*
 * Wraps a set of backend socket calls as static methods, and turns incoming server messages back
 * into objects. Each request method takes a message object from its own static Requestor and fills
 * it with the method's arguments through Reset. It then passes that object to Requestor.Request,
 * together with the caller's callbacks, the timeout and a numeric id that differs per method.
 * DecodeMessage works the other way: given a message id and a byte view, it takes an instance from
 * the matching static pool, reads its fields from the bytes, and tags it with that pool. The
 * requestors and pools are static fields, so every caller in the process shares them.
 */
using Bounce.Unmanaged;
using System;

namespace GarteTro
{
	/// <summary>
	/// The class holds no instance state, only one Requestor per request type and one pool per
	/// incoming message type, all created in static field initializers.
	/// </summary>
	public static class Api5
	{
		public const string Sha = "c1062c8a4ebccb07b1edc8b556a66aa948c6827c1f842514e832b899bd4b8cd2";

		/// <summary>
		/// One Requestor per call, typed by its request and response message classes.
		/// ListUniqueCreatures both takes its message object from it and sends through it.
		/// </summary>
		private static readonly BackendSocketClient.Requestor<Api5ListUniqueCreaturesRequest, Api5ListUniqueCreaturesResponse> _requestorListUniqueCreatures = new BackendSocketClient.Requestor<Api5ListUniqueCreaturesRequest, Api5ListUniqueCreaturesResponse>();
		/// <summary>
		/// Sends a request that carries no arguments. callback gets the typed response and
		/// exceptionCallback gets exceptions. shouldRetryCallback defaults to null and timeout to
		/// 15.0, and all four are passed to Request unchanged. Every request method below follows
		/// the same parameter pattern.
		/// </summary>
		public static WsRequestHandle ListUniqueCreatures(Action<Api5ListUniqueCreaturesResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			var msgObj = _requestorListUniqueCreatures.GetMsgObj();
			// Reset runs before Request in every method here, even when there are no arguments, so
			// Request only ever receives an object that has just been through Reset.
			msgObj.Reset();
			// 1280 is this call's id. Across the methods in this class the ids are all different
			// (1280, 1281, 1283 and so on up to 1297), so a new call needs a number none of them
			// uses.
			return _requestorListUniqueCreatures.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1280, msgObj);
		}

		private static readonly BackendSocketClient.Requestor<Api5AddUniqueCreatureRequest, Api5AddUniqueCreatureResponse> _requestorAddUniqueCreature = new BackendSocketClient.Requestor<Api5AddUniqueCreatureRequest, Api5AddUniqueCreatureResponse>();
		public static WsRequestHandle AddUniqueCreature(NGuid _campaignId, Api5UniqueCreature _creature, Action<Api5AddUniqueCreatureResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			var msgObj = _requestorAddUniqueCreature.GetMsgObj();
			// Reset takes the campaign id and the creature positionally, in the same order as this
			// method's parameters.
			msgObj.Reset(_campaignId, _creature);
			return _requestorAddUniqueCreature.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1281, msgObj);
		}


		/// <summary>
		/// Pool of decoded NewUniqueAdded messages. In this class it is used only by DecodeMessage
		/// case 2, and the constructor argument 3 is passed as is.
		/// </summary>
		private static readonly VerySimpleThreadSafePool<GarteTro.Api5NewUniqueAdded> _Api5NewUniqueAddedPool = new VerySimpleThreadSafePool<Api5NewUniqueAdded>(3);


		private static readonly BackendSocketClient.Requestor<Api5UpdateUniqueCreatureLinkRequest, Api5UpdateUniqueCreatureLinkResponse> _requestorUpdateUniqueCreatureLink = new BackendSocketClient.Requestor<Api5UpdateUniqueCreatureLinkRequest, Api5UpdateUniqueCreatureLinkResponse>();
		public static WsRequestHandle UpdateUniqueCreatureLink(NGuid _creatureId, string _link, Action<Api5UpdateUniqueCreatureLinkResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			var msgObj = _requestorUpdateUniqueCreatureLink.GetMsgObj();
			// The creature id and the new link string go into the message; the link is passed on
			// as given, including null or empty.
			msgObj.Reset(_creatureId, _link);
			return _requestorUpdateUniqueCreatureLink.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1283, msgObj);
		}


		/// <summary>
		/// Feeds DecodeMessage case 4.
		/// </summary>
		private static readonly VerySimpleThreadSafePool<GarteTro.Api5UniqueCreatureLinkUpdated> _Api5UniqueCreatureLinkUpdatedPool = new VerySimpleThreadSafePool<Api5UniqueCreatureLinkUpdated>(3);


		private static readonly BackendSocketClient.Requestor<Api5BookmarkSetRequest, Api5BookmarkSetResponse> _requestorBookmarkSet = new BackendSocketClient.Requestor<Api5BookmarkSetRequest, Api5BookmarkSetResponse>();
		public static WsRequestHandle BookmarkSet(Api5Bookmark _bookmark, Action<Api5BookmarkSetResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			var msgObj = _requestorBookmarkSet.GetMsgObj();
			// The whole Api5Bookmark object goes into the message in one Reset call, unlike the
			// update methods below, which send an id plus one string.
			msgObj.Reset(_bookmark);
			return _requestorBookmarkSet.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1285, msgObj);
		}


		/// <summary>
		/// Feeds DecodeMessage case 6.
		/// </summary>
		private static readonly VerySimpleThreadSafePool<GarteTro.Api5BookmarkWasSet> _Api5BookmarkWasSetPool = new VerySimpleThreadSafePool<Api5BookmarkWasSet>(3);


		private static readonly BackendSocketClient.Requestor<Api5BookmarkUpdateNameRequest, Api5BookmarkUpdateNameResponse> _requestorBookmarkUpdateName = new BackendSocketClient.Requestor<Api5BookmarkUpdateNameRequest, Api5BookmarkUpdateNameResponse>();
		public static WsRequestHandle BookmarkUpdateName(NGuid _bookmarkId, string _name, Action<Api5BookmarkUpdateNameResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			var msgObj = _requestorBookmarkUpdateName.GetMsgObj();
			// Pairs the bookmark id with the new name; BookmarkUpdateLink below has the same shape
			// but passes its string as the link.
			msgObj.Reset(_bookmarkId, _name);
			return _requestorBookmarkUpdateName.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1287, msgObj);
		}


		/// <summary>
		/// Feeds DecodeMessage case 8.
		/// </summary>
		private static readonly VerySimpleThreadSafePool<GarteTro.Api5BookmarkNameUpdated> _Api5BookmarkNameUpdatedPool = new VerySimpleThreadSafePool<Api5BookmarkNameUpdated>(3);


		private static readonly BackendSocketClient.Requestor<Api5BookmarkUpdateLinkRequest, Api5BookmarkUpdateLinkResponse> _requestorBookmarkUpdateLink = new BackendSocketClient.Requestor<Api5BookmarkUpdateLinkRequest, Api5BookmarkUpdateLinkResponse>();
		public static WsRequestHandle BookmarkUpdateLink(NGuid _bookmarkId, string _link, Action<Api5BookmarkUpdateLinkResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			var msgObj = _requestorBookmarkUpdateLink.GetMsgObj();
			msgObj.Reset(_bookmarkId, _link);
			return _requestorBookmarkUpdateLink.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1289, msgObj);
		}


		/// <summary>
		/// Feeds DecodeMessage case 10.
		/// </summary>
		private static readonly VerySimpleThreadSafePool<GarteTro.Api5BookmarkLinkUpdated> _Api5BookmarkLinkUpdatedPool = new VerySimpleThreadSafePool<Api5BookmarkLinkUpdated>(3);


		private static readonly BackendSocketClient.Requestor<Api5BookmarkListCurrentCampaignRequest, Api5BookmarkListCurrentCampaignResponse> _requestorBookmarkListCurrentCampaign = new BackendSocketClient.Requestor<Api5BookmarkListCurrentCampaignRequest, Api5BookmarkListCurrentCampaignResponse>();
		public static WsRequestHandle BookmarkListCurrentCampaign(Action<Api5BookmarkListCurrentCampaignResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			var msgObj = _requestorBookmarkListCurrentCampaign.GetMsgObj();
			// No campaign id is passed, unlike AddUniqueCreature; the message is only reset before
			// sending.
			msgObj.Reset();
			return _requestorBookmarkListCurrentCampaign.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1291, msgObj);
		}


		/// <summary>
		/// This call has no pool beside it, because no DecodeMessage case produces a board-state
		/// message.
		/// </summary>
		private static readonly BackendSocketClient.Requestor<Api5GetBoardStateRequest, Api5GetBoardStateResponse> _requestorGetBoardState = new BackendSocketClient.Requestor<Api5GetBoardStateRequest, Api5GetBoardStateResponse>();
		public static WsRequestHandle GetBoardState(NGuid _nonCritBoardId, Action<Api5GetBoardStateResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			var msgObj = _requestorGetBoardState.GetMsgObj();
			msgObj.Reset(_nonCritBoardId);
			return _requestorGetBoardState.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1292, msgObj);
		}

		private static readonly BackendSocketClient.Requestor<Api5CampaignGiveControlOfUniqueCreatureRequest, Api5CampaignGiveControlOfUniqueCreatureResponse> _requestorCampaignGiveControlOfUniqueCreature = new BackendSocketClient.Requestor<Api5CampaignGiveControlOfUniqueCreatureRequest, Api5CampaignGiveControlOfUniqueCreatureResponse>();
		public static WsRequestHandle CampaignGiveControlOfUniqueCreature(NGuid _campaignId, NGuid _creatureId, NGuid _userId, Action<Api5CampaignGiveControlOfUniqueCreatureResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			var msgObj = _requestorCampaignGiveControlOfUniqueCreature.GetMsgObj();
			// Reset takes three NGuids positionally: campaign, creature, user. Swapping two of
			// them at a call site still compiles, so argument order has to be checked by eye.
			msgObj.Reset(_campaignId, _creatureId, _userId);
			return _requestorCampaignGiveControlOfUniqueCreature.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1293, msgObj);
		}


		/// <summary>
		/// Feeds DecodeMessage case 14.
		/// </summary>
		private static readonly VerySimpleThreadSafePool<GarteTro.Api5UniqueCreatureOwnerAdded> _Api5UniqueCreatureOwnerAddedPool = new VerySimpleThreadSafePool<Api5UniqueCreatureOwnerAdded>(3);


		private static readonly BackendSocketClient.Requestor<Api5CampaignRemoveControlOfUniqueCreatureRequest, Api5CampaignRemoveControlOfUniqueCreatureResponse> _requestorCampaignRemoveControlOfUniqueCreature = new BackendSocketClient.Requestor<Api5CampaignRemoveControlOfUniqueCreatureRequest, Api5CampaignRemoveControlOfUniqueCreatureResponse>();
		public static WsRequestHandle CampaignRemoveControlOfUniqueCreature(NGuid _campaignId, NGuid _creatureId, NGuid _userId, Action<Api5CampaignRemoveControlOfUniqueCreatureResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			var msgObj = _requestorCampaignRemoveControlOfUniqueCreature.GetMsgObj();
			// The same three-NGuid order as CampaignGiveControlOfUniqueCreature applies here.
			msgObj.Reset(_campaignId, _creatureId, _userId);
			return _requestorCampaignRemoveControlOfUniqueCreature.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1295, msgObj);
		}


		/// <summary>
		/// Feeds DecodeMessage case 16.
		/// </summary>
		private static readonly VerySimpleThreadSafePool<GarteTro.Api5UniqueCreatureOwnerRemoved> _Api5UniqueCreatureOwnerRemovedPool = new VerySimpleThreadSafePool<Api5UniqueCreatureOwnerRemoved>(3);


		private static readonly BackendSocketClient.Requestor<Api5BookmarkGetRequest, Api5BookmarkGetResponse> _requestorBookmarkGet = new BackendSocketClient.Requestor<Api5BookmarkGetRequest, Api5BookmarkGetResponse>();
		public static WsRequestHandle BookmarkGet(NGuid _bookmarkId, Action<Api5BookmarkGetResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			var msgObj = _requestorBookmarkGet.GetMsgObj();
			msgObj.Reset(_bookmarkId);
			return _requestorBookmarkGet.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1297, msgObj);
		}

		/// <summary>
		/// Maps an incoming message id to a pooled message object filled from data. byteOffset is
		/// passed by reference into Read, so any change Read makes to it is visible to the caller
		/// after return.
		/// </summary>
		public static IWsMsg DecodeMessage(int msgId, NativeRefView<byte> data, ref int byteOffset)
		{
			// Handles ids 2, 4, 6, 8, 10, 14 and 16. For example, id 6 takes an Api5BookmarkWasSet
			// from its pool, reads it, and returns it.
			switch (msgId)
			{
				case 2:
					var msg2 = _Api5NewUniqueAddedPool.GetItem();
					// Read runs on the pooled instance before Pool is assigned. The object
					// returned is therefore filled from the current bytes and carries the pool it
					// came from.
					msg2.Read(data, ref byteOffset);
					msg2.Pool = _Api5NewUniqueAddedPool;
					return msg2;
				case 4:
					var msg4 = _Api5UniqueCreatureLinkUpdatedPool.GetItem();
					msg4.Read(data, ref byteOffset);
					msg4.Pool = _Api5UniqueCreatureLinkUpdatedPool;
					return msg4;
				case 6:
					var msg6 = _Api5BookmarkWasSetPool.GetItem();
					msg6.Read(data, ref byteOffset);
					msg6.Pool = _Api5BookmarkWasSetPool;
					return msg6;
				case 8:
					var msg8 = _Api5BookmarkNameUpdatedPool.GetItem();
					msg8.Read(data, ref byteOffset);
					msg8.Pool = _Api5BookmarkNameUpdatedPool;
					return msg8;
				case 10:
					var msg10 = _Api5BookmarkLinkUpdatedPool.GetItem();
					msg10.Read(data, ref byteOffset);
					msg10.Pool = _Api5BookmarkLinkUpdatedPool;
					return msg10;
				case 14:
					var msg14 = _Api5UniqueCreatureOwnerAddedPool.GetItem();
					msg14.Read(data, ref byteOffset);
					msg14.Pool = _Api5UniqueCreatureOwnerAddedPool;
					return msg14;
				case 16:
					var msg16 = _Api5UniqueCreatureOwnerRemovedPool.GetItem();
					msg16.Read(data, ref byteOffset);
					msg16.Pool = _Api5UniqueCreatureOwnerRemovedPool;
					return msg16;
				// Any other id, including 12 and every odd number, yields null with byteOffset
				// untouched.
				default:
					return null;
			}
		}
	}
}
