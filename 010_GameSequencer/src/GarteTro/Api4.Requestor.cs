/*
 * Wraps each backend request of one API in a typed static method and turns incoming event messages
 * into typed, pooled objects. Every request method takes the same path: it gets a request object
 * from its own static Requestor, loads the call's arguments into it with Reset, and passes it to
 * Requestor.Request with the success, exception and optional retry callbacks, a timeout and a
 * fixed numeric message id, returning the WsRequestHandle it gets back. The Requestor and pool
 * fields are static and shared by every caller of this class. DecodeMessage runs the other way: it
 * maps an incoming message id to one of the pools, fills an object from the byte view and records
 * on it the pool it came from.
 */
using System;
using System.Collections.Generic;
using Bounce.Unmanaged;
using static Lansarex.TaleSpire.Runtime.BackendSocketClient;

namespace GarteTro
{
	// begin common funcs

	public static class Api4
	{
		public const string Sha = "7c3b498dd40fa5ee712f52c9e3c4a039779884367395ee31db031d6a3dfeffb7";

	// end common funcs

		private static readonly Requestor<Api4ReportErrorRequest, Api4ReportErrorResponse> _requestorReportError = new Requestor<Api4ReportErrorRequest, Api4ReportErrorResponse>();

		/// <summary>
		/// ReportError takes a board id, a campaign id and a message string, in that order,
		/// followed by the four call-control parameters that every request method here shares:
		/// success callback, exception callback, an optional retry predicate over WsRequestFailure
		/// that defaults to null, and a float timeout that defaults to 15.0. Because these are C#
		/// default parameters, the defaults are compiled into each calling site, so changing them
		/// here only reaches callers once they are rebuilt.
		/// </summary>
		public static WsRequestHandle ReportError(NGuid _boardId, NGuid _campaignId, string _msg, Action<Api4ReportErrorResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			// The request object is obtained from this method's own Requestor instead of being
			// constructed, and Reset runs on it before Request, so the object handed over holds
			// this call's arguments.
			Api4ReportErrorRequest msgObj = _requestorReportError.GetMsgObj();
			msgObj.Reset(_boardId, _campaignId, _msg);
			// Request receives the callbacks, the timeout, the message id and the filled object,
			// and its handle is returned unchanged. The ids passed by the request methods in this
			// class are all distinct; giving a new method one already in use would send two
			// different requests under the same id.
			return _requestorReportError.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1024, msgObj);
		}

		/// <summary>
		/// Each request method has its own static readonly Requestor typed by its request and
		/// response pair, created once when the class is initialised and shared by every caller of
		/// that method.
		/// </summary>
		private static readonly Requestor<Api4GetNewsRequest, Api4GetNewsResponse> _requestorGetNews = new Requestor<Api4GetNewsRequest, Api4GetNewsResponse>();

		public static WsRequestHandle GetNews(Action<Api4GetNewsResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4GetNewsRequest msgObj = _requestorGetNews.GetMsgObj();
			// GetNews takes no arguments, yet Reset is still called with none, keeping the same
			// three-step order as every other request method.
			msgObj.Reset();
			return _requestorGetNews.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1025, msgObj);
		}

		private static readonly Requestor<Api4AddNewsRequest, Api4AddNewsResponse> _requestorAddNews = new Requestor<Api4AddNewsRequest, Api4AddNewsResponse>();

		/// <summary>
		/// Parameters follow the alphabetical order of their names (body, change entries, title)
		/// rather than grouping by meaning, and Reset receives them in that same order; every
		/// method in this class keeps that rule.
		/// </summary>
		public static WsRequestHandle AddNews(string _body, List<string> _changeEntries, string _title, Action<Api4AddNewsResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4AddNewsRequest msgObj = _requestorAddNews.GetMsgObj();
			// The list is forwarded to Reset as a reference; nothing in this method checks it for
			// null or empty.
			msgObj.Reset(_body, _changeEntries, _title);
			return _requestorAddNews.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1026, msgObj);
		}

		private static readonly Requestor<Api4UpdateNewsRequest, Api4UpdateNewsResponse> _requestorUpdateNews = new Requestor<Api4UpdateNewsRequest, Api4UpdateNewsResponse>();

		/// <summary>
		/// Alphabetical ordering puts _id and _published between the change entries and the title.
		/// _body and _title are both strings, so swapping them by position still compiles; named
		/// arguments guard against that.
		/// </summary>
		public static WsRequestHandle UpdateNews(string _body, List<string> _changeEntries, NGuid _id, bool _published, string _title, Action<Api4UpdateNewsResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateNewsRequest msgObj = _requestorUpdateNews.GetMsgObj();
			msgObj.Reset(_body, _changeEntries, _id, _published, _title);
			return _requestorUpdateNews.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1027, msgObj);
		}

		private static readonly Requestor<Api4DeleteNewsRequest, Api4DeleteNewsResponse> _requestorDeleteNews = new Requestor<Api4DeleteNewsRequest, Api4DeleteNewsResponse>();

		public static WsRequestHandle DeleteNews(NGuid _id, Action<Api4DeleteNewsResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			// DeleteNews sends only an NGuid, and no pool sits beside it; none of the news methods
			// has an event case in DecodeMessage.
			Api4DeleteNewsRequest msgObj = _requestorDeleteNews.GetMsgObj();
			msgObj.Reset(_id);
			return _requestorDeleteNews.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1028, msgObj);
		}

		private static readonly Requestor<Api4ListUniqueCreaturesRequest, Api4ListUniqueCreaturesResponse> _requestorListUniqueCreatures = new Requestor<Api4ListUniqueCreaturesRequest, Api4ListUniqueCreaturesResponse>();

		public static WsRequestHandle ListUniqueCreatures(Action<Api4ListUniqueCreaturesResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			// Like GetNews, this listing call sends no arguments and has no pool beside it for
			// DecodeMessage.
			Api4ListUniqueCreaturesRequest msgObj = _requestorListUniqueCreatures.GetMsgObj();
			msgObj.Reset();
			return _requestorListUniqueCreatures.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1029, msgObj);
		}

		private static readonly Requestor<Api4AddUniqueCreatureRequest, Api4AddUniqueCreatureResponse> _requestorAddUniqueCreature = new Requestor<Api4AddUniqueCreatureRequest, Api4AddUniqueCreatureResponse>();
		/// <summary>
		/// From this method onward, each request has a VerySimpleThreadSafePool beside its
		/// Requestor, built with the argument 3. These private pools are read only by
		/// DecodeMessage, never by the request method next to them, so removing one breaks the
		/// matching decode case rather than the request.
		/// </summary>
		private static readonly VerySimpleThreadSafePool<Api4NewUniqueAdded> _Api4NewUniqueAddedPool = new VerySimpleThreadSafePool<Api4NewUniqueAdded>(3);

		public static WsRequestHandle AddUniqueCreature(NGuid _campaignId, Api4UniqueCreature _creature, Action<Api4AddUniqueCreatureResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4AddUniqueCreatureRequest msgObj = _requestorAddUniqueCreature.GetMsgObj();
			// _creature arrives as an Api4UniqueCreature built by the caller and is passed on
			// whole, together with the campaign id.
			msgObj.Reset(_campaignId, _creature);
			// 1030 closes the run 1024 to 1030 used, one apart, by the first seven request
			// methods; from UpdateUniqueCreatureLocation onward the ids are two apart, 1032
			// through 1058.
			return _requestorAddUniqueCreature.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1030, msgObj);
		}

		private static readonly Requestor<Api4UpdateUniqueCreatureLocationRequest, Api4UpdateUniqueCreatureLocationResponse> _requestorUpdateUniqueCreatureLocation = new Requestor<Api4UpdateUniqueCreatureLocationRequest, Api4UpdateUniqueCreatureLocationResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UniqueCreatureLocationUpdated> _Api4UniqueCreatureLocationUpdatedPool = new VerySimpleThreadSafePool<Api4UniqueCreatureLocationUpdated>(3);

		public static WsRequestHandle UpdateUniqueCreatureLocation(NGuid _creatureId, bool _forceSummon, Api4CreatureLocation _location, Action<Api4UpdateUniqueCreatureLocationResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateUniqueCreatureLocationRequest msgObj = _requestorUpdateUniqueCreatureLocation.GetMsgObj();
			// The creature id, the _forceSummon flag and the new location all travel in one
			// request, in the alphabetical order they are passed to Reset.
			msgObj.Reset(_creatureId, _forceSummon, _location);
			return _requestorUpdateUniqueCreatureLocation.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1032, msgObj);
		}

		private static readonly Requestor<Api4UpdateUniqueCreatureNameRequest, Api4UpdateUniqueCreatureNameResponse> _requestorUpdateUniqueCreatureName = new Requestor<Api4UpdateUniqueCreatureNameRequest, Api4UpdateUniqueCreatureNameResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UniqueCreatureNameUpdated> _Api4UniqueCreatureNameUpdatedPool = new VerySimpleThreadSafePool<Api4UniqueCreatureNameUpdated>(3);

		public static WsRequestHandle UpdateUniqueCreatureName(NGuid _creatureId, string _name, Action<Api4UpdateUniqueCreatureNameResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateUniqueCreatureNameRequest msgObj = _requestorUpdateUniqueCreatureName.GetMsgObj();
			// Nothing here checks _name for null or length before it is passed to Reset.
			msgObj.Reset(_creatureId, _name);
			return _requestorUpdateUniqueCreatureName.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1034, msgObj);
		}

		private static readonly Requestor<Api4UpdateUniqueCreatureStatsRequest, Api4UpdateUniqueCreatureStatsResponse> _requestorUpdateUniqueCreatureStats = new Requestor<Api4UpdateUniqueCreatureStatsRequest, Api4UpdateUniqueCreatureStatsResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UniqueCreatureStatsUpdated> _Api4UniqueCreatureStatsUpdatedPool = new VerySimpleThreadSafePool<Api4UniqueCreatureStatsUpdated>(3);

		/// <summary>
		/// _stats is passed as one Api4CreatureStats object rather than as separate values.
		/// </summary>
		public static WsRequestHandle UpdateUniqueCreatureStats(NGuid _creatureId, Api4CreatureStats _stats, Action<Api4UpdateUniqueCreatureStatsResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateUniqueCreatureStatsRequest msgObj = _requestorUpdateUniqueCreatureStats.GetMsgObj();
			msgObj.Reset(_creatureId, _stats);
			return _requestorUpdateUniqueCreatureStats.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1036, msgObj);
		}

		private static readonly Requestor<Api4UpdateUniqueCreatureColorsRequest, Api4UpdateUniqueCreatureColorsResponse> _requestorUpdateUniqueCreatureColors = new Requestor<Api4UpdateUniqueCreatureColorsRequest, Api4UpdateUniqueCreatureColorsResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UniqueCreatureColorsUpdated> _Api4UniqueCreatureColorsUpdatedPool = new VerySimpleThreadSafePool<Api4UniqueCreatureColorsUpdated>(3);

		/// <summary>
		/// _colors comes before _creatureId under the alphabetical rule; UpdateUniqueActiveMorph
		/// and UpdateUniqueCreatureActiveEmotes also put the creature id last, while the other
		/// creature updates put it first, so check positional calls against the signature.
		/// </summary>
		public static WsRequestHandle UpdateUniqueCreatureColors(Api4CreatureColors _colors, NGuid _creatureId, Action<Api4UpdateUniqueCreatureColorsResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateUniqueCreatureColorsRequest msgObj = _requestorUpdateUniqueCreatureColors.GetMsgObj();
			msgObj.Reset(_colors, _creatureId);
			return _requestorUpdateUniqueCreatureColors.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1038, msgObj);
		}

		private static readonly Requestor<Api4UpdateUniqueCreatureHideStateRequest, Api4UpdateUniqueCreatureHideStateResponse> _requestorUpdateUniqueCreatureHideState = new Requestor<Api4UpdateUniqueCreatureHideStateRequest, Api4UpdateUniqueCreatureHideStateResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UniqueCreatureHideStateUpdated> _Api4UniqueCreatureHideStateUpdatedPool = new VerySimpleThreadSafePool<Api4UniqueCreatureHideStateUpdated>(3);

		/// <summary>
		/// HideState, TorchState and MoveState each pair the creature id with a single bool and
		/// have the same parameter shape, so calling the wrong one still compiles; only the method
		/// name, request type and id (1040, 1042 or 1044) differ.
		/// </summary>
		public static WsRequestHandle UpdateUniqueCreatureHideState(NGuid _creatureId, bool _hideState, Action<Api4UpdateUniqueCreatureHideStateResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateUniqueCreatureHideStateRequest msgObj = _requestorUpdateUniqueCreatureHideState.GetMsgObj();
			msgObj.Reset(_creatureId, _hideState);
			return _requestorUpdateUniqueCreatureHideState.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1040, msgObj);
		}

		private static readonly Requestor<Api4UpdateUniqueCreatureTorchStateRequest, Api4UpdateUniqueCreatureTorchStateResponse> _requestorUpdateUniqueCreatureTorchState = new Requestor<Api4UpdateUniqueCreatureTorchStateRequest, Api4UpdateUniqueCreatureTorchStateResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UniqueCreatureTorchStateUpdated> _Api4UniqueCreatureTorchStateUpdatedPool = new VerySimpleThreadSafePool<Api4UniqueCreatureTorchStateUpdated>(3);

		public static WsRequestHandle UpdateUniqueCreatureTorchState(NGuid _creatureId, bool _torchState, Action<Api4UpdateUniqueCreatureTorchStateResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateUniqueCreatureTorchStateRequest msgObj = _requestorUpdateUniqueCreatureTorchState.GetMsgObj();
			msgObj.Reset(_creatureId, _torchState);
			return _requestorUpdateUniqueCreatureTorchState.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1042, msgObj);
		}

		private static readonly Requestor<Api4UpdateUniqueCreatureMoveStateRequest, Api4UpdateUniqueCreatureMoveStateResponse> _requestorUpdateUniqueCreatureMoveState = new Requestor<Api4UpdateUniqueCreatureMoveStateRequest, Api4UpdateUniqueCreatureMoveStateResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UniqueCreatureMoveStateUpdated> _Api4UniqueCreatureMoveStateUpdatedPool = new VerySimpleThreadSafePool<Api4UniqueCreatureMoveStateUpdated>(3);

		public static WsRequestHandle UpdateUniqueCreatureMoveState(NGuid _creatureId, bool _flying, Action<Api4UpdateUniqueCreatureMoveStateResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			// _flying is the only move-state value sent; Reset receives it after the creature id.
			Api4UpdateUniqueCreatureMoveStateRequest msgObj = _requestorUpdateUniqueCreatureMoveState.GetMsgObj();
			msgObj.Reset(_creatureId, _flying);
			return _requestorUpdateUniqueCreatureMoveState.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1044, msgObj);
		}

		private static readonly Requestor<Api4UpdateUniqueCreatureMorphAssetsRequest, Api4UpdateUniqueCreatureMorphAssetsResponse> _requestorUpdateUniqueCreatureMorphAssets = new Requestor<Api4UpdateUniqueCreatureMorphAssetsRequest, Api4UpdateUniqueCreatureMorphAssetsResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UniqueCreatureMorphAssetsUpdated> _Api4UniqueCreatureMorphAssetsUpdatedPool = new VerySimpleThreadSafePool<Api4UniqueCreatureMorphAssetsUpdated>(3);

		/// <summary>
		/// _morphAssetIds is an NGuid array forwarded without a null or length check.
		/// </summary>
		public static WsRequestHandle UpdateUniqueCreatureMorphAssets(NGuid _creatureId, NGuid[] _morphAssetIds, Action<Api4UpdateUniqueCreatureMorphAssetsResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateUniqueCreatureMorphAssetsRequest msgObj = _requestorUpdateUniqueCreatureMorphAssets.GetMsgObj();
			msgObj.Reset(_creatureId, _morphAssetIds);
			return _requestorUpdateUniqueCreatureMorphAssets.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1046, msgObj);
		}

		private static readonly Requestor<Api4UpdateUniqueCreatureScalesRequest, Api4UpdateUniqueCreatureScalesResponse> _requestorUpdateUniqueCreatureScales = new Requestor<Api4UpdateUniqueCreatureScalesRequest, Api4UpdateUniqueCreatureScalesResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UniqueCreatureScalesUpdated> _Api4UniqueCreatureScalesUpdatedPool = new VerySimpleThreadSafePool<Api4UniqueCreatureScalesUpdated>(3);

		/// <summary>
		/// _packedScales is a single long forwarded as is; this method neither packs nor unpacks
		/// it.
		/// </summary>
		public static WsRequestHandle UpdateUniqueCreatureScales(NGuid _creatureId, long _packedScales, Action<Api4UpdateUniqueCreatureScalesResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateUniqueCreatureScalesRequest msgObj = _requestorUpdateUniqueCreatureScales.GetMsgObj();
			msgObj.Reset(_creatureId, _packedScales);
			return _requestorUpdateUniqueCreatureScales.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1048, msgObj);
		}

		private static readonly Requestor<Api4UpdateUniqueEmoteOverridesRequest, Api4UpdateUniqueEmoteOverridesResponse> _requestorUpdateUniqueEmoteOverrides = new Requestor<Api4UpdateUniqueEmoteOverridesRequest, Api4UpdateUniqueEmoteOverridesResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UniqueCreatureEmoteOverridesUpdated> _Api4UniqueCreatureEmoteOverridesUpdatedPool = new VerySimpleThreadSafePool<Api4UniqueCreatureEmoteOverridesUpdated>(3);

		/// <summary>
		/// The method and its request type are named without Creature, while the event type in the
		/// pool beside them includes it; search for both spellings when tracing this update.
		/// </summary>
		public static WsRequestHandle UpdateUniqueEmoteOverrides(NGuid _creatureId, Api4EmoteSlotOverride[] _emoteOverrides, Action<Api4UpdateUniqueEmoteOverridesResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateUniqueEmoteOverridesRequest msgObj = _requestorUpdateUniqueEmoteOverrides.GetMsgObj();
			msgObj.Reset(_creatureId, _emoteOverrides);
			return _requestorUpdateUniqueEmoteOverrides.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1050, msgObj);
		}

		private static readonly Requestor<Api4UpdateUniqueActiveMorphRequest, Api4UpdateUniqueActiveMorphResponse> _requestorUpdateUniqueActiveMorph = new Requestor<Api4UpdateUniqueActiveMorphRequest, Api4UpdateUniqueActiveMorphResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UniqueCreatureActiveMorphUpdated> _Api4UniqueCreatureActiveMorphUpdatedPool = new VerySimpleThreadSafePool<Api4UniqueCreatureActiveMorphUpdated>(3);

		/// <summary>
		/// _activeMorphIndex is a byte, so only 0 to 255 can be passed; the value reaches Reset
		/// unchanged.
		/// </summary>
		public static WsRequestHandle UpdateUniqueActiveMorph(byte _activeMorphIndex, NGuid _creatureId, Action<Api4UpdateUniqueActiveMorphResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateUniqueActiveMorphRequest msgObj = _requestorUpdateUniqueActiveMorph.GetMsgObj();
			msgObj.Reset(_activeMorphIndex, _creatureId);
			return _requestorUpdateUniqueActiveMorph.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1052, msgObj);
		}

		private static readonly Requestor<Api4UpdateUniqueCreatureActiveEmotesRequest, Api4UpdateUniqueCreatureActiveEmotesResponse> _requestorUpdateUniqueCreatureActiveEmotes = new Requestor<Api4UpdateUniqueCreatureActiveEmotesRequest, Api4UpdateUniqueCreatureActiveEmotesResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UniqueCreatureActiveEmotesUpdated> _Api4UniqueCreatureActiveEmotesUpdatedPool = new VerySimpleThreadSafePool<Api4UniqueCreatureActiveEmotesUpdated>(3);

		/// <summary>
		/// _activeEmoteIds is an NGuid array forwarded without a null or length check, ahead of the
		/// creature id in keeping with the alphabetical order.
		/// </summary>
		public static WsRequestHandle UpdateUniqueCreatureActiveEmotes(NGuid[] _activeEmoteIds, NGuid _creatureId, Action<Api4UpdateUniqueCreatureActiveEmotesResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateUniqueCreatureActiveEmotesRequest msgObj = _requestorUpdateUniqueCreatureActiveEmotes.GetMsgObj();
			msgObj.Reset(_activeEmoteIds, _creatureId);
			return _requestorUpdateUniqueCreatureActiveEmotes.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1054, msgObj);
		}

		private static readonly Requestor<Api4UpdateOwnUserAliasRequest, Api4UpdateOwnUserAliasResponse> _requestorUpdateOwnUserAlias = new Requestor<Api4UpdateOwnUserAliasRequest, Api4UpdateOwnUserAliasResponse>();
		private static readonly VerySimpleThreadSafePool<Api4UsernameUpdated> _Api4UsernameUpdatedPool = new VerySimpleThreadSafePool<Api4UsernameUpdated>(3);

		/// <summary>
		/// No user id is taken: Reset receives only the new alias, unlike UpdateCampaignAlias,
		/// which also passes the campaign id.
		/// </summary>
		public static WsRequestHandle UpdateOwnUserAlias(string _newAlias, Action<Api4UpdateOwnUserAliasResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateOwnUserAliasRequest msgObj = _requestorUpdateOwnUserAlias.GetMsgObj();
			msgObj.Reset(_newAlias);
			return _requestorUpdateOwnUserAlias.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1056, msgObj);
		}

		private static readonly Requestor<Api4UpdateCampaignAliasRequest, Api4UpdateCampaignAliasResponse> _requestorUpdateCampaignAlias = new Requestor<Api4UpdateCampaignAliasRequest, Api4UpdateCampaignAliasResponse>();
		private static readonly VerySimpleThreadSafePool<Api4CampaignAliasUpdated> _Api4CampaignAliasUpdatedPool = new VerySimpleThreadSafePool<Api4CampaignAliasUpdated>(3);

		public static WsRequestHandle UpdateCampaignAlias(NGuid _campaignId, string _newAlias, Action<Api4UpdateCampaignAliasResponse> callback, Action<Exception> exceptionCallback, Func<WsRequestFailure, bool> shouldRetryCallback = null, float timeout = 15.0f)
		{
			Api4UpdateCampaignAliasRequest msgObj = _requestorUpdateCampaignAlias.GetMsgObj();
			msgObj.Reset(_campaignId, _newAlias);
			// 1058 is the highest request id in this class.
			return _requestorUpdateCampaignAlias.Request(callback, exceptionCallback, shouldRetryCallback, timeout, 1058, msgObj);
		}

	// begin common funcs

		public static IWsMsg DecodeMessage(int msgId, NativeRefView<byte> data, ref int byteOffset)
		{
			// Each case takes an object from the pool matching msgId, lets Read fill it from data,
			// and passes byteOffset by ref so any advance Read makes is visible to the caller, who
			// can then decode what follows. The object is returned as IWsMsg, so callers must test
			// its concrete type to reach its fields.
			switch (msgId)
			{
				// The case ids are the odd numbers 7 to 35, one for each of the fifteen pools
				// declared above, paired with them in declaration order.
				case 7: // Api4NewUniqueAdded
				{
					Api4NewUniqueAdded result = _Api4NewUniqueAddedPool.GetItem();
					result.Read(data, ref byteOffset);
					// Pool is set to the same pool GetItem was called on; a new case must keep
					// those two references matched, or the object would record a pool it was not
					// taken from.
					result.Pool = _Api4NewUniqueAddedPool;
					return result;
				}
				case 9: // Api4UniqueCreatureLocationUpdated
				{
					Api4UniqueCreatureLocationUpdated result = _Api4UniqueCreatureLocationUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UniqueCreatureLocationUpdatedPool;
					return result;
				}
				case 11: // Api4UniqueCreatureNameUpdated
				{
					// Every case repeats the same three steps; only the event type and its pool
					// change, so a new event needs a pool field, a case with an unused id, and its
					// type named in both.
					Api4UniqueCreatureNameUpdated result = _Api4UniqueCreatureNameUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UniqueCreatureNameUpdatedPool;
					return result;
				}
				case 13: // Api4UniqueCreatureStatsUpdated
				{
					Api4UniqueCreatureStatsUpdated result = _Api4UniqueCreatureStatsUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UniqueCreatureStatsUpdatedPool;
					return result;
				}
				case 15: // Api4UniqueCreatureColorsUpdated
				{
					Api4UniqueCreatureColorsUpdated result = _Api4UniqueCreatureColorsUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UniqueCreatureColorsUpdatedPool;
					return result;
				}
				case 17: // Api4UniqueCreatureHideStateUpdated
				{
					// The hide, torch and move-state cases, 17, 19 and 21, sit between colors and
					// morph assets, mirroring the order of their request methods.
					Api4UniqueCreatureHideStateUpdated result = _Api4UniqueCreatureHideStateUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UniqueCreatureHideStateUpdatedPool;
					return result;
				}
				case 19: // Api4UniqueCreatureTorchStateUpdated
				{
					Api4UniqueCreatureTorchStateUpdated result = _Api4UniqueCreatureTorchStateUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UniqueCreatureTorchStateUpdatedPool;
					return result;
				}
				case 21: // Api4UniqueCreatureMoveStateUpdated
				{
					Api4UniqueCreatureMoveStateUpdated result = _Api4UniqueCreatureMoveStateUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UniqueCreatureMoveStateUpdatedPool;
					return result;
				}
				case 23: // Api4UniqueCreatureMorphAssetsUpdated
				{
					Api4UniqueCreatureMorphAssetsUpdated result = _Api4UniqueCreatureMorphAssetsUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UniqueCreatureMorphAssetsUpdatedPool;
					return result;
				}
				case 25: // Api4UniqueCreatureScalesUpdated
				{
					Api4UniqueCreatureScalesUpdated result = _Api4UniqueCreatureScalesUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UniqueCreatureScalesUpdatedPool;
					return result;
				}
				case 27: // Api4UniqueCreatureEmoteOverridesUpdated
				{
					Api4UniqueCreatureEmoteOverridesUpdated result = _Api4UniqueCreatureEmoteOverridesUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UniqueCreatureEmoteOverridesUpdatedPool;
					return result;
				}
				case 29: // Api4UniqueCreatureActiveMorphUpdated
				{
					Api4UniqueCreatureActiveMorphUpdated result = _Api4UniqueCreatureActiveMorphUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UniqueCreatureActiveMorphUpdatedPool;
					return result;
				}
				case 31: // Api4UniqueCreatureActiveEmotesUpdated
				{
					Api4UniqueCreatureActiveEmotesUpdated result = _Api4UniqueCreatureActiveEmotesUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UniqueCreatureActiveEmotesUpdatedPool;
					return result;
				}
				case 33: // Api4UsernameUpdated
				{
					Api4UsernameUpdated result = _Api4UsernameUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4UsernameUpdatedPool;
					return result;
				}
				case 35: // Api4CampaignAliasUpdated
				{
					// Case 35 is the last id handled; it draws from the pool declared beside
					// UpdateCampaignAlias.
					Api4CampaignAliasUpdated result = _Api4CampaignAliasUpdatedPool.GetItem();
					result.Read(data, ref byteOffset);
					result.Pool = _Api4CampaignAliasUpdatedPool;
					return result;
				}
				default:
					// Any other msgId, including even numbers between 7 and 35, returns null
					// without calling Read, so byteOffset is left where it was and the caller must
					// treat null as an unhandled id.
					return null;
			}
		}

	// end common funcs
	}
}
