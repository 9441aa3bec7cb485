/*
 * Relays board operations between clients and the Photon master client, which acts as host and
 * stamps each operation with the next global history id before broadcasting it to every client in
 * server order. Clients send operations through SubmitToHost. The master reads them in
 * RPC_ReceiveClientMessages, and every client feeds the stamped result to the registered receiver
 * in RPC_OnMessageFromHost. A static slot tracks one pending global-id check at a time, which ends
 * either with the master's answer or with a timeout in Update. When the master changes, the new
 * host asks all clients to flush messages still addressed to the old one.
 */
using DataModel;
using Photon;
using System.Diagnostics;
using static BrSerialize;
using Bounce;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class DumbHostLink : PhotonSimpleSingletonBehaviour<DumbHostLink>, IHostLink<DumbLocalMessageQueue>
{
	public ClientGuid HostClientGuid { get; private set; }

	/// <summary>
	/// Seconds to wait for the master's answer before Update reports the check as failed.
	/// </summary>
	private const float                     GLOBAL_ID_QUERY_TIMEOUT               = 4;
	/// <summary>
	/// Global id under query and its deadline; a zero id means no check is pending.
	/// </summary>
	private static (ulong globalId, float) _currentGlobalIdCheckInProgress = (0, 0);

	private       IOpReceiver       _receiver;
	private       bool              _hasPreviouslySubmittedMessages;
	private       GlobalHistoryIds  _globalIds = new GlobalHistoryIds();
	private       Reader            _reader = new Reader();

	/// <summary>
	/// When the previous receiver was a PendingBoardReceiver, its queued inbound ops are replayed
	/// into the new receiver before it is disposed. In either case the first-change announcement is
	/// re-armed, and the id counter restarts from the new receiver's latest global id.
	/// </summary>
	public void RegisterReceiver(IOpReceiver receiver)
	{
		if (_receiver != null)
		{
			if (_receiver is PendingBoardReceiver pendingBoardReceiver)
			{
				pendingBoardReceiver.ApplyQueuedInboundOpsTo(receiver);
				pendingBoardReceiver.Dispose();
			}
			else
			{
				Debug.LogWarning("Replacing board in DumbHostLink");
			}

			_hasPreviouslySubmittedMessages = false;
		}

		_globalIds.ResetTo(receiver.MostRecentGlobalId);

		_receiver = receiver;
	}

	public void DisposeCurrentReceiver()
	{
		_receiver?.Dispose();
		_receiver                         = null;
		_hasPreviouslySubmittedMessages   = false;
		_currentGlobalIdCheckInProgress   = (0, 0);
	}

	/// <summary>
	/// An empty queue is ignored and never counts as a first change. Each op goes to the master in
	/// its own RPC with an op count of 1.
	/// </summary>
	public void SubmitToHost(DumbLocalMessageQueue msgs)
	{
		if (msgs.Count == 0)
		{
			return;
		}

		if (!_hasPreviouslySubmittedMessages)
		{
			BoardSyncManager.AnnounceFirstBoardChange();
			_hasPreviouslySubmittedMessages = true;
		}

		foreach (var op in msgs.Ops)
		{
			photonView.RPC("RPC_ReceiveClientMessages", PhotonTargets.MasterClient, 1, msgs.OpAsArray(op));
		}
	}

	/// <summary>
	/// Runs only on the master. The payload is read in place, since Allocator.None wraps the pinned
	/// managed array without copying it, so the NativeArray must not outlive the fixed block.
	/// </summary>
	[PunRPC]
	private unsafe void RPC_ReceiveClientMessages(int opCount, byte[] data)
	{
		if (!PhotonNetwork.player.IsMasterClient)
		{
			return;
		}

		fixed (byte* p = data)
		{
			// Example: a 20-second clock gives a deadline of 24, after which Update reports the id
			// as not current.
			var natives = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<byte>(p, data.Length, Allocator.None);

			_reader.Reset(natives);

			for (var i = opCount; i > 0; i--)
			{
				OrderedMessageHelper.UnpackRawAndAdvance(_reader, out var payloadData, out var info);

				ProcessMessageFromClientAndSend(info, payloadData);
			}
		}
	}

	/// <summary>
	/// Client messages must arrive without a global id, marked as ulong.MaxValue. The host assigns
	/// the next id from its counter and keeps the client's local history id, kind and client.
	/// </summary>
	private void ProcessMessageFromClientAndSend(MessageInfo info, byte[] payloadData)
	{
		BDebug.AssertHard(info.Ids.GlobalHistoryId==ulong.MaxValue);

		var newInfo = new MessageInfo
		{
			Ids    = new HistoryIds(_globalIds.GetGlobalId(), info.Ids.LocalHistoryId),
			Kind   = info.Kind,
			Client = info.Client,
		};

		var dataWithInfo = OrderedMessageHelper.PackAsByteArray(newInfo, payloadData);

		// AllViaServer also delivers the message back to the host, so every peer, including the
		// sender, applies operations in one server-defined order.
		photonView.RPC("RPC_OnMessageFromHost", PhotonTargets.AllViaServer, 1, dataWithInfo);
	}

	[PunRPC]
	private void RPC_OnMessageFromHost(int opCount, byte[] data, PhotonMessageInfo info)
	{
		var newGlobalId = InboundMessageQueue.Push(_receiver, opCount, data);

		// Update the local ID counter PAST the current stuff, so that if we end up disconnected, and the connection drops, we are 
		// further ahead, and our ID check will fail instead of resetting (and thus risking duplicate IDs)
		if (opCount > 0 && !info.sender.IsLocal)
		{
			// Example: when a remote host sends global id 100, the local counter jumps to 150.
			var changedBy = 50ul;
			var idAfterNextLoadTrigger = newGlobalId + changedBy;

			_globalIds.ResetTo(idAfterNextLoadTrigger);
		}
	}

	private void Update()
	{
		var (globalId, timeoutTime) = _currentGlobalIdCheckInProgress;

		// Only a pending check with a deadline that has passed is failed here. Clearing the slot
		// first means a late answer no longer matches and is ignored.
		if (globalId>0 && timeoutTime < Time.time)
		{
			_currentGlobalIdCheckInProgress = (0, 0);
			BoardSessionManager.InstanceOrNull?.OnBoardStateCheckResult(globalId, false);
		}
	}

	/// <summary>
	/// Overwrites any pending check, so an answer for an earlier id fails the match in
	/// RPC_OnGlobalIdCheckResult and is discarded.
	/// </summary>
	public static void CheckIfGlobalIsCurrentDroppingAnyOngoingCheck(ulong globalIdInQuestion)
	{
		_currentGlobalIdCheckInProgress = (globalIdInQuestion, Time.time + GLOBAL_ID_QUERY_TIMEOUT);

		var bytes = NativeHelpers.UnmanagedToByteArray(globalIdInQuestion);

		InstanceOrNull?.photonView.RPC("RPC_CheckIfGlobalIsCurrent", PhotonTargets.MasterClient, bytes);
	}

	[PunRPC]
	private void RPC_CheckIfGlobalIsCurrent(byte[] serializedGlobalId, PhotonMessageInfo info)
	{
		var globalId      = serializedGlobalId.ByteArrayToUnmanaged<ulong>();
		var isCurrent     = _receiver.MostRecentGlobalId == globalId;

		// The reply goes only to the client that asked.
		Instance.photonView.RPC("RPC_OnGlobalIdCheckResult", info.sender, serializedGlobalId, isCurrent);
	}

	[PunRPC]
	private void RPC_OnGlobalIdCheckResult(byte[] serializedGlobalId, bool isCurrent)
	{
		var globalId = serializedGlobalId.ByteArrayToUnmanaged<ulong>();

		// Answers for ids other than the one pending are dropped.
		if (_currentGlobalIdCheckInProgress.globalId == globalId)
		{
			_currentGlobalIdCheckInProgress = (0, 0);
			BoardSessionManager.InstanceOrNull?.OnBoardStateCheckResult(globalId, isCurrent);
		}
	}

	public static void SetInitialHostClient()
	{
		if (HasInstance)
		{
			var (clientId, _) = PhotonConnectionManager.PhotonUserIdStringToIds(PhotonNetwork.masterClient.UserId);
			Instance.HostClientGuid = clientId;
		}
	}

	public void OnMasterClientSwitched()
	{
		var (clientId, _) = PhotonConnectionManager.PhotonUserIdStringToIds(PhotonNetwork.masterClient.UserId);
		HostClientGuid = clientId;

		if (PhotonNetwork.isMasterClient)
		{
			// Only the new master sends this. Every client then flushes against the HostClientGuid
			// it holds.
			photonView.RPC(nameof(FlushUncommitted), PhotonTargets.AllViaServer);
		}
	}

	[PunRPC]
	private void FlushUncommitted()
	{
		var flushCount = _receiver.FlushMessagesForOldDestination(HostClientGuid);
		if (flushCount > 0)
		{
			SystemMessage.DisplayInfoText($"When the host of the game left, {flushCount} of your actions were lost. We have refreshed a few parts of the board so you can keep playing. Sorry for the inconvenience", 11);
		}
	}
}
