using System;
using GarteTro;
using Bounce.Unmanaged;
using Bounce;
using Bounce.ManagedCollections;
using UnityEngine;

/// <summary>
/// Runs one campaign upgrade as a state machine: fetch boards, wait for BoardUpgrader to go idle,
/// upgrade each board in list order, re-fetch to confirm, then mark the campaign upgraded. Every
/// end state returns to Inactive after 3 seconds.
/// </summary>
public class CampaignUpgrader : SingletonStateMBehaviour<CampaignUpgrader>
{
	#region NESTED

	// Discriminated event for signalling of specific events/tasks are still relevant. This mitigates event handlers which may be came relevant
	// *after* the handling was started.
	public readonly struct UpgradeTaskKey
	{
		/// <summary>
		/// Shared by every key and only ever incremented, so each Create call yields a new id
		/// within a session.
		/// </summary>
		private static int _nextId = 1;
		
		private readonly int _id;

		
		UpgradeTaskKey( int id )
		{
			_id = id;
		}


		public static UpgradeTaskKey Create()
		{
			return new UpgradeTaskKey( _nextId++ );
		}


		/// <summary>
		/// Two keys match only when they came from the same Create call. A default key has id 0, so
		/// it never matches a created key.
		/// </summary>
		public bool IsCurrent( UpgradeTaskKey key )
		{
			return _id == key._id;
		}
	}

	#endregion


	// NOTE: Since this tmp solution checks for idle whenever the upgrade process is started, we won't have to worry about insane long timeouts.
	private const float BOARD_UPGRADER_IDLE_TIMEOUT = 5f;

	
	[SerializeField] private UIChimeraUpgrade _ui;

	/// <summary>
	/// These are static, so they carry over between runs. Each run resets them in
	/// FetchingBoardsInfo before UpgradeBoards reads them.
	/// </summary>
	private static UpgradeTaskKey _currentTaskKey;
	private static BoardInfo[] _currentBoardInfos;
	private static int _currentBoardIndex;
	
	
	protected override void OnSetupInternals()
	{
		base.Noisy = true;
		
		AddState<Inactive>( defaultState: true );
		AddState<FetchingBoardsInfo>();
		AddState<WaitingOnUpgraderToBeIdle>();
		AddState<UpgradeBoards>();
		AddState<ConfirmingBoardHaveBeenMarkedUpgradedOnBackend>();
		AddState<MarkingCampaignUpgraded>();
		AddState<Succeeded>();
		AddState<Failed>();
		AddState<Errored>();
	}


	protected override void OnInstanceSetup()
	{
		CurrentState.Begin();

		BackendManager.OnStateChange += OnBackendConnectionChanged;
	}


	private void OnBackendConnectionChanged( BackendManager.State newState )
	{
		// Fires on any state change while the connection is down. Working states switch to Failed,
		// while Inactive and the end states ignore it.
		if ( !BackendManager.HasConnectionToBackend )
			Msg<LostBackendConnection>();
	}


	private class StartUpgradeProcess : Message
	{
		public readonly CampaignInfo CampaignInfo;
		public StartUpgradeProcess( CampaignInfo campaignInfo ) { CampaignInfo = campaignInfo; }
	}
	private class LostBackendConnection : Message {}
	

	#region STATE MACHINE

	private class Inactive : SingletonStateMBehaviour<CampaignUpgrader>.State
	{
		public Inactive()
		{
			Listen<StartUpgradeProcess>( On );
			Ignore<LostBackendConnection>();
		}


		public override void Begin()
		{
			Parent.SetUiState( false );
		}


		private void On( StartUpgradeProcess msg )
		{
			// Since upgrading can cause lots of long blocking processing, it need to be cancelled process-wise.
			BoardUpgrader.RequestCancelUpgrade();
			
			Parent._ui.ClearAll();

			SwitchState<FetchingBoardsInfo>();
		}
		
		
	}
	
	
	private class FetchingBoardsInfo : SingletonStateMBehaviour<CampaignUpgrader>.State
	{
		public FetchingBoardsInfo()
		{
			ListenAndSwitch<LostBackendConnection, Failed>();
			Ignore<StartUpgradeProcess>();
		}


		public override void Begin()
		{
			Parent.SetUiState( true );

			Parent._ui.SetProgressText( "Fetching boards info" );

			// Only the campaign owner may upgrade. Anyone else goes straight to Failed without a
			// fetch.
			if (CampaignSessionManager.Info.IsOwner)
				CampaignSessionManager.FetchBoardInfoFromServer( StateChangeCount, forLoad: false, OnSuccess, OnFailure );
			else
				SwitchState<Failed>();
		}

		
		private void OnSuccess( uint tpRef, BoardInfo[] boardInfos )
		{
			// StateChangeCount is the token passed with the request, so a reply that arrives after
			// a state change is dropped.
			if (StateChangeCount != tpRef)
				return;
			
			for (int i = boardInfos.Length, index = 0; index < i; ++index)
				Parent._ui.AddBoardToQueue( boardInfos[index].BoardName );

			// NOTE: The ui index is the index of the info in the board list, while the actual upgrade is index + 1 because 0 is used by the campaign info.
			_currentBoardIndex = -1;

			_currentBoardInfos = boardInfos;

			// An empty board list skips the upgrade and confirmation steps and marks the campaign
			// upgraded at once.
			if ( boardInfos.Length == 0 )
			{
				SwitchState<MarkingCampaignUpgraded>();
				return;
			}

			SwitchState<WaitingOnUpgraderToBeIdle>();
		}


		private void OnFailure( uint tpRef )
		{
			if (tpRef == StateChangeCount)
				SwitchState<Failed>();
		}
	}
	

	private class WaitingOnUpgraderToBeIdle : SingletonStateMBehaviour<CampaignUpgrader>.State
	{
		private float _deadline;
		
		public WaitingOnUpgraderToBeIdle()
		{
			ListenAndSwitch<LostBackendConnection, Failed>();
			Ignore<StartUpgradeProcess>();
		}

		
		public override void Begin()
		{
			Parent._ui.SetProgressText( "Waiting on BoardUpgrader" );
			// Uses scaled game time, so a paused or slowed timescale stretches the 5 second limit.
			_deadline = Time.time + BOARD_UPGRADER_IDLE_TIMEOUT;
		}


		public override void Update()
		{
			if (BoardUpgrader.IsIdle)
				SwitchState<UpgradeBoards>();
			else if (Time.time > _deadline)
				SwitchState<Failed>();
		}
	}
	
	
	private class UpgradeBoards : SingletonStateMBehaviour<CampaignUpgrader>.State
	{
		public UpgradeBoards()
		{
			ListenAndSwitch<LostBackendConnection, Failed>();
			Ignore<StartUpgradeProcess>();
		}


		public override void Begin()
		{
			Parent._ui.SetProgressText( "Upgrading Boards" );
			NextBoard();
		}


		public override void Update()
		{
			// Runs only while BoardUpgrader is idle and reads LastState. Any state other than
			// Succeeded or Failed is treated as an error.
			if (BoardUpgrader.IsIdle)
				switch (BoardUpgrader.LastState)
				{
					case BoardUpgrader.UpgradeState.Succeeded:
						Parent._ui.FlagBoardIndexAsFinished( _currentBoardIndex );
						NextBoard();
						break;
					case BoardUpgrader.UpgradeState.Failed:
						Parent._ui.FlagBoardIndexAsFinished( _currentBoardIndex );
						SwitchState<Failed>();
						break;
					default:
						SwitchState<Errored>();
						break;
				}
		}

		
		private void NextBoard()
		{
			++_currentBoardIndex;
			// Reaching the count means every board has been handled. With 3 boards, indexes 0 to 2
			// are upgraded and index 3 ends the loop.
			if (_currentBoardIndex == _currentBoardInfos.Length)
			{
				// Before telling the backend about the campaign having been fully upgraded, each board is checked having been upgraded.
				// Apparently there have been issues in the BackendManager not acknowledging a board having been upgraded.
				SwitchState<ConfirmingBoardHaveBeenMarkedUpgradedOnBackend>();
				return;
			}

			// Will help ignoring events still being emitted related to the last board.
			_currentTaskKey = UpgradeTaskKey.Create();

			BoardInfo boardInfo = _currentBoardInfos[ _currentBoardIndex ];
			// Only version 0 boards are sent to the upgrader. Any other version is flagged as
			// finished and skipped through recursion, so a long run of such boards adds one stack
			// frame per board.
			if (boardInfo.Version != 0)
			{
				// Sometimes it seems the backend has not got the memo....
				Parent._ui.FlagBoardIndexAsFinished( _currentBoardIndex );
				NextBoard();
				return;
			}
			// The new task key goes with the request, so SetUiText from this board's task updates
			// the UI and text from earlier tasks is dropped.
			BoardUpgrader.RequestUpgradeBoard( boardInfo, _currentTaskKey );
			Parent._ui.FlagBoardIndexAsProcessing( _currentBoardIndex );
			Parent._ui.SetProgressText( "Processing \'" + boardInfo.BoardName + "\'" );
		}
	}


	private class ConfirmingBoardHaveBeenMarkedUpgradedOnBackend : SingletonStateMBehaviour<CampaignUpgrader>.State
	{
		public ConfirmingBoardHaveBeenMarkedUpgradedOnBackend()
		{
			ListenAndSwitch<LostBackendConnection, Failed>();
			Ignore<StartUpgradeProcess>();
		}


		public override void Begin()
		{
			Parent.SetUiState( true );
			Parent._ui.SetProgressText( "Fetching boards info" );
			
			// NOTE: Maybe it isn't critical if the boards doesn't match versioning requirements once leaving the upgrade process.
			//       Even if there could be some timing and reregistration issues in the back-end, then in this TaleSpire build it
			//       should be safe to assume. There are now timeouts in BoardUpgrader, so this should be improved to make sure a
			//       request still has been answered and not answered too slow.
			CampaignSessionManager.FetchBoardInfoFromServer( StateChangeCount, forLoad: false, OnSuccess, OnFailure );
		}


		private void OnSuccess( uint stateId, BoardInfo[] boardInfos )
		{
			if (stateId != StateChangeCount)
				return;

			// Any board still at version 0 fails the whole run, even if BoardUpgrader reported
			// success for it.
			var index = boardInfos.FindIndex( x => x.Version == 0 );
			if (index == -1)
				SwitchState<MarkingCampaignUpgraded>();
			else
				SwitchState<Failed>();
		}


		private void OnFailure( uint stateId )
		{
			// Unlike the other callbacks, this one switches without checking the state token.
			SwitchState<Failed>();
		}
	}


	private class MarkingCampaignUpgraded : SingletonStateMBehaviour<CampaignUpgrader>.State
	{
		public MarkingCampaignUpgraded()
		{
			ListenAndSwitch<LostBackendConnection, Failed>();
			Ignore<StartUpgradeProcess>();
		}


		public override void Begin()
		{
			Parent._ui.SetProgressText( "Completing Campaign Upgrade" );
			NotifyBackend();
		}

		
		private void NotifyBackend()
		{
			var tpRef = StateChangeCount;
			// The failure handler counts down before it tests, so with 3 the request is retried at
			// most twice, and never after the state has changed.
			int retries = 3;
			Api3.MarkCampaignUpgradedForEarlyAccess( resp =>
				{
					if (StateChangeCount != tpRef)
						return;
					
					if (resp.ResCode == ResCode.Ok)
						SwitchState<Succeeded>();
					else
						SwitchState<Failed>();
				},
				e =>
				{
					if (StateChangeCount != tpRef)
						return;
					
					SwitchState<Failed>();
				},
				shouldRetryCallback: we =>
				{
					return --retries != 0
					       && StateChangeCount == tpRef;
				},
				timeout: 15.0f );
		}
	}
	
	
	private class Succeeded : SingletonStateMBehaviour<CampaignUpgrader>.State
	{
		private float _tmpTimer;
		
		public Succeeded()
		{
			Ignore<StartUpgradeProcess, LostBackendConnection>();
		}
		
		
		public override void Begin()
		{
			Parent._ui.SetProgressText( "Campaign Upgrade Complete" );
			_tmpTimer = Time.time + 3.0f;
		}


		public override void Update()
		{
			// Returns to Inactive 3 seconds later by game time, which hides the UI again.
			if (_tmpTimer < Time.time)
				SwitchState<Inactive>();
		}
	}
	

	private class Failed : SingletonStateMBehaviour<CampaignUpgrader>.State
	{
		private float _tmpTimer;
		
		public Failed()
		{
			Ignore<StartUpgradeProcess, LostBackendConnection>();
		}
		
		
		public override void Begin()
		{
			Parent._ui.SetProgressText( "Campaign Upgrade Failed" );
			_tmpTimer = Time.time + 3.0f;
		}


		public override void Update()
		{
			if (_tmpTimer < Time.time)
				SwitchState<Inactive>();
		}
	}
	
	
	private class Errored : SingletonStateMBehaviour<CampaignUpgrader>.State
	{
		private float _tmpTimer;
		
		public Errored()
		{
			Ignore<StartUpgradeProcess, LostBackendConnection>();
		}
		
		
		public override void Begin()
		{
			Parent._ui.SetProgressText( "Campaign Upgrade Errored" );
			_tmpTimer = Time.time + 3.0f;
		}


		public override void Update()
		{
			if (_tmpTimer < Time.time)
				SwitchState<Inactive>();
		}
	}
	#endregion


	/// <summary>
	/// Can be called from anywhere. It does nothing when there is no instance or the key belongs to
	/// an earlier board.
	/// </summary>
	internal static void SetUiText( UpgradeTaskKey taskKey, string text )
	{
		if (HasInstance && taskKey.IsCurrent( _currentTaskKey ))
			Instance._ui.SetProgressText( text );
	}


	private void SetUiState( bool state )
	{
		_ui.gameObject.SetActive( state );
	}


	public static void StartUpgradingCampaign( CampaignInfo campaignInfo )
	{
		// Needs an existing Instance. The request is ignored unless the machine is Inactive.
		Instance.Msg( new StartUpgradeProcess( campaignInfo ) );
	}
}
