/*
 * Runs the lifecycle of one board session as a message-driven state machine. From Inactive, a
 * request either fetches an existing board or makes a new one. An existing board is pulled from
 * another client over Photon or from the backend. A new board gets its id from the backend and is
 * built empty. Both paths meet in SettingUp, which waits for a data-model client id and for assets
 * to load, and then Active updates and renders the board every frame. Leaving, switching boards or
 * making a new board first passes through a Transitioning state that closes tools, lets the
 * principal GM force-save, and disposes the board. Static maps, kept current by Photon callbacks
 * and RPCs, track each connected client's Photon player, player guid, mode and last selected
 * creature, and they are cleared whenever the room is left.
 */
using System;
using System.IO;
using System.Net.Http;
using ExitGames.Client.Photon;
using ExtensionMethods;
using JetBrains.Annotations;
using Shapes;
using Bounce;
using JalreLor;
using Bounce.Unmanaged;
using DataModel;
using GarteTro;
using Runtime.Scripts;
using TMPro;
using Bounce.ManagedCollections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;

public class BoardSessionManager : PhotonSimpleSingletonStateMBehaviour<BoardSessionManager>
{
	/// <summary>
	/// Carried by SwitchToInactive into TransitioningToInactive. CallOnCompletion runs only after
	/// the room has been left and the board disposed. SyncIfRequired makes a principal GM delay the
	/// connection shutdown until the forced save reports back.
	/// </summary>
	public class TodoBeforeBecomingInactive
	{
		public Action CallOnCompletion;
		public bool  SyncIfRequired;
	}

	#region Constants
	/// <summary>
	/// Sizes the pool of data-model client ids, which the static constructor fills with 0 to 15.
	/// Once every id is held by a client, further id requests get NoIdsRemaining.
	/// </summary>
	public const    int   MAX_PLAYERS                                     = 16;
	public const    float AUTO_SYNC_DELAY                                 = 5f;
	/// <summary>
	/// Pause after joining a room before acting on it. During this pause, buffered RPCs (announced
	/// ids, completed pulls) can arrive before a pull source is chosen or the board state is
	/// checked.
	/// </summary>
	public const    float TIME_TO_GIVE_FOR_BUFFERED_RPCS_TO_ARRIVE        = 0.3f;
	public const    float TIME_BETWEEN_CREATURE_FETCH_ATTEMPTS            = 2f;
	public const    float DELAY_BEFORE_RETRYING_FETCH_FROM_CLIENT         = 3f;
	public const    float DELAY_BEFORE_RETRYING_FETCH_FROM_BACKEND        = 3f;
	public const    float DELAY_BEFORE_RETRYING_GET_ID_FROM_BACKEND       = 3f;
	/// <summary>
	/// Seconds SettingUp waits for the local data-model client id before it aborts the load.
	/// </summary>
	public const    float BOARD_SETUP_TIMEOUT                             = 20f;
	public const    float EXTRA_TIME_ON_PROGRESS                          = 5f;
	/// <summary>
	/// Fetch attempts allowed per visit to FetchingExistingBoard. Each fetch that starts uses one;
	/// when none remain, a failed fetch aborts to inactive instead of rescheduling.
	/// </summary>
	public const    int   HOW_MANY_TIMES_TO_RETRY_FETCHING_BOARD          = 10;
	/// <summary>
	/// Folder names under persistentDataPath; SyncRootPath and FetchRootPath create the folders
	/// whenever they are read.
	/// </summary>
	private const   string SyncSubdir                                     = "BoardSync";
	private const   string FetchSubdir                                    = "BoardFetch";
	private const   string JOINING_BOARD_LOADING_MESSAGE                  = "Waiting for the adventure to begin";
	private const   string LEAVING_BOARD_LOADING_MESSAGE                  = "And off we go!";
	#endregion

	/// <summary>
	/// Messages that drive the transitions. Each state's constructor declares which ones it
	/// handles, which ones switch it to another state with a payload, and which ones it ignores.
	/// </summary>
	private class MakeNewBoard : 								  Message{ public          bool 			  MakeItDefault; public MakeNewBoard (bool 		  makeItDefault) => MakeItDefault      = makeItDefault;}
	private class JoinedBoard :  								  Message{}
	public class SwitchToBoard : 								  Message{ public          BoardInfo 		  BoardInfo;     public BoardDestination BoardDestination;}
	private class SwitchToInactive : 						      Message{ public          TodoBeforeBecomingInactive Todo;}
	private class LeftPhotonRoomMayRejoin : 					  Message{}
	private class LeftPhotonRoomWontRejoin : 					  Message{}
	private class BoardStateCheckResult : 						  Message{ public          bool IsCurrent;}

	/// <summary>
	/// Initial, idle state. The backend board subscription is cleared once, when the state object
	/// is constructed. The transition states clear it themselves on every entry.
	/// </summary>
	public class Inactive : PhotonSimpleSingletonStateMBehaviour<BoardSessionManager>.State
	{
		public Inactive()
		{
			BackendSocketClient.SetBoardSubscription(BoardGuid.Empty, false);
			Listen< SwitchToInactive>(On);
			// Both requests set the loading text and pass a payload on: the MakeItDefault flag to
			// MakingAndPushingNewBoard, or the whole SwitchToBoard message to
			// FetchingExistingBoard.
			ListenAndSwitch< MakeNewBoard, MakingAndPushingNewBoard, bool>       (msg => { GUIManager.SetLoadingMessageText(JOINING_BOARD_LOADING_MESSAGE); return msg.MakeItDefault; });
			ListenAndSwitch< SwitchToBoard, FetchingExistingBoard, SwitchToBoard>(msg => { GUIManager.SetLoadingMessageText(JOINING_BOARD_LOADING_MESSAGE); return msg;                      });
			Ignore< LeftPhotonRoomWontRejoin, BoardStateCheckResult>();
		}

		/// <summary>
		/// On every entry, GM mode follows whether the local player's rights allow GM.
		/// </summary>
		public override void Begin() => LocalClient.IsInGmMode = LocalPlayer.Rights.CanGm;

		/// <summary>
		/// A leave request arriving when already inactive does no teardown; it only runs the
		/// completion callback, so a caller waiting on it still gets called.
		/// </summary>
		private void On(SwitchToInactive msg)
		{
			Log("SwitchToInactive in Inactive. Check the stack trace and see if this is a spurious event");
			msg.Todo.CallOnCompletion?.Invoke();
		}
	}

	/// <summary>
	/// Joins the board's Photon room, waits for buffered RPCs, then fetches the board. The source
	/// is a client that BoardSyncManager picks, or the backend when no client is offered. Failed
	/// fetches are rescheduled until the retry budget runs out.
	/// </summary>
	private class FetchingExistingBoard : State<SwitchToBoard>
	{
		private FetchBoardState                                   _fetchFromBackend;
		private FetchBoardFromOtherClient                         _fetchFromOtherClient;
		private BoardInfo                                         _boardToJoinInfo;
		private BoardDestination                                  _destinationInBoard;
		/// <summary>
		/// A value of -1 means not armed. Update only acts on these two times when they are above
		/// zero.
		/// </summary>
		private float                                             _bufferedRpcDeadline = -1f;
		private float                                             _fetchStartTime      = -1f;
		private int                                               _retriesRemaining;
		private ClientGuid                                        _whereToFetchFrom;
		/// <summary>
		/// Clients already used as a pull source. The set is passed to FindClientToPullFrom and
		/// used to delay a second pull from the same client.
		/// </summary>
		private readonly System.Collections.Generic.HashSet<ClientGuid>           _clientsWeHaveTriedToPullFrom = new System.Collections.Generic.HashSet<ClientGuid>();

		public FetchingExistingBoard()
		{
			Listen<JoinedBoard>(On);
			ListenAndSwitch< SwitchToInactive, TransitioningToInactive, TodoBeforeBecomingInactive>(msg => msg.Todo);
			Ignore<SwitchToBoard, LeftPhotonRoomWontRejoin, BoardStateCheckResult>();
		}

		/// <summary>
		/// The state object is reused on every visit, so all per-attempt fields are reset here. The
		/// JoinedBoard message later comes from OnJoinedRoom once the requested room is entered.
		/// </summary>
		public override void Begin(SwitchToBoard msg)
		{
			// Shader time stays frozen until Active switches it back on.
			GlobalShaderData.TimeIsProgressing = false;

			_fetchFromBackend?.Dispose();
			_fetchFromBackend				= null;
			_fetchFromOtherClient			= null;
			_fetchStartTime 				= -1f;
			_bufferedRpcDeadline 			= -1f;
			_retriesRemaining 				= HOW_MANY_TIMES_TO_RETRY_FETCHING_BOARD;
			_whereToFetchFrom 				= default;
			_clientsWeHaveTriedToPullFrom.Clear();
			_boardToJoinInfo 				= msg.BoardInfo;
			_destinationInBoard 			= msg.BoardDestination;
			// A fresh pending receiver is registered on the host link before the room is
			// requested. DisposeBoard later disposes whichever receiver is current.
			DumbHostLink.Instance.RegisterReceiver(new DataModel.PendingBoardReceiver());
			PhotonConnectionManager.RequestRoom(_boardToJoinInfo.Id);
		}

		private void On(JoinedBoard msg)
		{
			Log("Waiting on buffered rpcs");

			// Any player whose reported client version is not 12 blocks the join. The message
			// depends on whether their version is above or below 12, and then the board is left.
			PhotonPlayer oldClient = PhotonNetwork.playerList.Find(x => x.GetTsClientVersion() != 12);
			if (oldClient != null)
			{
				if (oldClient.GetTsClientVersion() > 12) SystemMessage.SendSystemMessage("Error", (oldClient.NickName ?? "A person in this board") + " is running a more recent build of TaleSpire than yours.\nPlease check Steam to see if there is an update pending.\nNow leaving board.",  "OK");
				else  SystemMessage.SendSystemMessage("Error", (oldClient.NickName ?? "A person in this board") + " is running an older build of TaleSpire.\nThey will need to update TaleSpire in Steam before continuing.\nNow leaving board.", "OK");
				Msg<SwitchToInactive>();
				_fetchFromBackend?.Dispose();
				_fetchFromBackend = null;
			}
			else
			{
				// Arms the deadline; once it passes, Update calls ScheduleFetch exactly once.
				_bufferedRpcDeadline = Time.time + TIME_TO_GIVE_FOR_BUFFERED_RPCS_TO_ARRIVE;
			}
		}

		/// <summary>
		/// Picks the fetch source and when the fetch starts. First case: a client is offered that
		/// is not yet in the tried set, so the fetch starts at once. Second case: an offered client
		/// was already tried, so the fetch starts 3 s later. Third case: no client is offered, so
		/// the backend is used, at once while all 10 retries remain and after 3 s otherwise.
		/// </summary>
		private void ScheduleFetch()
		{
			Log("Reached deadline. Scheduling fetch");

			_whereToFetchFrom = BoardSyncManager.FindClientToPullFrom(_clientsWeHaveTriedToPullFrom);
			if (_whereToFetchFrom != ClientGuid.Empty)
			{
				_fetchStartTime = _clientsWeHaveTriedToPullFrom.Contains(_whereToFetchFrom) ? Time.time + DELAY_BEFORE_RETRYING_FETCH_FROM_CLIENT : Time.time;
				_clientsWeHaveTriedToPullFrom.Add(_whereToFetchFrom);
			}
			else
			{
				_fetchStartTime = _retriesRemaining == HOW_MANY_TIMES_TO_RETRY_FETCHING_BOARD ? Time.time : Time.time + DELAY_BEFORE_RETRYING_FETCH_FROM_BACKEND;
			}
		}

		public override void Update()
		{
			#region Handle issuing a fetch after a timeout / rpc receiveprd
			// The deadline is reset before ScheduleFetch runs so that it fires only once.
			if (_bufferedRpcDeadline > 0f && Time.time > _bufferedRpcDeadline)
			{
				_bufferedRpcDeadline = -1f;
				ScheduleFetch();
			}
			// When the start time passes, exactly one fetch object is created. The asserts stop a
			// second fetch from overlapping one still in flight. Either source uses up one retry,
			// and the start time is disarmed.
			if (_fetchStartTime > 0f && _fetchStartTime < Time.time)
			{
				BDebug.AssertHard(_fetchFromBackend == null,     "Starting new fetch up _fetchFromBackend is populated");
				BDebug.AssertHard(_fetchFromOtherClient == null, "Starting new fetch up _fetchFromOtherClient is populated");
				if (_whereToFetchFrom == ClientGuid.Empty)
				{
					Log("Fetching board from the backend");
					_fetchFromBackend = new FetchBoardState(_boardToJoinInfo);
				}
				else
				{
					// Pulling from a client creates a new board, so none may exist yet.
					BDebug.AssertHard(_board == null, "_board != null");
					Log("Fetching board from a client (" + _whereToFetchFrom + ")");
					_fetchStartTime		= -1f;
					_fetchFromOtherClient = new FetchBoardFromOtherClient(_whereToFetchFrom, _boardToJoinInfo);
				}
				_fetchStartTime = -1f;
				_retriesRemaining--;
			}
			#endregion

			#region Handle results of a fetch attempt
			// The backend fetch is polled every frame. On success, the board is built from the
			// fetched init state, and non-unique creatures are loaded when a file for them was
			// delivered.
			if (_fetchFromBackend != null)
			{
				_fetchFromBackend.Update();
				if (_fetchFromBackend.HasCompleted)
				{
					if (_fetchFromBackend.HasSucceeded)
					{
						Log("~ _fetchFromBackend.HasSucceeded");
						try
						{
							CurrentBoardInfo = _fetchFromBackend.BoardInfo;
							CreateBoardFromState(_fetchFromBackend.BoardInitState);

							if (_fetchFromBackend.NonUniqueCreatureFilePath != null)   CreatureManager.LoadNonUniquesIntoBoard(_fetchFromBackend.NonUniqueCreatureFilePath);
						}
						catch (Exception err)
						{
							string errId = AppStateManager.ReportError(err.ToString());
							SystemMessage.SendSystemMessage("Error", "Error deserializing the board. Please call Gondor for aid.\nError Id to report to devs: "+ errId, "OK");
							Msg<SwitchToInactive>();
							return;
						}

						// TryClaimDataModelId succeeds only on the master client, which takes id
						// 0. On any other client, Null is set here, and SettingUp sees that and
						// asks the master client for an id.
						TryClaimDataModelId(out DataModel.Client client);
						_board.SetLocalClient(client);
						SwitchState<SettingUp, BoardDestination>(_destinationInBoard);
					}
					else if (_retriesRemaining > 0)
					{
						SystemMessage.DisplayInfoText("Failed to fetch board. Retrying", 3f);
						ScheduleFetch();
					}
					else
					{
						SystemMessage.SendSystemMessage("Error",  "Error fetching board info. Board load aborted.", "OK");
						Msg<SwitchToInactive>();
					}
					// The fetch object is cleared on every completed outcome, because Update
					// asserts it is null before it starts another fetch.
					_fetchFromBackend?.Dispose();
					_fetchFromBackend = null;
				}
			}

			// Pulling from a client: the file the other client delivered is applied as a sync
			// file. A version-mismatch result leaves the board, and the message names that client
			// by Photon nickname when it is still connected.
			if (_fetchFromOtherClient != null)
			{
				_fetchFromOtherClient.Update();
				if (_fetchFromOtherClient.HasCompleted)
				{
					if (_fetchFromOtherClient.HasSucceeded)
					{
						CurrentBoardInfo = _boardToJoinInfo;
						try
						{
							SyncDeserializeResult result = ApplySyncFile(_fetchFromOtherClient.FinalBoardPath);
							switch (result)
							{
								case SyncDeserializeResult.NeedNewerGameVersion:
									SystemMessage.SendSystemMessage("Error", TryGetPhotonNickNameForClientGuidOrUse(_fetchFromOtherClient.ClientId, "The person you pulled the board from") + " is running a more recent build of TaleSpire than yours.\nPlease check Steam to see if there is an update pending.\nNow leaving board.",  "OK");
									Msg<SwitchToInactive>();
									 return;
								case SyncDeserializeResult.NeedOlderGameVersion:
									SystemMessage.SendSystemMessage("Error", TryGetPhotonNickNameForClientGuidOrUse(_fetchFromOtherClient.ClientId, "The person you pulled the board from") + " is running an older build of TaleSpire.\nThey will need to update TaleSpire in Steam before continuing.\nNow leaving board.", "OK");
									Msg<SwitchToInactive>();
									return;
							}
						}
						catch (Exception err)
						{
							string errId = AppStateManager.ReportError(err.ToString());
							SystemMessage.SendSystemMessage("Error", "Error deserializing the board. Retreating to a safer place.\nError Id to report to devs: "+ errId, "OK");
							Msg<SwitchToInactive>();
							return;
						}

						// No id is claimed on this path; SettingUp requests the local data-model
						// id from the master client.
						SwitchState<SettingUp, BoardDestination>(_destinationInBoard);
					}
					else if (_retriesRemaining > 0)
					{
						SystemMessage.DisplayInfoText("Failed to fetch board. Retrying", 3f);
						ScheduleFetch();
					}
					else
					{
						SystemMessage.SendSystemMessage("Error", "Error fetching board info. Board load aborted.", "OK");
						Msg<SwitchToInactive>();
					}
					_fetchFromOtherClient = null;
				}
			}
			#endregion
		}

		/// <summary>
		/// Going on to SettingUp keeps the per-client maps, because the room is still joined. Any
		/// other exit clears them.
		/// </summary>
		public override void End(State nextState)
		{
			if (!nextState.Is<SettingUp>())   ClearBoardStateForLeavingRoom();
		}
	}

	/// <summary>
	/// Asks the backend for a new board id under an unused name, builds an empty board locally, and
	/// joins its room. When the room is joined, this client claims data-model id 0, then moves to
	/// SettingUp with no destination.
	/// </summary>
	public class MakingAndPushingNewBoard : State<bool>
	{
		private bool  _makeBoardDefault;
		private float _nextIdFetchTime;
		private int   _fullRetriesRemaining;
		/// <summary>
		/// Set by the JoinedBoard handler and read in Update, so the switch to SettingUp happens on
		/// the next frame rather than inside the message handler.
		/// </summary>
		private bool  _joinedBoardAndClaimedPlayerId;

		public MakingAndPushingNewBoard()
		{
			Listen<JoinedBoard>(On);
			ListenAndSwitch< SwitchToInactive, TransitioningToInactive, TodoBeforeBecomingInactive>(msg => msg.Todo);
			Ignore<MakeNewBoard, SwitchToBoard, LeftPhotonRoomWontRejoin, BoardStateCheckResult>();
		}

		public override void Begin(bool makeBoardDefault)
		{
			_joinedBoardAndClaimedPlayerId = false;
			_makeBoardDefault = makeBoardDefault;
			// Three full retries, each 3 s apart, on top of the fast retries the API call makes by
			// itself.
			_fullRetriesRemaining = 3;
			// Zero makes the first Update send the request at once; -1 means no request is
			// pending.
			_nextIdFetchTime = 0f;
			GlobalShaderData.TimeIsProgressing = false;
		}

		public override void Update()
		{
			#region Make new board id request after timeout
			// The test is >= 0 so that the initial value of 0 fires.
			if (_nextIdFetchTime >= 0f && Time.time > _nextIdFetchTime)
			{
				_nextIdFetchTime = -1f;
				RequestBoardId();
			}
			#endregion

			if (_joinedBoardAndClaimedPlayerId) SwitchState<SettingUp, BoardDestination> (null);
		}

		/// <summary>
		/// Each call picks a fresh unused board name. The last argument to the API call is a retry
		/// predicate. Worked trace: fastRetries 2 becomes 1 (true), then 0 (true), then -1 (false),
		/// so the call allows at most two quick retries before the failure callbacks decide.
		/// </summary>
		private void RequestBoardId()
		{
			#region Fire off the request
			string boardName = CampaignSessionManager.TryMakeAnUnusedBoardName();
			int    fastRetries = 2;
			Api3.BoardAddNewAndSubscribe(
				_makeBoardDefault, boardName,
				resp =>
				{
					// Success needs both a zero result code and a non-default id. Any other
					// outcome schedules a full retry while any remain, and otherwise shows an
					// error and leaves.
					if (resp.ResCode == 0)
					{
						if (resp.BoardId != default)
						{
							#region Success get new board id and join
							// The new board starts with an empty description and version 1, inside
							// the current campaign.
							CreateAndJoinBoard(new BoardInfo(new BoardGuid(resp.BoardId), CampaignSessionManager.Id, boardName, "", 1));
							#endregion
						}
						else
						{
							#region Malformed id back. Retry if we have any attempts left
							if (_fullRetriesRemaining > 0)
							{
							    ScheduleRetry();
							}
							else
							{
							    SystemMessage.SendSystemMessage("Error", "Invalid id for new board returned from the backend.This is a bug, if you have the time please report this to the devs\nSorry for the inconvenience", "OK");
							    Msg<SwitchToInactive>();
							}
							#endregion
						}
					}
					else
					{
						#region Response code isn't good. Retry if we have any attempts left
						if (_fullRetriesRemaining > 0)
						{
						    ScheduleRetry();
						}
						else
						{
						    SystemMessage.SendSystemMessage("Error", $"Failed to assign the identity of the new board. This is a bug, if you have the time please report the following id to the devs\nError Id: rescode{resp.ResCode}\nSorry for the inconvenience", "OK");
						    Msg<SwitchToInactive>();
						}
						#endregion
					}
				},
				e =>
				{
					#region Fatal error. Retry if we have any attempts left
					if (_fullRetriesRemaining > 0)
					{
						ScheduleRetry();
					}
					else
					{
						string errId = AppStateManager.ReportError(e.ToString());
						SystemMessage.SendSystemMessage("Error", $"Failed to assign the identity of the new board. This is a bug, if you have the time please report the following id to the devs\nError Id: {errId}\nSorry for the inconvenience", "OK");
						Msg<SwitchToInactive>();
					}
					#endregion
				}
				, (_) => --fastRetries >=0);
			#endregion
		}

		/// <summary>
		/// Uses up one full retry and arms the timer, so Update calls RequestBoardId again 3 s
		/// later. Starting from 3, the fourth failure finds 0 left and gives up.
		/// </summary>
		private void ScheduleRetry()
		{
			#region Schedule retry
			_fullRetriesRemaining--;
			_nextIdFetchTime = Time.time + DELAY_BEFORE_RETRYING_GET_ID_FROM_BACKEND;
			#endregion
		}

		/// <summary>
		/// Builds the presentation and the board, then applies a default init state (the board's
		/// most recent global id, default atmosphere and water) to the colour, atmosphere, north
		/// and water managers. After that it registers and initializes the board, and only then
		/// requests the room, keyed by the new board id.
		/// </summary>
		private static void CreateAndJoinBoard(BoardInfo boardInfo)
		{
			BoardPresentation = new BoardPresentation();
			_board      = new DataModel.Board(CreatureManager.Instance, HideVolumeManager.Instance, GmBlockManager.Instance, GlobalShaderData.Instance, BoardSyncManager.Instance);
			var defaultState = new BoardInitState(_board.MostRecentGlobalId, AtmosphereManager.GetDefaultAtmosphereData(), 0, DataModel.WaterState.Default, 0f);
			BoardMatManager.SetBoardColorStateFromBackendState(defaultState);
			AtmosphereManager.SetBoardAtmosphereFromBackendState(defaultState, true);
			BoardNavigationManager.SetNorthFromBackendState(defaultState);
			BoardWaterManager.SetWaterStateFromBackendState(defaultState, true);
			BoardSyncManager.RegisterBoard(_board);
			_board.Initialize(BoardPresentation);
			CurrentBoardInfo = boardInfo;
			PhotonConnectionManager.RequestRoom(CurrentBoardInfo.Id);
		}

		private void On(BoardSessionManager.JoinedBoard msg)
		{
			#region Set the board up with us as the default client owner
			if (TryClaimDataModelId(out DataModel.Client client))
			{
				_board.SetLocalClient(client);
				_joinedBoardAndClaimedPlayerId = true;
			}
			else
			{
				SwitchState<TransitioningToInactive, TodoBeforeBecomingInactive>(null);
				SystemMessage.SendSystemMessage("Error", "TaleSpire was unable to claim the default player id for new board.This is a bug, if you have the time please report this to the devs\nSorry for the inconvenience", "OK");
			}
			#endregion
		}

		public override void End(State nextState)
		{
			if (!nextState.Is<SettingUp>())   ClearBoardStateForLeavingRoom();
		}
	}

	/// <summary>
	/// Shared entry point after either path. It stops if one account has too many connections,
	/// subscribes to the board on the backend socket, announces a completed pull, and requests an
	/// id if it has none. It then arms the timeout and previews any saved camera.
	/// </summary>
	private class SettingUp : State<BoardDestination>
	{
		private float            _deadline;
		private FocusState       _focusState;
		private BoardDestination _boardDestination;

		public SettingUp()
		{
			ListenAndSwitch< SwitchToBoard, TransitioningToLoadADifferentBoard, SwitchToBoard>();
			ListenAndSwitch<MakeNewBoard, TransitioningToMakeNewBoard, bool>(msg => msg.MakeItDefault);
			ListenAndSwitch< SwitchToInactive, TransitioningToInactive, TodoBeforeBecomingInactive>(msg => msg.Todo);
			// Losing the room here passes false, so a reconnect comes back to SettingUp. Active
			// passes true instead.
			ListenAndSwitch<LeftPhotonRoomMayRejoin, TemporarilyLostRealtimeConnection, bool>(_ => false);
			Ignore<LeftPhotonRoomWontRejoin, JoinedBoard, BoardStateCheckResult>();
		}

		public override void Begin(BoardDestination boardDestination)
		{
			_boardDestination = boardDestination;
			if (PhotonConnectionManager.TooManyConnectionsFromOnePlayer())
			{
				SwitchState<TransitioningToInactive, TodoBeforeBecomingInactive>(null);
				SystemMessage.SendSystemMessage("Error", "Too many concurrent connections for single account.\n\nCurrently multiple connections from one account is  not officially supported but thanks for trying it out. If you find this useful drop us a line and tell us what you got up to. We are often in the Discord so you can probably find us there.\nHave fun!", "OK");
				return;
			}
			BackendSocketClient.SetBoardSubscription(CurrentBoardInfo.Id, false);
			// Buffered to everyone, so clients that join later also add this client to
			// ClientsThatHavePreviouslySuccessfullyLoadedTheBoard.
			AnnounceCompletedPull();
			OnClientListChange?.Invoke();
			if (_board.LocalClient.IsNull) RequestDataModelId();
			_deadline = Time.time + BOARD_SETUP_TIMEOUT;
			MaybeApplyWaitingOnGm();
			// The saved focus is previewed now and kept so that ApplyCameraState can restore the
			// selection on entering Active.
			if (MaybeLoadCameraState(out _focusState))
			{
				CameraController.PreviewCutsceneState(_focusState.CameraState);
			}
		}

		public override void Update()
		{
			UpdateBoard();
			// Once an id is assigned, the timeout is disarmed for good; nothing re-arms it in this
			// visit.
			if (!_board.LocalClient.IsNull)   _deadline = -1f;
			if (_deadline > 0f && Time.time > _deadline)
			{
				SystemMessage.SendSystemMessage("Error", "Timed out setting up board. Load aborted.", "OK");
				Msg<SwitchToInactive>();
			}

			// Moves to Active only when the local id is known and no assets are still loading.
			if (!_board.LocalClient.IsNull && AssetLoadManager.Instance.LoadingAssetCount == 0) SwitchState<Active>();
		}

		/// <summary>
		/// Entering Active applies the camera, finishes GM request setup and raises the board
		/// events. Any other exit clears the per-client maps.
		/// </summary>
		public override void End(State nextState)
		{
			if (nextState.Is<Active>())
			{
				ApplyCameraState();
				GmRequestManager.OnLateInitialize(Board);
				OnBoardInfoChanged?.Invoke(CurrentBoardInfo);
				OnCurrentBoardChanged?.Invoke();
			}
			else
			{
				ClearBoardStateForLeavingRoom();
			}
		}

		/// <summary>
		/// Order of choice for the camera. A non-fallback destination always wins. With no saved
		/// focus, the order is the first owned token (selected and looked at), then a fallback
		/// destination, then the default camera. With a saved focus, the camera was already
		/// previewed in Begin, and only the selection is restored.
		/// </summary>
		private void ApplyCameraState()
		{
			bool haveLocalPlayerTokens = CreatureManager.TryGetPlayerOwnedCreatureIds(LocalPlayer.Id, out CreatureGuid[] ownedPlayerId) && ownedPlayerId.Length != 0;

			if (_boardDestination != null && !_boardDestination.IsFallback)
			{
				CameraController.PreviewCutsceneState(_boardDestination.CameraState);
			}
			else if (_focusState == null)
			{
				if (haveLocalPlayerTokens)
				{
					CreatureGuid firstCreature = ownedPlayerId[0];
					LocalClient.SelectedCreatureId = firstCreature;
					CameraController.LookAtCreature(firstCreature);
				}
				else if (_boardDestination != null && _boardDestination.IsFallback)
				{
					CameraController.PreviewCutsceneState(_boardDestination.CameraState);
				}
				else
				{
					CameraController.PreviewCutsceneState(DefaultCameraState);
				}
			}
			else
			{
				// A GM always gets the saved creature back. A player gets it back only if they own
				// it, otherwise their first owned token, and a player with no tokens gets no
				// selection.
				if (LocalClient.IsInGmMode)
				{
					LocalClient.SelectedCreatureId = _focusState.FocusCreature;
				}
				else if (haveLocalPlayerTokens && Array.IndexOf(ownedPlayerId, _focusState.FocusCreature) != -1)
				{
					LocalClient.SelectedCreatureId = _focusState.FocusCreature;
				}
				else if (haveLocalPlayerTokens)
				{
					LocalClient.SelectedCreatureId = ownedPlayerId[0];
				}
			}
		}
	}

	/// <summary>
	/// Each frame it updates the board and runs the viewpoint and line-of-sight steps. On any exit
	/// it closes tools, saves the camera for this board, and clears the per-client maps.
	/// </summary>
	public class Active : State
	{
		public Active()
		{
			ListenAndSwitch< SwitchToBoard, TransitioningToLoadADifferentBoard, SwitchToBoard>();
			ListenAndSwitch<MakeNewBoard, TransitioningToMakeNewBoard, bool>(msg => msg.MakeItDefault);
			ListenAndSwitch< SwitchToInactive, TransitioningToInactive, TodoBeforeBecomingInactive>(msg => msg.Todo);
			ListenAndSwitch<LeftPhotonRoomMayRejoin, TemporarilyLostRealtimeConnection, bool>       (_   => true);
			Ignore<LeftPhotonRoomWontRejoin, JoinedBoard, BoardStateCheckResult>();
		}

		public override void Begin()
		{
			GUIManager.SetLoadingMessageText(LEAVING_BOARD_LOADING_MESSAGE);
			// Shader time only runs while Active.
			GlobalShaderData.TimeIsProgressing = true;
			BackendSocketClient.SetBoardSubscription(CurrentBoardInfo.Id, false);
			// Recomputed on entry, because the principal GM role decides who force-saves when the
			// board is left.
			UpdateIfOurClientIsPrincipleGm();
			OnClientListChange?.Invoke();
			MaybeApplyWaitingOnGm();
		}

		public override void Update()
		{
			if (_board != null)
			{
				UpdateBoard();
				ViewPointManager.Instance.RunUpdateStep();
				LineOfSightManager.Instance.RunUpdateStep();
			}
		}

		public override void End(State _)
		{
			CloseTools();
			SaveCameraState();
			ClearBoardStateForLeavingRoom();
		}
	}

	/// <summary>
	/// After losing the room, it waits for the rejoin and the buffered-RPC window, then decides
	/// whether the local board can be trusted. If so, it resumes in Active or SettingUp according
	/// to the flag given on entry; otherwise it reloads the board.
	/// </summary>
	public class TemporarilyLostRealtimeConnection : PhotonSimpleSingletonStateMBehaviour<BoardSessionManager>.State<bool>
	{
		private float _bufferedRpcDeadline = -1f;
		private bool _hadFinishedSettingUp;

		public TemporarilyLostRealtimeConnection()
		{
			ListenAndSwitch< SwitchToBoard, TransitioningToLoadADifferentBoard, SwitchToBoard>();
			ListenAndSwitch<MakeNewBoard, TransitioningToMakeNewBoard, bool>(msg => msg.MakeItDefault);
			ListenAndSwitch< SwitchToInactive, TransitioningToInactive, TodoBeforeBecomingInactive>(msg => msg.Todo);
			Listen< JoinedBoard>           (On);
			Listen<BoardStateCheckResult>  (On);
			Ignore<LeftPhotonRoomMayRejoin, LeftPhotonRoomWontRejoin>();
		}

		public override void Begin(bool hadFinishedSettingUp)
		{
			_hadFinishedSettingUp = hadFinishedSettingUp;
			SystemMessage.DisplayInfoText("Lost connection to the board. Attempting to reconnect now", 5f);
		}

		private void On(JoinedBoard msg)
		{
			// Each rejoin re-arms the window; the check runs once the window passes.
			_bufferedRpcDeadline = Time.time + TIME_TO_GIVE_FOR_BUFFERED_RPCS_TO_ARRIVE;
		}

		public override void Update()
		{
			if (_bufferedRpcDeadline > 0f && Time.time > _bufferedRpcDeadline)
			{
				_bufferedRpcDeadline = -1f;
				FindOutIfWeMissedAnything();
			}
		}

		/// <summary>
		/// With at most one known client (only this one), nobody else can have changed the board,
		/// so it resumes directly. With more clients, it asks the host link whether the local most
		/// recent global id is current.
		/// </summary>
		private void FindOutIfWeMissedAnything()
		{
			switch (ClientsPlayerGuids.Count)
			{
				case 0:
					BDebug.ThrowFailure("Should never have zero entries in ClientsPlayerGuids whilst in room");
					Log("We are the only one here, let's just get back to business");
					SystemMessage.DisplayInfoText("Yay, got the connection again. Back to business", 2.5f);
					if (_hadFinishedSettingUp)   SwitchState<Active>();
					else                         SwitchState<SettingUp, BoardDestination>(null);
					break;
				case 1:
					Log("We are the only one here, let's just get back to business");
					SystemMessage.DisplayInfoText("Yay, got the connection again. Back to business", 2.5f);
					if (_hadFinishedSettingUp)   SwitchState<Active>();
					else                         SwitchState<SettingUp, BoardDestination>(null);
					break;
				default:
					CheckIfOurBoardStateIsCurrent();
					break;
			}
		}

		private void On(BoardStateCheckResult msg)
		{
			if (msg.IsCurrent)
			{
				Log("Our board state is still current, let's just get back to business");
				SystemMessage.DisplayInfoText("Yay, got the connection again. Back to business", 2.5f);
				if (_hadFinishedSettingUp)   SwitchState<Active>();
				else                         SwitchState<SettingUp, BoardDestination>(null);
			}
			else
			{
				Log("Our board state is was out of date, reload board");
				SystemMessage.DisplayInfoText("Restablished connection, but our copy of the board is out of date. Reloading now", 5f);
				// The reload goes through the SwitchToBoard message, which this state turns into
				// TransitioningToLoadADifferentBoard.
				RequestFetchAndLoadBoard(CurrentBoardInfo);
			}
		}
	}

	/// <summary>
	/// Tears down the current board before making a new one. It ignores leave and room messages
	/// while it runs, and it switches away within Begin.
	/// </summary>
	public class TransitioningToMakeNewBoard : State<bool>
	{
		private bool _makeBoardDefault;

		public TransitioningToMakeNewBoard() => Ignore<SwitchToInactive, JoinedBoard, LeftPhotonRoomWontRejoin, LeftPhotonRoomMayRejoin, BoardStateCheckResult>();

		public override void Begin(bool makeBoardDefault)
		{
			CloseTools();
			_makeBoardDefault            = makeBoardDefault;
			LocalClient.SelectedCreatureId = default;
			BackendSocketClient.SetBoardSubscription(default, false);
			// The principal GM's save is queued before CleanUpAndGo, while CurrentBoardInfo and
			// the board still exist. No callback is given, so the switch does not wait for it.
			if (OurClientIsPrincipleGm)   ForceSaveAndEnqueueAllBoardChanges();
			CleanUpAndGo();
		}

		private void CleanUpAndGo()
		{
			CurrentBoardInfo = default;
			DisposeBoard();
			GUIManager.SetLoadingMessageText(JOINING_BOARD_LOADING_MESSAGE);
			SwitchState<MakingAndPushingNewBoard, bool>(_makeBoardDefault);
			// The default atmosphere is applied after the switch, when the atmosphere manager
			// exists.
			if (AtmosphereManager.HasInstance) AtmosphereManager.Instance.ApplyDefaultAtmosphere();
		}
	}

	/// <summary>
	/// Same teardown as making a new board, but it forwards the original SwitchToBoard message to
	/// FetchingExistingBoard.
	/// </summary>
	public class TransitioningToLoadADifferentBoard : State<SwitchToBoard>
	{
		private SwitchToBoard _switchMsg;

		public TransitioningToLoadADifferentBoard() => Ignore<SwitchToInactive, JoinedBoard, LeftPhotonRoomWontRejoin, LeftPhotonRoomMayRejoin, BoardStateCheckResult>();

		public override void Begin(SwitchToBoard msg)
		{
			CloseTools();
			LocalClient.SelectedCreatureId = default;
			BackendSocketClient.SetBoardSubscription(default, false);
			_switchMsg = msg;
			if (OurClientIsPrincipleGm)   ForceSaveAndEnqueueAllBoardChanges();
			CleanUpAndGo();
		}

		private void CleanUpAndGo()
		{
			CurrentBoardInfo = default;
			DisposeBoard();
			GUIManager.SetLoadingMessageText(JOINING_BOARD_LOADING_MESSAGE);
			SwitchState<FetchingExistingBoard, SwitchToBoard>(_switchMsg);
		}
	}

	/// <summary>
	/// Leaves the board and waits for Photon to confirm that the room was left without a rejoin;
	/// that message is the only way out of this state.
	/// </summary>
	public class TransitioningToInactive : State<BoardSessionManager.TodoBeforeBecomingInactive>
	{
		private Action _onComplete;

		public TransitioningToInactive()
		{
			Listen<LeftPhotonRoomWontRejoin>(On);
			Ignore<SwitchToInactive, JoinedBoard, LeftPhotonRoomMayRejoin, BoardStateCheckResult>();
		}

		public override void Begin(BoardSessionManager.TodoBeforeBecomingInactive todo)
		{
			CloseTools();
			LocalClient.SelectedCreatureId = default;
			BackendSocketClient.SetBoardSubscription(default, false);
			if (todo == null)
			{
				_onComplete = null;
				PhotonConnectionManager.ShutDownForLeavingScene();
			}
			else
			{
				_onComplete = todo.CallOnCompletion;
				if (OurClientIsPrincipleGm)
				{
					// With SyncIfRequired, the principal GM hands the shutdown to the save as its
					// callback. Otherwise the save is queued and the shutdown happens right away.
					if (todo.SyncIfRequired)  ForceSaveAndEnqueueAllBoardChanges(PhotonConnectionManager.ShutDownForLeavingScene);
					else {
						ForceSaveAndEnqueueAllBoardChanges();
						PhotonConnectionManager.ShutDownForLeavingScene();
					}
				}
				else
				{
					PhotonConnectionManager.ShutDownForLeavingScene();
				}
			}
		}

		/// <summary>
		/// The board is disposed only once the room is actually left. Then the caller's callback
		/// runs, and Inactive is entered.
		/// </summary>
		private void On(LeftPhotonRoomWontRejoin msg)
		{
			CurrentBoardInfo = default;
			DisposeBoard();
			_onComplete?.Invoke();
			SwitchState<Inactive>();
		}

	}

	#region Campaign Camera State Persistence
	/// <summary>
	/// JsonUtility-friendly form of FocusState, with the guids stored as strings and the camera
	/// fields flattened out.
	/// </summary>
	[Serializable] public class FocusStateSerialized
	{
		public string     FocusCreature;
		public string     BoardId;
		public float3     Position;
		public float      TiltEuler;
		public float      RotationEuler;
		public float      Zoom;
		public float      HidePlaneHeight;

		public FocusStateSerialized(FocusState src)
		{
			FocusCreature     = src.FocusCreature.ToString();
			BoardId           = src.BoardId.ToString();
			CutsceneData csd  = src.CameraState;
			Position          = csd.Position;
			TiltEuler         = csd.TiltEuler;
			RotationEuler     = csd.RotationEuler;
			Zoom              = csd.Zoom;
			HidePlaneHeight   = csd.HidePlaneHeight;
		}

	}

	/// <summary>
	/// Saved camera and focus creature for one board. MaybeLoadCameraState rejects it when BoardId
	/// is not the current board.
	/// </summary>
	public class FocusState
	{
		public CutsceneData    CameraState;
		public CreatureGuid    FocusCreature;
		public BoardGuid       BoardId;
		public bool            IsValid => BoardId != BoardGuid.Empty;

		public FocusState(CutsceneData cutsceneData, CreatureGuid focusCreature, BoardGuid boardId)
		{
			CameraState     = cutsceneData;
			FocusCreature   = focusCreature;
			BoardId         = boardId;
		}

		public FocusState(FocusStateSerialized src)
		{
			CreatureGuid.TryParse(src.FocusCreature, out FocusCreature);
			BoardGuid.TryParse(src.BoardId, out BoardId);
			CameraState     = new CutsceneData(src.Position, src.TiltEuler, src.RotationEuler, src.Zoom, src.HidePlaneHeight);
		}

		public string ToJson() => JsonUtility.ToJson(new FocusStateSerialized(this));
	}
	#endregion

	#region Private Fields
	/// <summary>
	/// Its values travel as a byte in the id response RPC and are cast back on arrival.
	/// </summary>
	private enum DataModelIdResponseCode : byte
	{
		Success,
		NoIdsRemaining,
		CouldNotIdAsPlayer,
		AmNoLongerMasterClient,
		UnknownFailure,
	}

	/// <summary>
	/// Candidate data-model ids 0 to MAX_PLAYERS-1, filled once by the static constructor and never
	/// changed.
	/// </summary>
	[NonSerialized] private static readonly byte[]                                                 _potentialDataModelIds = new byte[MAX_PLAYERS];
	private static                          DataModel.Board                                        _board;
	private static                          string                                                 _lastBoardSavePath;
	private static                          BoardPresentation                                      _boardPresentation;
	private static                          CutsceneData                                           DefaultCameraState;
	#endregion

	/// <summary>
	/// True only for the local client when its player can GM and no GM-capable client in the room
	/// has a lower Photon id; see UpdateIfOurClientIsPrincipleGm.
	/// </summary>
	public static bool												      OurClientIsPrincipleGm;
	/// <summary>
	/// A player can have several clients. On disconnect, a client is removed from its player's
	/// list, but the list stays in the map and may be empty, which is why the GM checks test Count.
	/// </summary>
	public static readonly SubkeyScanMap< PlayerGuid,   System.Collections.Generic.List<ClientGuid>>       	PlayersClientsGuids           = new SubkeyScanMap< PlayerGuid, System.Collections.Generic.List<ClientGuid>>(64);
	public static readonly SubkeyScanMap< ClientGuid,   PlayerGuid>       									ClientsPlayerGuids            = new SubkeyScanMap< ClientGuid, PlayerGuid>(64);
	public static readonly SubkeyScanMap< ClientGuid,   DataModel.Client> 									ClientDataModelIds            = new SubkeyScanMap< ClientGuid, DataModel.Client>(64);
	public static readonly SubkeyScanMap< ClientGuid,   ClientMode>       									ClientsModes                  = new SubkeyScanMap< ClientGuid, ClientMode>(64);
	public static readonly SubkeyScanMap< ClientGuid,   byte>             									ClientsPlayModes              = new SubkeyScanMap< ClientGuid, byte>(64);
	public static readonly SubkeyScanMap< int, 			ClientGuid>       									PhotonIdToClientGuid          = new SubkeyScanMap< int, ClientGuid>(64);
	public static readonly SubkeyScanMap< ClientGuid,   PhotonPlayer> 										ClientGuidToPhotonPlayer      = new SubkeyScanMap< ClientGuid, PhotonPlayer>(64);
	public static readonly SubkeyScanMap< ClientGuid,   CreatureGuid> 										ClientsLastSelectedCreatureGuid			= new SubkeyScanMap< ClientGuid, CreatureGuid>(64);
	/// <summary>
	/// Filled by the buffered completed-pull RPC; emptied when the room is left.
	/// </summary>
	public static readonly SubkeyScanSet< ClientGuid> 														ClientsThatHavePreviouslySuccessfullyLoadedTheBoard = new SubkeyScanSet< ClientGuid>(64);
	public static          BoardInfo                                                                        CurrentBoardInfo = new BoardInfo();
	public static          bool                                                                             WaitingOnGm;

	#region External Accessors
	public                   void VisitAllPresentedAssetsInBounds<T>(Bounds bounds, T visitor) where T : unmanaged, PlacableVisitor<T> => _board?.VisitAllPresentedAssetsInBounds(bounds, visitor);
	public static event Action<BoardInfo>                          OnBoardInfoChanged;
	public static event Action                               OnCurrentBoardChanged;
	public static event Action                                     OnBoardPresentationChanged;
	public static event Action<ClientMode>                          OnLocalClientModeChange;
	public static event Action                               OnClientListChange;
	public static event Action<ClientGuid, CreatureGuid>   OnClientSelectedCreatureChange;
	/// <summary>
	/// The change event fires only when the reference actually changes, including when it is set to
	/// null.
	/// </summary>
	public static BoardPresentation                                BoardPresentation
	{
		get => _boardPresentation;
		private set
		{
			if (value != _boardPresentation)
			{
				_boardPresentation = value;
				OnBoardPresentationChanged?.Invoke();
			}
		}
	}
	public static DataModel.Board Board                => _board;
	public static bool            InBoard              => HasInstance && Instance.CurrentStateIs<Active>();
	public static string          SyncRootPath         => FileB.EnsureDir(Path.Combine(Application.persistentDataPath, SyncSubdir));
	public static string          FetchRootPath        => FileB.EnsureDir(Path.Combine(Application.persistentDataPath, FetchSubdir));
	/// <summary>
	/// True for Fetching, MakingAndPushing, SettingUp and all Transitioning states.
	/// </summary>
	public static bool            IsLoading            => !Instance.CurrentState.IsOneOf<Inactive, Active, TemporarilyLostRealtimeConnection>();
	public static bool            HasBoardAndIsInNominalState => Instance.CurrentStateIsOneOf<SettingUp, Active>();
	#endregion

	#region Implementation
	static BoardSessionManager()
	{
		// Fills the id pool with 0, 1, …, 15.
		for (byte i = 0; i < MAX_PLAYERS; i++) _potentialDataModelIds[i] = i;
	}
	public static  int                                           NumberOfClientsThatCanGm { get; private set; }
	/// <summary>
	/// Inactive is registered as the initial state, and its Begin is called here directly.
	/// </summary>
	protected override void OnSetupInternals()
	{
		AddState<Inactive>(true);
		AddState<FetchingExistingBoard>();
		AddState<MakingAndPushingNewBoard>();
		AddState<SettingUp>();
		AddState<Active>();
		AddState<TemporarilyLostRealtimeConnection>();
		AddState<TransitioningToInactive>();
		AddState<TransitioningToMakeNewBoard>();
		AddState<TransitioningToLoadADifferentBoard>();

		CurrentState.Begin();
	}

	protected override void OnInstanceSetup()
	{
		Noisy = DevSettings.NoisyStateMachines;
		// The default camera is captured when the instance is set up, with the hide plane raised
		// to 500.
		DefaultCameraState = CameraController.Instance.GetCutsceneState();
		DefaultCameraState.HidePlaneHeight = 500f;
	}

	protected override void OnInstanceDestroy()
	{
		DisposeBoard();
		OnBoardInfoChanged             = null;
		OnCurrentBoardChanged          = null;
		OnLocalClientModeChange        = null;
		OnClientListChange             = null;
		OnClientSelectedCreatureChange = null;
	}

	/// <summary>
	/// Clears creatures, disposes the board and its presentation (the setter raises
	/// OnBoardPresentationChanged), then clears GM requests, lights and the host link receiver. The
	/// closing events carry CurrentBoardInfo, which callers reset to default first.
	/// </summary>
	private static void DisposeBoard()
	{
		CreatureManager.Instance.ClearAll();
		CreaturePresenter.Instance.ClearAll();
		_board?.Dispose();
		_board = null;
		BoardPresentation?.Dispose();
		BoardPresentation = null;
		GmRequestManager.InstanceOrNull?.ClearAll();
		PlaceableLightManager.Clear();
		DumbHostLink.InstanceOrNull?.DisposeCurrentReceiver();
		OnBoardInfoChanged?.Invoke(CurrentBoardInfo);
		OnCurrentBoardChanged?.Invoke();
	}

	/// <summary>
	/// Assumes a board exists. A change in the sync-worthy event counter tells pixel picking that
	/// the board changed. A non-zero result from Update goes to HandleUpdateFailure and skips
	/// Materialize; a failed Materialize is handled the same way.
	/// </summary>
	private static void UpdateBoard()
	{
		int           startAssetCount      = _board.SyncworthyGameEventsCounter;
		ExternalSyncManager syncManager 			   = BoardSyncManager.ExternalSyncManager;
		BoardUpdateResult result 				       = _board.Update(DumbHostLink.Instance, syncManager);

		if (_board.SyncworthyGameEventsCounter != startAssetCount) PixelPickingManager.NotifyOfBoardStateChange();
		if (result != 0)
		{
			HandleUpdateFailure(result);
			return;
		}

		result = _board.Materialize();
		if (result != 0)
		{
			HandleUpdateFailure(result);
			return;
		}
	}

	/// <summary>
	/// Draws only while a presentation exists in SettingUp or Active. The light, presentation and
	/// render calls sit between the begin and complete of the marker indicator update.
	/// </summary>
	public void Render(Camera activeCam)
	{
		if (BoardPresentation != null && CurrentStateIsOneOf<SettingUp, Active>())
		{
			MarkerManager.BeginIndicatorUpdate(ActiveCameraManager.ActiveCamera);
			PlaceableLightManager.UpdateLights(activeCam);
			BoardPresentation.LateUpdate();
			BoardPresentation.CullAndRender(activeCam);
			MarkerManager.CompleteIndicatorUpdate();
		}
	}

	/// <summary>
	/// Commit-order failures reload the current board through RequestFetchAndLoadBoard. An
	/// unhandled exception is reported when possible, then the board is left without waiting for a
	/// sync. Callers only pass non-zero results, so Success lands in the throwing branch.
	/// </summary>
	private static void HandleUpdateFailure(BoardUpdateResult failure)
	{
		switch (failure)
		{
			case BoardUpdateResult.OutOfOrderCommit:
				SystemMessage.DisplayInfoText("Board update failed: Out of order commit. Attempting to reload the board\nError Variant: 1", 8f);
				RequestFetchAndLoadBoard(CurrentBoardInfo);
				break;
			case BoardUpdateResult.ConsistencyBreak:
				SystemMessage.DisplayInfoText("Board update failed: Out of order commit. Attempting to reload the board\nError Variant: 2", 8f);
				RequestFetchAndLoadBoard(CurrentBoardInfo);
				break;
			case BoardUpdateResult.UnhandledException:
				if (Board != null)
				{
					try
					{
						string errId = AppStateManager.ReportError(Board.LastException.ToString());
						SystemMessage.SendSystemMessage("Error", "Board update failed: Unhandled exception. Left Board.\nError Id to report to devs: " + errId, "OK");
					}
					catch (Exception x)
					{
						Debug.LogError("Error reporting error. Oh joy: " + x);
						SystemMessage.SendSystemMessage("Error", "Board update failed: Unhandled exception. Left Board.", "OK");
					}
				}
				RequestToLeaveBoard(false);
				break;
			case BoardUpdateResult.Success:
			default:
				throw new ArgumentOutOfRangeException(nameof(failure), failure, null);
		}
	}

	/// <summary>
	/// Resets the board tool to the default and closes the GM overlay, each only when its manager
	/// exists.
	/// </summary>
	private static void CloseTools()
	{
		if (BoardToolManager.HasInstance)
		{
			BoardToolManager.Instance.SwitchToTool<DefaultBoardTool>(BoardToolManager.Type.Normal);
		}
		if (GmOverlayManager.HasInstance)
		{
			GmOverlayManager.Instance.ToggleClose();
		}
	}

	public static bool ClientStillConnected(ClientGuid clientGuid) => ClientGuidToPhotonPlayer.ContainsKey(clientGuid);
	#endregion

	#region Photon Event handlers
	/// <summary>
	/// Sets the local Photon player, publishes a mode based on rights, then records every player in
	/// the room (the local one included) in the lookup maps and reads their properties. The maps
	/// are filled before JoinedBoard is sent, because the handling states read them.
	/// </summary>
	public void OnJoinedRoom(BoardGuid boardGuid)
	{
		var localClient                              = PhotonNetwork.player;
		LocalClient.PhotonPlayer                     = localClient;
		ClientGuidToPhotonPlayer[LocalClient.Id]     = localClient;
		PushLocalClientMode(LocalPlayer.Rights.CanGm ? ClientMode.GameMaster : ClientMode.Player);

		foreach (PhotonPlayer photonClient in PhotonNetwork.playerList)
		{
			(ClientGuid clientGuid, PlayerGuid playerGuid) = PhotonConnectionManager.PhotonUserIdStringToIds(photonClient.UserId);
			ClientGuidToPhotonPlayer[clientGuid]  = photonClient;
			PhotonIdToClientGuid[photonClient.ID] = clientGuid;
			ClientsPlayerGuids[clientGuid]        = playerGuid;

			// A player's client list is extended without duplicates, or created with this client.
			if (PlayersClientsGuids.TryGetValue(playerGuid, out System.Collections.Generic.List<ClientGuid> playerClients))
			{
				if (!playerClients.Contains(clientGuid)) playerClients.Add(clientGuid);
			}
			else                                                                               PlayersClientsGuids[playerGuid] = new System.Collections.Generic.List<ClientGuid>() {clientGuid};

			FetchLastSelectedCreature(photonClient);
			FetchPhotonClientInfo(photonClient);
		}
		DumbSlowUpdateNumberOfClientsThatCanGm();

		Msg< JoinedBoard>();
	}

	public void OnLeftRoomMayRejoin()  => Msg<LeftPhotonRoomMayRejoin>();
	/// <summary>
	/// Recomputed before the message; out of a room the result is always false.
	/// </summary>
	public void OnLeftRoomWontRejoin()
	{
		UpdateIfOurClientIsPrincipleGm();
		Msg<LeftPhotonRoomWontRejoin>();
	}
	#endregion

	#region Interface
	public static void RequestMakeAndJoinNewBoard(bool makeItDefault = false) => Instance.Msg<MakeNewBoard>(new MakeNewBoard(makeItDefault));
	/// <summary>
	/// Requests for an invalid BoardInfo are dropped without a message.
	/// </summary>
	public static void RequestFetchAndLoadBoard(BoardInfo info, BoardDestination boardDestination = null)
	{
		if (info.IsValid) Instance.Msg<SwitchToBoard>(new SwitchToBoard { BoardInfo = info, BoardDestination = boardDestination});
	}
	public static void RequestToLeaveBoard(bool shouldSyncIfRequired, Action callOnCompletion = null) => Instance.Msg<SwitchToInactive>(new SwitchToInactive {Todo = new TodoBeforeBecomingInactive{CallOnCompletion = callOnCompletion, SyncIfRequired = shouldSyncIfRequired}});

	/// <summary>
	/// Empties the per-client maps, resets the GM count, and clears BoardSyncManager's own room
	/// state.
	/// </summary>
	private static void ClearBoardStateForLeavingRoom()
	{
		NumberOfClientsThatCanGm = 0;
		PlayersClientsGuids.Clear();
		ClientsPlayerGuids.Clear();
		ClientDataModelIds.Clear();
		PhotonIdToClientGuid.Clear();
		ClientGuidToPhotonPlayer.Clear();
		ClientsModes.Clear();
		ClientsLastSelectedCreatureGuid    .Clear();
		ClientsThatHavePreviouslySuccessfullyLoadedTheBoard.Clear();
		BoardSyncManager.ClearBoardStateForLeavingRoom();
	}

	/// <summary>
	/// Refreshes mode, play mode, principal GM and last selection for the changed player; the list
	/// event fires only when a board exists.
	/// </summary>
	public void OnClientPhotonPropertiesChanged(PhotonPlayer player, Hashtable props)
	{
		FetchPhotonClientInfo(player);
		UpdateIfOurClientIsPrincipleGm();
		FetchLastSelectedCreature(player);
		if (_board != null) OnClientListChange?.Invoke();
	}

	/// <summary>
	/// A remote client whose version is not 12 is left out of every map; a message appears only
	/// when their version is newer. Otherwise the board upload may start early, and the client's
	/// mode (Player when the property is absent), ids and selection are recorded, and the GM counts
	/// and waiting-on-GM state are recomputed.
	/// </summary>
	public static void OnClientConnected(PhotonPlayer newClient)
	{
		if (!newClient.IsLocal && newClient.GetTsClientVersion() != 12)
		{
			#region Player isn't on our version, send a message saying so and ask them to leave
			int othersVersionNumber = newClient.GetTsClientVersion();
			if (othersVersionNumber > 12)
			{
				SystemMessage.SendSystemMessage("Update Available",
				                                (newClient.NickName ?? "A person who just tried to join this board") + " is running a more recent build of TaleSpire than yours.\n"
				                                + "Please check Steam to see if there is an update pending.\n"
				                                + "They won't be able to join until you do this.",
				                                "OK");
			}
			#endregion
		}
		else
		{
			(ClientGuid clientGuid, PlayerGuid playerGuid) = PhotonConnectionManager.PhotonUserIdStringToIds(newClient.UserId);
			PhotonSimpleSingletonBehaviour<BoardSyncManager>.Instance.MaybeStartUploadingTheBoardBeforeWeAreAskedToSync(clientGuid);

			#region Cache the id and mode
			ClientMode mode                              = (ClientMode)(newClient.CustomProperties["ClientMode"] ?? ClientMode.Player);
			ClientsModes[clientGuid]                     = mode;
			// When the connecting client is the local one, the local GM-mode flag follows its
			// published mode.
			if (clientGuid == LocalClient.Id) LocalClient.IsInGmMode = mode == ClientMode.GameMaster;
			#endregion

			#region Get the player/client info
			PhotonIdToClientGuid[newClient.ID]     = clientGuid;
			ClientGuidToPhotonPlayer[clientGuid]   = newClient;
			ClientsLastSelectedCreatureGuid[clientGuid]  = default;
			ClientsPlayerGuids[clientGuid]         = playerGuid;
			if (PlayersClientsGuids.TryGetValue(playerGuid, out var playerClients))
			{
				if (!playerClients.Contains(clientGuid)) playerClients.Add(clientGuid);
			}
			else
			{
				PlayersClientsGuids[playerGuid] = new System.Collections.Generic.List<ClientGuid> { clientGuid };
			}
			#endregion

			DumbSlowUpdateNumberOfClientsThatCanGm();
			if (_board != null) OnClientListChange?.Invoke();
			UpdateIfOurClientIsPrincipleGm();
			MaybeApplyWaitingOnGm();
		}
	}

	/// <summary>
	/// Only applies inside a room. The id is stored locally and published as the PlayMode property
	/// for others to read.
	/// </summary>
	public static void PushLocalPlayMode(byte id)
	{
		if (PhotonNetwork.inRoom)
		{
			ClientsPlayModes[LocalClient.Id] = id;
			var myCustomProps                = new Hashtable {{"PlayMode", id}};
			PhotonNetwork.player.SetCustomProperties(myCustomProps);
		}
	}

	/// <summary>
	/// Tells the sync manager first, then removes the client from every map. The player's list
	/// entry remains, possibly empty. Selection and list events fire only when a board exists.
	/// </summary>
	public static void OnClientDisconnected(PhotonPlayer otherPlayer)
	{
		#region Cleanup
		(ClientGuid clientGuid, PlayerGuid playerGuid) = PhotonConnectionManager.PhotonUserIdStringToIds(otherPlayer.UserId);
		PhotonSimpleSingletonBehaviour<BoardSyncManager>.Instance.InformSyncRequestsOfClientWhoHasLeft(clientGuid);
		if (PlayersClientsGuids.TryGetValue(playerGuid, out var clientsForPlayer))  clientsForPlayer.Remove(clientGuid);

		PhotonIdToClientGuid            .Remove(otherPlayer.ID);
		ClientGuidToPhotonPlayer        .Remove(clientGuid);
		ClientDataModelIds              .Remove(clientGuid);
		ClientsPlayerGuids              .Remove(clientGuid);
		ClientsModes                    .Remove(clientGuid);
		ClientsLastSelectedCreatureGuid .Remove(clientGuid);

		DumbSlowUpdateNumberOfClientsThatCanGm();
		if (_board != null)
		{
			OnClientSelectedCreatureChange?.Invoke(clientGuid, default);
			OnClientListChange?.Invoke();
		}
		UpdateIfOurClientIsPrincipleGm();
		MaybeApplyWaitingOnGm();
		#endregion
	}

	/// <summary>
	/// Turns the "Waiting on GM" overlay on while in SettingUp or Active with no connected client
	/// belonging to a GM-capable campaign player.
	/// </summary>
	private static void MaybeApplyWaitingOnGm()
	{
		WaitingOnGm = ShouldBeInWaitingOnGmMode();
		GUIManager.EnableGUIOverride(WaitingOnGm, "Waiting on GM");
	}

	private static bool ShouldBeInWaitingOnGmMode() => Instance.CurrentStateIsOneOf<Active, SettingUp>() && !ThereIsAGmInTheBoard();

	private static bool ThereIsAGmInTheBoard()
	{
		foreach ((PlayerGuid playerGuid, PlayerInfo playerInfo) in  CampaignSessionManager.PlayersInfo)
		{
			if (playerInfo.Rights.CanGm && PlayersClientsGuids.TryGetValue(playerGuid, out System.Collections.Generic.List<ClientGuid> clients) && clients.Count > 0) return true;
		}

		return false;
	}

	#region Tally Results
	/// <summary>
	/// The GM-capable client with the lowest Photon id is principal. Worked case: with ids 1
	/// (player), 2 (GM) and local 3 (GM), the loop finds GM 2 below 3, so the result is false. With
	/// only ids 1 (player) and local 3, the result is true.
	/// </summary>
	public static void UpdateIfOurClientIsPrincipleGm()
	{
		PlayerGuid ourPlayerGuid                  = LocalPlayer.Id;
		var playerInfoDict                      = CampaignSessionManager.PlayersInfo;

		if (!playerInfoDict.TryGetValue(ourPlayerGuid, out var ourPlayerInfo) || !ourPlayerInfo.Rights.CanGm)
		{
			OurClientIsPrincipleGm = false;
			return;
		}

		if (!PhotonNetwork.inRoom)
		{
			OurClientIsPrincipleGm = false;
			return;
		}

		int ourId = PhotonNetwork.player.ID;
		foreach (PhotonPlayer photonClient in PhotonNetwork.playerList)
		{
			if (photonClient.ID < ourId)
			{
				(_, PlayerGuid thierPlayerGuid) = PhotonConnectionManager.PhotonUserIdStringToIds(photonClient.UserId);
				if(playerInfoDict.TryGetValue(thierPlayerGuid, out var thierPlayerInfo) && thierPlayerInfo.Rights.CanGm)
				{
					OurClientIsPrincipleGm = false;
					return;
				}
			}
		}

		OurClientIsPrincipleGm = true;
	}

	public ClientMode GetClientMode(ClientGuid clientGuid)
	{
		// Unknown clients count as Player.
		if (!ClientsModes.TryGetValue(clientGuid, out ClientMode mode)) mode = ClientMode.Player;
		return mode;
	}
	/// <summary>
	/// An absent entry counts as Spectator for the comparison, so the first push of Player or
	/// GameMaster always raises the change event. The mode is published as an int under ClientMode.
	/// </summary>
	public static void PushLocalClientMode(ClientMode mode)
	{
		ClientMode oldAsGlobal = ClientsModes.GetOrDefault(LocalClient.Id, ClientMode.Spectator);
		ClientsModes[LocalClient.Id] = mode;
		LocalClient.IsInGmMode = mode == ClientMode.GameMaster;

		var myCustomProps = new Hashtable {{"ClientMode", (int)mode}};
		PhotonNetwork.player.SetCustomProperties(myCustomProps);

		if (oldAsGlobal != mode)
		{
			OnLocalClientModeChange?.Invoke(mode);
			CreatureManager.RegisterAllForUpdateToVisibility();
		}
	}

	public void FetchAllClientsModes() { foreach (PhotonPlayer otherPhotonClient in PhotonNetwork.playerList) FetchPhotonClientInfo(otherPhotonClient); }
	/// <summary>
	/// The local player is skipped. Missing properties mean Player, and a missing PlayMode becomes
	/// 0.
	/// </summary>
	private static void FetchPhotonClientInfo(PhotonPlayer photonClient)
	{
		if (photonClient == PhotonNetwork.player) return;
		(ClientGuid clientGuid, _) = PhotonConnectionManager.PhotonUserIdStringToIds(photonClient.UserId);
		Hashtable props            = photonClient.CustomProperties;
		if (props == null) ClientsModes[clientGuid] = ClientMode.Player;
		else
		{
			#region Mode
			var mode                       = (ClientMode)((int?)props["ClientMode"] ?? (int)ClientMode.Player);
			ClientsModes[clientGuid]       = mode;
			var playMode                   = ((byte?)props["PlayMode"]).GetValueOrDefault();
			ClientsPlayModes[clientGuid]   = playMode;
			#endregion
		}
	}

	public static bool TryGetPlayerInfoForClient(ClientGuid clientId, out PlayerInfo info)
	{
		info = null;
		// Both lookups must succeed: client to player guid, then player guid to campaign info.
		return ClientsPlayerGuids.TryGetValue(clientId, out var playerId)  && CampaignSessionManager.PlayersInfo.TryGetValue(playerId, out info);
	}

	/// <summary>
	/// Sent to the master client only; the answer comes back as RPC_RespondToDataModelIdRequest.
	/// </summary>
	private static void RequestDataModelId()
	{
		Log("BoardSessionManager.RequestDataModelId()");
		Instance.photonView.RPC(nameof(RPC_RequestDataModelId), PhotonTargets.MasterClient);
	}
	#endregion

	#region Responses
	[UsedImplicitly]
	[PunRPC]
	private void RPC_RequestDataModelId(PhotonMessageInfo info)
	{
		Log("BoardSessionManager: RPC_RequestDataModelId from " + info.sender.ID + " IsMe=" + info.sender.IsLocal);
		(ClientGuid clientGuid, PlayerGuid playerGuid) = PhotonConnectionManager.PhotonUserIdStringToIds(info.sender.UserId);
		var                 oldId       = DataModel.Client.Null;
		var                 code        = DataModelIdResponseCode.UnknownFailure;
		if      (!PhotonNetwork.isMasterClient)                           code  = DataModelIdResponseCode.AmNoLongerMasterClient;
		else if (CampaignSessionManager.PlayersInfo.ContainsKey(playerGuid))
		{
			if (ClientDataModelIds.TryGetValue(clientGuid, out oldId)) code = DataModelIdResponseCode.Success;
			else if (ScanForFreeDataModelClientId(out oldId))          code = DataModelIdResponseCode.Success;
			else                                                       code = DataModelIdResponseCode.NoIdsRemaining;
		}
		else                       							          code = DataModelIdResponseCode.CouldNotIdAsPlayer;
		Instance.photonView.RPC(nameof(RPC_RespondToDataModelIdRequest), info.sender, oldId.Id, (byte) code);
	}

	/// <summary>
	/// Copies the pool, removes every id already assigned, and takes the lowest one left. Worked
	/// case: with 0, 1 and 3 taken, it returns 2; with all 16 taken, it returns false.
	/// </summary>
	private bool ScanForFreeDataModelClientId(out DataModel.Client client)
	{
		var available = new System.Collections.Generic.List<byte>(_potentialDataModelIds);
		var buffer    = ClientDataModelIds.GetBuffer(out int count);
		for (int i = 0; i < count; i++) available.Remove(buffer[i].Item2.Id);

		if (available.Count == 0)
		{
			client = default;
			return false;
		}
		else
		{
			client = new DataModel.Client(available[0]);
			return true;
		}
	}

	[UsedImplicitly]
	[PunRPC]
	private void RPC_RespondToDataModelIdRequest(byte clientId, byte resCodeByte, PhotonMessageInfo info)
	{
		var resCode = (DataModelIdResponseCode) resCodeByte;
			Log("BoardSessionManager: RPC_RespondToDataModelIdRequest from " + info.sender.ID + " IsMe=" + info.sender.IsLocal +
			    "\nreCode="+resCodeByte+" clientId="+clientId);
		switch (resCode)
		{
			case DataModelIdResponseCode.Success:
				Instance.photonView.RPC(nameof(RPC_AnnounceDataModelId), PhotonTargets.AllBufferedViaServer, clientId);
				break;
			case DataModelIdResponseCode.NoIdsRemaining:
				SystemMessage.SendSystemMessage("Error", "Sorry, TaleSpire support a maximum of 16 people in a single board at one time.\n" +
				                                         "It seems that limit has been crossed. If not then this is a bug, if you have a moment please reach out to us on Github, Discord, or by email so we can get this fixed.\n" +
				                                         "Thanks", "OK");
				Msg<SwitchToInactive>();
				break;
			case DataModelIdResponseCode.CouldNotIdAsPlayer:
				SystemMessage.SendSystemMessage("Error", "Sorry, it would seem that you have found a bug. We failed to setup your player as a member of the board.\n" +
				                                         "Please reach out to us on Github, Discord, or by email so we can get this fixed.\n" +
				                                         "Thanks", "OK");
				Msg<SwitchToInactive>();
				break;
			case DataModelIdResponseCode.AmNoLongerMasterClient:
				SystemMessage.DisplayInfoText("Failed to get board permissions. Retrying");
				RequestDataModelId();
				break;
			case DataModelIdResponseCode.UnknownFailure:
				SystemMessage.SendSystemMessage("Error", "Sorry, it would seem that you have found a bug. We hit an unknown error whilst tryingto setup your player as a member of the board.\n" +
				                                         "Please reach out to us on Github, Discord, or by email so we can get this fixed.\n" +
				                                         "Thanks", "OK");
				Msg<SwitchToInactive>();
				break;
		}
	}
	public static void ErrorAndSwitchToInactive(string message)
	{
		if (HasInstance)
		{
			SystemMessage.SendSystemMessage("Error", message, "OK");
			Instance.Msg<SwitchToInactive>();
		}
	}

	/// <summary>
	/// A second announcement for a client that already holds a non-null id counts as an error and
	/// leaves the board. If the announcement is for the local client, the board's local client is
	/// still set.
	/// </summary>
	private void SetupClientAsDataModelClient(ClientGuid clientGuid, DataModel.Client client)
	{
		Log("BoardSessionManager.SetupClientAsDataModelClient\nclientGuid="+clientGuid+" clientId="+client.Id);
		#region Make sure respond only once per client
		if (ClientDataModelIds.TryGetValue(clientGuid, out var oldData) && !oldData.IsNull)
		{
			SystemMessage.SendSystemMessage("Error", "BUG: Sorry, TaleSpire has failed to correctly assign a player an important internal id. Rather than risk screwing up the board we are leaving. Feel free to rejoin after closing this message.\n"
			                                         + "If you have a moment please reach out to us on Github, Discord, or by email so we can get this fixed.\nThanks", "OK");
			Msg<SwitchToInactive>();
		}
		#endregion
		else ClientDataModelIds[clientGuid] = client;

		if (LocalClient.Id == clientGuid)
		{
			Log("Setting up local DataModel.Client");
			_board.SetLocalClient(client);
		}
	}

	/// <summary>
	/// Only the master client claims id 0 and announces it, buffered, to all. Elsewhere it returns
	/// Null and false.
	/// </summary>
	private static bool TryClaimDataModelId(out DataModel.Client client)
	{
		if (PhotonNetwork.isMasterClient)
		{
			Log("Trying to claim DataModel.Client(0)");
			client = new DataModel.Client(0);
			Instance.photonView.RPC(nameof(RPC_AnnounceDataModelId), PhotonTargets.AllBufferedViaServer, client.Id);
			return true;
		}
		else
		{
			client = DataModel.Client.Null;
			return false;
		}
	}

	private static void AnnounceCompletedPull() => Instance.photonView.RPC(nameof(RPC_AnnounceCompletedPull), PhotonTargets.AllBufferedViaServer);

	[UsedImplicitly]
	[PunRPC]
	private void RPC_AnnounceCompletedPull(PhotonMessageInfo info)
	{
		Log("BoardSessionManager: received buffered rpc of completed pull from"+info.sender.ID+"\nIsMe="+info.sender.IsLocal );
		(ClientGuid clientGuid, PlayerGuid playerGuid) = PhotonConnectionManager.PhotonUserIdStringToIds(info.sender.UserId);

		// Added on every receive; this includes this client's own buffered announcement.
		ClientsThatHavePreviouslySuccessfullyLoadedTheBoard.Add(clientGuid);
	}

	[UsedImplicitly]
	[PunRPC]
	private void RPC_AnnounceDataModelId(byte clientId, PhotonMessageInfo info)
	{
		Log("BoardSessionManager: received buffered rpc of datamodel id by"+info.sender.ID+"\nIsMe="+info.sender.IsLocal );
		(ClientGuid clientGuid, PlayerGuid playerGuid) = PhotonConnectionManager.PhotonUserIdStringToIds(info.sender.UserId);
		SetupClientAsDataModelClient(clientGuid,     new DataModel.Client(clientId));
	}
	#endregion

	#region Rename
	/// <summary>
	/// Only GM-capable players may rename. On success, a new BoardInfo keeps every field except the
	/// name, goes to the other clients, and raises the event locally. The retry predicate allows
	/// three retries: 3 becomes 2, 1, 0 (true), then -1 (false).
	/// </summary>
	public static void RenameBoard(string newName)
	{
		if (LocalPlayer.Rights.CanGm)
		{
			#region Make a request to rename
			int retries = 3;
			Api3.BoardUpdateInfo(newName, CurrentBoardInfo.Id.Value, CurrentBoardInfo.Description, resp =>
			{
				if (resp.ResCode == 0)
				{
					CurrentBoardInfo = new BoardInfo(CurrentBoardInfo.Id, CurrentBoardInfo.CampaignId, newName, CurrentBoardInfo.Description, CurrentBoardInfo.Version);
					SendNewBoardInfoToOtherClients(CurrentBoardInfo);
					OnBoardInfoChanged?.Invoke(CurrentBoardInfo);
				}
				else
				{
					SystemMessage.DisplayInfoText("Rename failed");
				}
			}, e =>
			{
				SystemMessage.DisplayInfoText("Rename request failed");
			}, we =>
			{
				retries--;
				return retries >= 0;
			});
			#endregion
		}
	}

	private static void SendNewBoardInfoToOtherClients(BoardInfo info)
	{
		byte[] bytes = BinaryIO.ToByteArray<BoardInfo>(info, BoardInfo.SerializeForSync);
		Instance.photonView.RPC(nameof(RPC_ReceivedNewBoardInfo), PhotonTargets.Others, bytes);
	}

	/// <summary>
	/// Updates for any board other than the current one are ignored.
	/// </summary>
	[UsedImplicitly] [PunRPC] private void RPC_ReceivedNewBoardInfo(byte[] serializedBoardInfo)
	{
		var info = BinaryIO.FromByteArray<BoardInfo>(serializedBoardInfo, BoardInfo.DeserializeFromSync);
		if (CurrentBoardInfo.Id != info.Id) return;
		CurrentBoardInfo = info;
		OnBoardInfoChanged?.Invoke(CurrentBoardInfo);
	}
	#endregion
	#region Misc
	/// <summary>
	/// Losing play rights returns to the login scene. A change in GM rights while in a board shows
	/// a message and switches the local mode. Without old rights there is nothing to compare, so
	/// nothing happens.
	/// </summary>
	public static void ApplyRightsLocalSideEffects(PlayerRights newRights, PlayerRights? oldRights)
	{
		if (HasInstance && !newRights.CanPlay)
		{
			GameMaster.ReturnToLoginScene("Banned","You have been banned from the campaign");
		}
		else
		{
			if (InBoard && oldRights != null && oldRights.Value.CanGm != newRights.CanGm)
			{
				if (newRights.CanGm)
				{
					SystemMessage.SendSystemMessage("Promotion!","You have been granted GM powers, use them wisely!", "OK");
					PushLocalClientMode(ClientMode.GameMaster);
				}
				else
				{
					SystemMessage.SendSystemMessage("Lost GM Rights", "GM rights have been rescinded", "OK");
					PushLocalClientMode(ClientMode.Player);
				}
			}
		}
	}

	public static CreatureGuid GetLastSelectedCreatureGuid(ClientGuid clientId) => ClientsLastSelectedCreatureGuid.TryGetValue(clientId, out var res) ? res : default;

	/// <summary>
	/// Only applies while the local client is mapped to a Photon player, that is, inside a room.
	/// The guid is published as raw bytes under LastSelected.
	/// </summary>
	public static void PushMostRecentLocallySelectedCreature(CreatureGuid creatureId)
	{
		if (ClientGuidToPhotonPlayer.TryGetValue(LocalClient.Id, out var player))
		{
			var myCustomProps                      = new Hashtable {{"LastSelected", creatureId.UnmanagedToByteArray()}};
			PhotonNetwork.player.SetCustomProperties(myCustomProps);
			ClientsLastSelectedCreatureGuid[LocalClient.Id] = creatureId;
			if (_board != null) OnClientSelectedCreatureChange?.Invoke(LocalClient.Id, creatureId);
		}
	}

	public void FetchAllLastSelectedCreatures() { foreach (PhotonPlayer otherPhotonClient in PhotonNetwork.playerList) FetchLastSelectedCreature(otherPhotonClient); }
	/// <summary>
	/// Skips the local player and players with no known client guid. A missing property or value
	/// resets the selection to default.
	/// </summary>
	private static void FetchLastSelectedCreature(PhotonPlayer player)
	{
		if (player.IsLocal || !PhotonIdToClientGuid.TryGetValue(player.ID, out ClientGuid clientGuid)) return;
		Hashtable props = player.CustomProperties;
		if (props == null)
		{
			ClientsLastSelectedCreatureGuid[clientGuid] = default;
			if (_board != null) OnClientSelectedCreatureChange?.Invoke(clientGuid, default);
		}
		else
		{
			var bytes = (byte[])props["LastSelected"];
			if (bytes == null)
			{
				ClientsLastSelectedCreatureGuid[clientGuid] = default;
				if (_board != null) OnClientSelectedCreatureChange?.Invoke(clientGuid, default);
			}
			else
			{
				var creatureGuid = bytes.ByteArrayToUnmanaged<CreatureGuid>();
				ClientsLastSelectedCreatureGuid[clientGuid] = creatureGuid;
				if (_board != null) OnClientSelectedCreatureChange?.Invoke(clientGuid, creatureGuid);
			}
		}
	}
	#endregion

	#region Camera persistance
	/// <summary>
	/// Camera state lives in PlayerPrefs, keyed by the board id string.
	/// </summary>
	private static bool BoardHasSavedCameraState() => PlayerPrefs.HasKey(CurrentBoardInfo.Id.ToString());
	private static void SaveCameraState()
	{
		if (CameraController.HasInstance)
		{
			var data = new FocusState(CameraController.Instance.GetCutsceneState(), LocalClient.SelectedCreatureId, CurrentBoardInfo.Id);
			PlayerPrefs.SetString(CurrentBoardInfo.Id.ToString(), data.ToJson());
		}
	}
	/// <summary>
	/// No saved entry, a parse failure, or an entry for a different board all give null and false.
	/// </summary>
	private static bool MaybeLoadCameraState(out FocusState focusState)
	{
		string json = PlayerPrefs.GetString(CurrentBoardInfo.Id.ToString(), null);
		if (json == null)
		{
			focusState = null;
			return false;
		}
		try
		{
			FocusStateSerialized asSer = JsonUtility.FromJson<FocusStateSerialized>(json);
			focusState                      = new FocusState(asSer);
			bool asExpected                 = focusState.BoardId == CurrentBoardInfo.Id;
			if (!asExpected) focusState = null;
			return asExpected;
		}
		catch
		{
			focusState = null;
			return false;
		}
	}
	#endregion

	#region Confirming we didnt miss anything
	private static string TryGetPhotonNickNameForClientGuidOrUse(ClientGuid clientId, string fallback)
	{
		return ClientGuidToPhotonPlayer.TryGetValue(clientId, out PhotonPlayer player) ? player.NickName : fallback;
	}
	#endregion

	#region Component Logic
	/// <summary>
	/// Adds up the clients of every GM-capable player. Worked case: a GM on two clients and a
	/// player on one gives 2.
	/// </summary>
	private static void DumbSlowUpdateNumberOfClientsThatCanGm()
	{
		int sum = 0;
		var mapBuffer = PlayersClientsGuids.GetBuffer(out int count);
		for (int i = 0; i < count; i++)
		{
			var kvp      = mapBuffer[i];
			PlayerGuid theirGuid = kvp.Item1;
			var theirClients = kvp.Item2;
			if (CampaignSessionManager.PlayersInfo.TryGetValue(theirGuid, out PlayerInfo val) && val.Rights.CanGm) sum += theirClients.Count;
		}

		NumberOfClientsThatCanGm = sum;
	}
	#endregion

	#region Forced Syncnup
	/// <summary>
	/// Saves the camera first. With a callback, one SyncCompleteNotifier wraps it, and each of the
	/// two uploads (board sectors, non-unique creatures) gets its own handle from it.
	/// </summary>
	public static void ForceSaveAndEnqueueAllBoardChanges(System.Action callback = null)
	{
		SaveCameraState();
		if (callback != null)
		{
			var onAllComplete = new SyncCompleteNotifier(callback);
			var handle0       = onAllComplete.TakeHandle();
			var handle1       = onAllComplete.TakeHandle();
			SectorUploadManager.ForceSaveAndEnqueueAllBoardChanges(CurrentBoardInfo, _board, handle0);
			CreatureManager.ForceSaveAndEnqueueAllNonUniqueCreatureChanges(handle1);
		}
		else
		{
			SectorUploadManager.ForceSaveAndEnqueueAllBoardChanges(CurrentBoardInfo, _board);
			CreatureManager.ForceSaveAndEnqueueAllNonUniqueCreatureChanges();
		}
	}
	#endregion

	#region Board From Backend State
	/// <summary>
	/// Builds the board from the init state's most recent global id, then registers and initializes
	/// it. The non-synced board state, the campaign's unique creatures and its markers are applied
	/// afterwards.
	/// </summary>
	private static void CreateBoardFromState(BoardInitState initState)
	{
		BoardPresentation = new BoardPresentation();
		_board = DataModel.Board.CreateBoardFromState(CreatureManager.Instance, HideVolumeManager.Instance, GmBlockManager.Instance, GlobalShaderData.Instance, BoardSyncManager.Instance, initState.MostRecentGlobalId);
		BoardSyncManager.RegisterBoard(_board);
		_board.Initialize(BoardPresentation);

		//Set up the non sync'ed bits
		BoardMatManager		.SetBoardColorStateFromBackendState(initState);
		AtmosphereManager	.SetBoardAtmosphereFromBackendState(initState);
		BoardNavigationManager.SetNorthFromBackendState(initState);
		BoardWaterManager	.SetWaterStateFromBackendState(initState);
		//Push on uniques
		CreatureManager.ApplyUniquesFromBackend(CampaignSessionManager.UniqueCreaturesInfo);

		//Push on markers
		MarkerManager.ApplyFromBackendForBoard(CampaignSessionManager.Markers);
	}
	#endregion



	#region Use Sync File
	/// <summary>
	/// Streams the file into a native byte list, which the using block disposes. Deserialization
	/// also registers the board. The new board may be null, and the result code is returned for the
	/// caller's version checks.
	/// </summary>
	private static DataModel.SyncDeserializeResult ApplySyncFile(string filePath)
	{
		BoardPresentation = new BoardPresentation();
		using (var stream = File.OpenRead(filePath))
		using (var bytes = new Unity.Collections.NativeList<byte>(1024, Unity.Collections.Allocator.Persistent))
		{
			stream.StreamIntoNativeByteList(bytes);
			(SyncDeserializeResult deserializeResult, DataModel.Board newBoard) = BoardSyncManager.Instance.DeserializeForSyncAndRegister(bytes);
			_board = newBoard;
			newBoard?.Initialize(BoardPresentation);
			return deserializeResult;
		}
	}
	#endregion

	#region Confirm board state
	/// <summary>
	/// The answer comes back through OnBoardStateCheckResult.
	/// </summary>
	private static void CheckIfOurBoardStateIsCurrent() => DumbHostLink.CheckIfGlobalIsCurrentDroppingAnyOngoingCheck(Board.MostRecentGlobalId);
	public void OnBoardStateCheckResult(ulong globalIdInQuestion, bool isCurrent)
	{
		// If the local most recent global id changed while the check was running, the board counts
		// as not current.
		isCurrent = isCurrent && Board.MostRecentGlobalId == globalIdInQuestion;
		Msg<BoardStateCheckResult>(new BoardStateCheckResult {IsCurrent = isCurrent});
	}
	#endregion

	#region File helpers
	/// <summary>
	/// Keeps drawing random GUID file names in the fetch folder until one does not exist yet.
	/// </summary>
	public static string GenFetchFilePath()
	{
		string syncRoot = FetchRootPath;

		string filePath;
		do filePath = Path.Combine(syncRoot, System.Guid.NewGuid().ToString());
		while (File.Exists(filePath));

		return filePath;
	}
	#endregion

	#endregion
}
