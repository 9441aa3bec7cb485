/*
 * Tracks which campaign the local player is in and keeps static caches of that campaign in step
 * with the backend: members and rights, the board list, unique creatures, bookmarks, stat names
 * and distance units. A three-state machine moves between being outside a campaign, in a campaign
 * outside the builder scene, and in a campaign inside it, driven by SwitchCampaign and
 * builder-scene join or leave messages. Entering a campaign state registers for socket broadcasts
 * and starts backend fetches; broadcast handlers then patch the caches in place and raise static
 * events for listeners. Failed fetches set a next-attempt time that Update polls, and leaving
 * clears the caches, pending await callbacks and event subscribers.
 */
using System;
using System.Collections.Generic;
using Bounce.Singletons;
using GarteTro;
using Photon;
using static PicoHash;
using Unity.Mathematics;
using UnityEngine;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using Math = System.Math;

/// <summary>
/// Each IBroadcastListener interface here pairs with one OnBroadcastMessage overload below, and
/// messages only arrive between RegisterForBroadcast and UnregisterFromBroadcast. Adding a message
/// type therefore means an entry in this list and in both of those methods.
/// </summary>
public class CampaignSessionManager : PhotonSimpleSingletonStateMBehaviour<CampaignSessionManager>,
                                      IBroadcastListener<Api3UniqueRemoved>, IBroadcastListener<Api3MemberRightsUpdated2>, IBroadcastListener<Api3CampaignInviteAdded>, IBroadcastListener<Api3CampaignInviteRemoved>, IBroadcastListener<Api3CampaignMemberAdded>, IBroadcastListener<Api3CampaignMemberRemoved>, IBroadcastListener<Api3CampaignBoardUpdated>, IBroadcastListener<Api3CampaignBoardRemoved>, IBroadcastListener<Api3CreatureStatNamesWereSet>, IBroadcastListener<Api3LengthUnitsWereSet>,  IBroadcastListener<Api3CampaignUpgradedForEarlyAccess>, IBroadcastListener<Api3CampaignDowngradedFromEarlyAccess>, IBroadcastListener<Api4NewUniqueAdded>, IBroadcastListener<Api5NewUniqueAdded>, IBroadcastListener<Api4UniqueCreatureColorsUpdated>, IBroadcastListener<Api4UniqueCreatureNameUpdated>, IBroadcastListener<Api4UniqueCreatureLocationUpdated>, IBroadcastListener<Api4UniqueCreatureStatsUpdated>, IBroadcastListener<Api4UniqueCreatureHideStateUpdated>, IBroadcastListener<Api4UniqueCreatureTorchStateUpdated>, IBroadcastListener<Api4UniqueCreatureMoveStateUpdated>, IBroadcastListener<Api4UniqueCreatureMorphAssetsUpdated>, IBroadcastListener<Api4UniqueCreatureScalesUpdated>, IBroadcastListener<Api4UniqueCreatureEmoteOverridesUpdated>, IBroadcastListener<Api4UniqueCreatureActiveMorphUpdated>, IBroadcastListener<Api5UniqueCreatureLinkUpdated>, IBroadcastListener<Api5UniqueCreatureOwnerAdded>, IBroadcastListener<Api5UniqueCreatureOwnerRemoved>,  IBroadcastListener<Api5BookmarkLinkUpdated>, IBroadcastListener<Api5BookmarkNameUpdated>, IBroadcastListener<Api5BookmarkWasSet>, IBroadcastListener<Api3BookmarkWasDeleted>, IBroadcastListener<Api4CampaignAliasUpdated>
{
    // Delay in seconds before FetchUniqueCreatures is retried; it is added to Time.time on
    // failure, and InCampaignInBuildScene.Update polls the result.
    public const float TIME_BETWEEN_CREATURE_FETCH_ATTEMPTS = 2;

    // Delay in seconds before FetchMarkers is retried after a failed or non-zero response; polled
    // only while in the build scene state.
    public const float TIME_BETWEEN_MARKER_FETCH_ATTEMPTS = 2;

    // Values 1 and 2 are cast straight from the backend ResCode in PushPlayerRightsToBackend; -1
    // is produced locally when the request itself errors.
    public enum RightsFailureReason
    {
        BackendFailure = -1,
        DidntHaveRights = 1,
        InvalidPlayerForChange = 2
    }

    // Used by FetchPlayerInfoFromBackend; unlike the other timers, this one is polled by
    // InCampaignUpdateCommon, so it retries in both campaign states.
    public const float TIME_BETWEEN_PLAYER_FETCH_ATTEMPTS = 5;
    // Null exactly while outside a campaign; OnSwitchInternals sets it, and the early-access and
    // alias handlers replace it with a cloned copy rather than mutating it.
    public static CampaignInfo Info;
    // Yields the default CampaignGuid when Info is null, so comparisons such as Id != campaignId
    // still work after leaving a campaign.
    public static CampaignGuid Id => Info?.CampaignId ?? default;
    public static bool InCampaign => Info != null;
    
    // Keyed by player guid; OnSwitchInternals seeds it with just the local player, and ApplyRights
    // fills in the rest from the member list and broadcasts.
    public static readonly Dictionary<PlayerGuid, PlayerInfo> PlayersInfo = new Dictionary<PlayerGuid, PlayerInfo>();

    // Kept sorted by CompareUnique after full fetches and after additions, name updates and link
    // updates.
    public static readonly List<UniqueCreatureInfo>  UniqueCreaturesInfo       = new List<UniqueCreatureInfo>();
    // Callbacks queued by AwaitUniqueCreatures until the first successful fetch; ClearAwaiting
    // empties it on campaign switch or leave.
    private static readonly BList<Action>            _onUniqueCreaturesFetched = new BList<Action>(5);
    // Set true by a successful fetch and reset in InCampaignInBuildScene.End, so awaiting callers
    // run immediately only after data for this build-scene visit has arrived.
    private static          bool                     _haveFetchedUniqueCreatures;
    
    // A BList whose backing buffer can be longer than its count, which is why sorting and
    // searching go through GetBufferUnsafe with the returned count.
    public static readonly BList<CampaignMarker> Markers            = new BList<CampaignMarker>(100);
    private static readonly BList<Action>        _onMarkersFetched = new BList<Action>(5);
    private static         bool                  _haveFetchedMarkers;
    private static         bool                  _snapToGridDefault;
    // Payload-free messages sent by OnJoinedBuilderScene and OnLeftBuilderScene; each state either
    // switches on them or ignores them explicitly.
    private class JoinedBuilderScene : Message {}
    private class LeftBuilderScene : Message {}

    // These a very temporally loaded. We dont actually have any states for them
    public class BoardSummaries : Message {
        /// <summary>
        /// Set to MostRecentBoardList itself by the senders, so it is the live shared list rather
        /// than a snapshot.
        /// </summary>
        public IReadOnlyList<BoardInfo>                Boards;
        public BoardGuid                               DefaultBoard;
        /// <summary>
        /// True only for the fetch made on entering the build scene; InCampaignInBuildScene loads a
        /// board from these summaries only when this is set.
        /// </summary>
        public bool                                    ForLoad;
        public          BoardInfo ExtractDefaultBoardInfo() => ExtractBoardInfo(DefaultBoard);

        /// <summary>
        /// Linear search by board id; when nothing matches it returns default(BoardInfo), which
        /// callers detect through IsValid before loading.
        /// </summary>
        public BoardInfo ExtractBoardInfo(BoardGuid boardId)
        {
            for (int i = Boards.Count, k = 0; k < i; k++)
            {
                if (Boards[k].Id == boardId)
                    return Boards[k];
            }

            return default; // Invalid board
        }
    }

    public class BoardSummariesFetchFailed : Message
    {
    }

    public static readonly List<BoardInfo> MostRecentBoardList = new List<BoardInfo>();
    public static BoardGuid MostRecentDefaultBoardId = default;

    // Carries a join request or, with Info null, a leave request; the parameterless constructor is
    // the leave form used by RequestLeaveCampaign.
    private class SwitchCampaign : Message
    {
        public readonly CampaignInfo   Info; // This can be null to leave the campaign

        /// <summary>
        /// Where the camera should land once a board loads; only InCampaignInBuildScene turns it
        /// into a board load.
        /// </summary>
        public readonly CampaignMarker Destination;

        public SwitchCampaign()
        {
            Info        = null;
            Destination = default;
        }

        public SwitchCampaign(CampaignInfo info, CampaignMarker destination)
        {
            Info = info;
            Destination = destination;
        }
    }

    // Initial state. It only reacts to SwitchCampaign and silently drops scene and board-summary
    // messages, since no campaign data exists to update.
    private class OutsideCampaign : State
    {
        public OutsideCampaign()
        {
            Listen<SwitchCampaign>(On);
            Ignore<JoinedBuilderScene, LeftBuilderScene, BoardSummaries, BoardSummariesFetchFailed>();
        }

        /// <summary>
        /// Each entry into this state stops broadcasts and resets all cached campaign data through
        /// OnSwitchInternals(null), including local rights.
        /// </summary>
        public override void Begin()
        {
            Instance.UnregisterFromBroadcast();
            OnSwitchInternals(null);
        }

        /// <summary>
        /// Applies the new campaign before switching so that the next state's Begin sees the new
        /// Info and Id; a null Info leaves the machine here.
        /// </summary>
        private void On(SwitchCampaign msg)
        {
            OnSwitchInternals(msg.Info);

            if(msg.Info != null)
            {
                // The state is chosen by whether BuilderScene is already loaded, and the
                // destination marker is handed on as the state argument.
                if(BounceMisc.IsSceneLoaded("BuilderScene"))
                    SwitchState<InCampaignInBuildScene, CampaignMarker>(msg.Destination);
                else
                    SwitchState<InCampaignOutOfBuildScene, CampaignMarker>(msg.Destination);
            }
        }
    }

    // In a campaign but not in the builder scene: only player info is kept fresh here; creatures,
    // markers and settings are fetched once the builder scene is joined.
    private class InCampaignOutOfBuildScene : State<CampaignMarker>
    {
        /// <summary>
        /// Remembered so that a later JoinedBuilderScene can pass it on to InCampaignInBuildScene.
        /// </summary>
        private CampaignMarker _destination;
        
        public InCampaignOutOfBuildScene()
        {
            Listen<SwitchCampaign>(On);
            ListenAndSwitch<JoinedBuilderScene, InCampaignInBuildScene, CampaignMarker>(_ => _destination);
            Ignore<LeftBuilderScene, BoardSummaries, BoardSummariesFetchFailed>();
        }

        /// <summary>
        /// Registers for broadcasts and updates the backend campaign subscription for the current
        /// Id, which OnSwitchInternals has already set.
        /// </summary>
        public override void Begin(CampaignMarker destination)
        {
            _destination = destination;
            Instance.RegisterForBroadcast();
            
            BackendSocketClient.SetCampaignSubscription(Id, false);
        }

        public override void Update()
        {
            InCampaignUpdateCommon();
        }

        /// <summary>
        /// Switching to a different campaign stays in this state and just replaces the cached data;
        /// only a null Info goes through leaving and back to OutsideCampaign.
        /// </summary>
        private void On(SwitchCampaign msg)
        {
            _destination = msg.Destination;

            if(msg.Info == null)
            {
                LeaveCampaignInternals();
                CurrentState.SwitchState<OutsideCampaign>();
            }
            else
            {
                OnSwitchInternals(msg.Info);
            }
        }

        public override void End()
        {
            _destination = default;
        }
    }

    // In a campaign with the builder scene loaded: this state loads the first board, fetches
    // campaign data and polls the retry timers.
    private class InCampaignInBuildScene : State<CampaignMarker>
    {
        /// <summary>
        /// Consumed by the first BoardSummaries with ForLoad set and then reset, so later
        /// board-list refreshes never move the camera.
        /// </summary>
        private CampaignMarker _boardDestination;

        public InCampaignInBuildScene()
        {
            Listen<SwitchCampaign>(On);
            ListenAndSwitch<LeftBuilderScene, InCampaignOutOfBuildScene, CampaignMarker>(_ => default);
            Listen<BoardSummaries>(On);
            Ignore<JoinedBuilderScene, BoardSummariesFetchFailed>();
        }

        /// <summary>
        /// Order matters: GM mode and the destination must be set before the board fetch reply
        /// arrives, since that reply is handled by On(BoardSummaries) using _boardDestination.
        /// </summary>
        public override void Begin(CampaignMarker destination)
        {
            Instance.RegisterForBroadcast();

            LocalClient.IsInGmMode = Info.CanGm;

            _boardDestination = destination;

            // The reply comes back as a BoardSummaries message with ForLoad true, which drives the
            // initial board load.
            FetchBoardInfoFromServer(0, true, null, null);

            OnEnteringBuildSceneForCampaign?.Invoke(Id);
            FetchUniqueCreatures();
            FetchMarkers();
            FetchCampaignSettings();
            UpdateLastPlayed();
        }

        /// <summary>
        /// A timer value of -1 means no retry is pending; for example, a creature fetch failing at
        /// Time.time 10 schedules 12, and the first Update after 12 refetches.
        /// </summary>
        public override void Update()
        {
            InCampaignUpdateCommon();

            if(_nextUniqueCreatureFetchTime > 0 && Time.time > _nextUniqueCreatureFetchTime)
            {
                FetchUniqueCreatures();
            }
            
            if(_nextMarkersFetchTime > 0 && Time.time > _nextMarkersFetchTime)
            {
                FetchMarkers();
            }
            
            if(_nextSettingsFetchTime > 0 && Time.time > _nextSettingsFetchTime)
            {
                FetchCampaignSettings();
            }
        }

        /// <summary>
        /// Switching campaigns directly from inside the build scene is not supported: any
        /// SwitchCampaign, even one naming another campaign, just leaves to OutsideCampaign.
        /// </summary>
        private void On(SwitchCampaign msg)
        {
            if(msg.Info != null)
            {
                Debug.LogError("CampaignSessionManager ask to switch to another campaign whilst in build scene.");
            }
            
            LeaveCampaignInternals();
            CurrentState.SwitchState<OutsideCampaign>();
        }

        /// <summary>
        /// Picks which board to load: a new board for an owner's never-played empty campaign, else
        /// the stored destination board, else the campaign default board when allowed by
        /// DevSettings.
        /// </summary>
        private void On(BoardSummaries summaries)
        {
            if(summaries.ForLoad)
            {
                // LastPlayed having no value together with zero boards is what marks a campaign as
                // never entered; only its owner creates the board.
                if(Info.IsOwner && !Info.LastPlayed.HasValue && summaries.Boards.Count == 0)
                {
                    // The campaign was fresh created and this is the first time changing to a board in it, we should create one
                    BoardSessionManager.RequestMakeAndJoinNewBoard(true);
                }
                else if(_boardDestination.IsValid)
                {
                    // Looks up the destination board id in the fresh list, so a marker pointing at
                    // a deleted board is not loaded.
                    BoardInfo destinationBoard = summaries.ExtractBoardInfo(_boardDestination.BoardId);

                    if(destinationBoard.IsValid) // If the board guid that we just came from isnt on the server for some reason we will eventually just fallback on to the default board
                    {
                        var marker = _boardDestination;

                        CutsceneData oldCamState = CameraController.Instance.GetCutsceneState();
                        // Keeps the current camera tilt, rotation and zoom but moves it to the
                        // marker's position and height.
                        CutsceneData cameraState = new CutsceneData(marker.Position, oldCamState.TiltEuler, oldCamState.RotationEuler, oldCamState.Zoom, marker.Height);

                        BoardSessionManager.RequestFetchAndLoadBoard(destinationBoard, new BoardDestination {CameraState = cameraState, IsFallback = false});
                    }
                    else
                    {
                        Debug.Log("Couldnt find the provided default board guid in the board list");
                        _boardDestination = default;
                        // Recursing after clearing the destination re-runs the branch choice; as
                        // the existing comment says, this pass goes on to the fallback default
                        // board.
                        On(summaries); // this will trigger shifting to fallback destination and load
                        return;
                    }
                }
                else if(DevSettings.DefaultBoardWorksInEditor && summaries.DefaultBoard != BoardGuid.Empty)
                {
                    // We will go to the default board but we dont control where the local palyers avatars go.
                    BoardInfo defaultBoard = summaries.ExtractDefaultBoardInfo();

                    if(defaultBoard.IsValid)
                    {
                        BoardSessionManager.RequestFetchAndLoadBoard(defaultBoard, null);
                    }
                    else
                    {
                        Debug.Log("Couldnt find the provided default board guid in the board list");
                    }
                }
                else if(!DevSettings.DefaultBoardWorksInEditor)
                {
                    // Shown when DevSettings turns off default-board loading, so the missing load
                    // is visible on screen.
                    SystemMessage.DisplayInfoText("WARNING: DEFAULT BOARD DISABLED IN DEV SETTINGS", 8f);
                }
                
                // Cleared after any ForLoad handling, so only the first summaries message after
                // entering can use the destination.
                _boardDestination = default;
            }
        }

        /// <summary>
        /// Resetting the fetched flags makes AwaitUniqueCreatures and AwaitMarkers queue callbacks
        /// again until the next build-scene visit has fetched fresh data.
        /// </summary>
        public override void End()
        {
            _boardDestination              =  default;
            _haveFetchedUniqueCreatures = false;
            _haveFetchedMarkers = false;
        }
    }


    // OutsideCampaign is registered first and with extra flags; the two campaign states are
    // reached only through SwitchState calls.
    protected override void OnSetupInternals()
    {
        AddState<OutsideCampaign>(true, true);
        AddState<InCampaignOutOfBuildScene>();
        AddState<InCampaignInBuildScene>();
    }

    protected override void OnInstanceSetup()
    {
        Noisy = DevSettings.NoisyStateMachines;
    }

    // Drops static event subscribers and socket registrations so nothing keeps calling into a
    // destroyed instance.
    protected override void OnInstanceDestroy()
    {
        ClearEvents();
        UnregisterFromBroadcast();
    }

    // The events are static, so subscribers outlive a campaign unless nulled here; anything
    // subscribing must do so again after leaving a campaign or destroying the instance.
    private static void ClearEvents()
    {
        OnEnteringBuildSceneForCampaign    = null;

        OnPlayerInfoUpdated           = null;
        OnCampaignUniquesChanged      = null;
        OnBoardListUpdated            = null;
        OnStatNamesChange             = null;

        LocalPlayer.ClearEvents();
    }

    // Must cover the same message types as UnregisterFromBroadcast and the interface list on the
    // class.
    private void RegisterForBroadcast()
    {
        BackendSocketClient.RegisterForBroadcast<Api3UniqueRemoved>(this);
        BackendSocketClient.RegisterForBroadcast<Api3MemberRightsUpdated2>(this);
        BackendSocketClient.RegisterForBroadcast<Api3CampaignInviteAdded>(this);
        BackendSocketClient.RegisterForBroadcast<Api3CampaignInviteRemoved>(this);
        BackendSocketClient.RegisterForBroadcast<Api3CampaignMemberAdded>(this);
        BackendSocketClient.RegisterForBroadcast<Api3CampaignMemberRemoved>(this);
        BackendSocketClient.RegisterForBroadcast<Api3CampaignBoardUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api3CampaignBoardRemoved>(this);
        BackendSocketClient.RegisterForBroadcast<Api3CreatureStatNamesWereSet>(this);
        BackendSocketClient.RegisterForBroadcast<Api3LengthUnitsWereSet>(this);
        BackendSocketClient.RegisterForBroadcast<Api3CampaignUpgradedForEarlyAccess>(this);
        BackendSocketClient.RegisterForBroadcast<Api3CampaignDowngradedFromEarlyAccess>(this);
        BackendSocketClient.RegisterForBroadcast<Api4NewUniqueAdded>(this);
        BackendSocketClient.RegisterForBroadcast<Api5NewUniqueAdded>(this);
        BackendSocketClient.RegisterForBroadcast<Api4UniqueCreatureColorsUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api4UniqueCreatureNameUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api4UniqueCreatureLocationUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api4UniqueCreatureStatsUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api4UniqueCreatureHideStateUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api4UniqueCreatureTorchStateUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api4UniqueCreatureMoveStateUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api4UniqueCreatureMorphAssetsUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api4UniqueCreatureScalesUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api4UniqueCreatureEmoteOverridesUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api4UniqueCreatureActiveMorphUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api5UniqueCreatureOwnerAdded>(this);
        BackendSocketClient.RegisterForBroadcast<Api5UniqueCreatureOwnerRemoved>(this);
        BackendSocketClient.RegisterForBroadcast<Api5UniqueCreatureLinkUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api5BookmarkLinkUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api5BookmarkNameUpdated>(this);
        BackendSocketClient.RegisterForBroadcast<Api5BookmarkWasSet>(this);
        BackendSocketClient.RegisterForBroadcast<Api3BookmarkWasDeleted>(this);
        BackendSocketClient.RegisterForBroadcast<Api4CampaignAliasUpdated>(this);
    }

    private void UnregisterFromBroadcast()
    {
        BackendSocketClient.UnregisterFromBroadcast<Api3UniqueRemoved>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api3MemberRightsUpdated2>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api3CampaignInviteAdded>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api3CampaignInviteRemoved>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api3CampaignMemberAdded>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api3CampaignMemberRemoved>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api3CampaignBoardUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api3CampaignBoardRemoved>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api3CreatureStatNamesWereSet>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api3LengthUnitsWereSet>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api3CampaignUpgradedForEarlyAccess>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api3CampaignDowngradedFromEarlyAccess>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4NewUniqueAdded>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api5NewUniqueAdded>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4UniqueCreatureColorsUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4UniqueCreatureNameUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4UniqueCreatureLocationUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4UniqueCreatureStatsUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4UniqueCreatureHideStateUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4UniqueCreatureTorchStateUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4UniqueCreatureMoveStateUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4UniqueCreatureMorphAssetsUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4UniqueCreatureScalesUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4UniqueCreatureEmoteOverridesUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4UniqueCreatureActiveMorphUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api5UniqueCreatureOwnerAdded>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api5UniqueCreatureOwnerRemoved>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api5UniqueCreatureLinkUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api5BookmarkLinkUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api5BookmarkNameUpdated>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api5BookmarkWasSet>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api3BookmarkWasDeleted>(this);
        BackendSocketClient.UnregisterFromBroadcast<Api4CampaignAliasUpdated>(this);
    }

    // Runs only when leaving from a campaign state; OutsideCampaign.Begin then calls
    // OnSwitchInternals(null) to clear Info, players and rights.
    private static void LeaveCampaignInternals()
    {
        ClearAwaiting();
        
        ResetStatNames();
        UniqueCreaturesInfo.Clear();
        Markers.Clear();

        ClearEvents();
    }

    // Shared by joining, switching and leaving: it replaces Info, drops every cached list for the
    // old campaign, rebuilds local rights and starts a member fetch.
    private static void OnSwitchInternals(CampaignInfo info)
    {
        Info = info;
        // Seeded from the campaign info so a default exists before FetchBoardInfoFromServer
        // returns; it becomes default when info is null.
        MostRecentDefaultBoardId = info?.DefaultBoardId ?? default;

        // Pending await callbacks belong to the old campaign and are dropped, not run.
        ClearAwaiting();
        PlayersInfo.Clear();
        UniqueCreaturesInfo.Clear();
        Markers.Clear();

        BackendSocketClient.SetCampaignSubscription(Id, false);

        if(info == null)
        {
            LocalPlayer.SetRights(default, false);
        }
        else
        {
            // Starting rights come from the campaign info: owner status from whether OwnerIds
            // contains the local id, CanPlay fixed to true; ApplyRights later replaces them with
            // backend values.
            PlayerRights rights = new PlayerRights(
                info.OwnerIds.Contains(LocalPlayer.Id),
                info.CanGm,
                info.CanInvite,
                true,
                info.CanPromote
            );
            // Seeding the local player here is what lets GetLocalPlayerRights and CanLocalPlayerGm
            // answer before the member list arrives.
            PlayersInfo[LocalPlayer.Id] = new PlayerInfo(PhotonNetwork.player.NickName, rights);
            LocalPlayer.SetRights(rights, true); // The overall starting rights, will need to fetch the full list of players eventually
            
            FetchPlayerInfoFromBackend();
        }

        // Fires on both join and leave, so listeners see both the emptied and the reseeded player
        // list.
        OnPlayerInfoUpdated?.Invoke();
    }
    
    // Player retries run in both campaign states, unlike the creature, marker and settings retries
    // that only InCampaignInBuildScene polls.
    private static void InCampaignUpdateCommon()
    {
        if(_nextPlayerFetchTime > 0 && Time.time > _nextPlayerFetchTime)
        {
            FetchPlayerInfoFromBackend();
        }
    }

    // Asking to join the campaign already in Info does nothing, so the destination of such a
    // repeat request is not applied.
    public static void RequestJoinCampaign(CampaignInfo info, CampaignMarker destination = default)
    {
        if(info.CampaignId != Id)
            Instance.Msg<SwitchCampaign>(new SwitchCampaign(info, destination));
    }

    // Sends SwitchCampaign built with its parameterless constructor, whose null Info every state
    // treats as leaving.
    public static void RequestLeaveCampaign()
    {
        Instance.Msg<SwitchCampaign>();
    }

    public static event Action<CampaignGuid> OnEnteringBuildSceneForCampaign;
    // InstanceOrNull makes scene notifications a no-op when no manager exists yet.
    public static void OnJoinedBuilderScene() =>
        InstanceOrNull?.Msg<JoinedBuilderScene>();

    public static void OnLeftBuilderScene() =>
        InstanceOrNull?.Msg<LeftBuilderScene>();

    // BOARDS
    private static PhotonPlayer GetAnyPhotonPlayerThePlayerControls(PlayerGuid playerGuid)
    {
        // EXAMPLE: to find the photon player you can use this function BoardSessionManager.PlayersClientsGuids and BoardSessionManager.ClientGuidToPhotonPlayer together
        // Note that different client id's seem to be reused, so in some cases e.g. connecting and disconnecting players this may be odd.

        if(BoardSessionManager.PlayersClientsGuids.TryGetValue(playerGuid, out List<ClientGuid> clientIds))
        {
            // Returns the first client id of that player that has a Photon player, following
            // BoardSessionManager's list order; null when the player has no mapped clients.
            for(int i = clientIds.Count, k = 0; k < i; k++)
            {
                if(BoardSessionManager.ClientGuidToPhotonPlayer.TryGetValue(clientIds[k], out PhotonPlayer player))
                {
                    return player;
                }
            }
        }

        return null;
    }

    // Online means at least one client guid is listed for the player; an empty list counts as
    // offline.
    public static bool IsPlayerOnline(PlayerGuid playerGuid)
    {
        if(BoardSessionManager.PlayersClientsGuids.TryGetValue(playerGuid, out var players))
            return players.Count > 0;

        return false;
    }

    // Falls back to "<unknown>" both for players missing from PlayersInfo and for entries whose
    // name is null.
    public static string GetPlayerName(PlayerGuid playerGuid)
    {
        if(!PlayersInfo.TryGetValue(playerGuid, out PlayerInfo info))
        {
            return "<unknown>";
        }

        return info.Name ?? "<unknown>";
    }

    // True as soon as any of the player's clients is in GameMaster mode; false when the player has
    // no listed clients.
    public static bool AreAnyOfPlayersClientsInGmMode(PlayerGuid playerGuid)
    {
        if(BoardSessionManager.PlayersClientsGuids.TryGetValue(playerGuid, out var clientGuids))
        {
            for(int i = clientGuids.Count, k = 0; k < i; k++)
            {
                if(BoardSessionManager.ClientsModes.TryGetValue(clientGuids[k], out ClientMode mode) && mode == ClientMode.GameMaster)
                {
                    // Note that this is assuming there is only one Gm - the first one we find is the side-kick GM
                    return true;
                }
            }
        }

        return false;
    }

    // Fire-and-forget: neither success nor failure changes local state.
    private static void UpdateLastPlayed()
    {
        int retries = 3;
        // The last lambda is called on each web error and answers whether to retry; starting at 3
        // with decrement-then-test, it returns true for 2, 1 and 0, then false, so at most three
        // retries.
        GarteTro.Api3.CampaignUpdateLastPlayed(Id.Value, BackendManager.SessionId, resp => {
            if(resp.Success)
                return;

            // Dont really need to do anything if this fails
        }, e => {
            // Dont really need to do anything if this fails
        }, we => {
            retries--;
            return retries >= 0;
        }, 15);
    }
    
    // Sends the inventory JSON for the current campaign; failures are ignored and the local copy
    // is left as is.
    public static void SyncInventory(string json)
    {
        int retries = 3;
        GarteTro.Api3.CampaignSetInventory(Id.Value, json, BackendManager.SessionId, resp => {
            if(resp.ResCode == 0)
                return;

            // Dont really need to do anything if this fails
        }, e => {
            // Dont really need to do anything if this fails
        }, we => {
            retries--;
            return retries >= 0;
        }, 15);
    }
    
    // onSuccess is called without a null check and receives the backend inventory string;
    // onFailure covers both a non-zero ResCode and a request error.
    public void PullInventory(Action<string> onSuccess, Action onFailure)
    {
        int retries = 3;
        GarteTro.Api3.CampaignGetInventory(Id.Value, BackendManager.SessionId, resp => {
            if(resp.ResCode == 0)
            {
                onSuccess(resp.Inventory);
                return;
            }

            onFailure?.Invoke();
        }, e => {
            onFailure?.Invoke();
        }, we => {
            retries--;
            return retries >= 0;
        }, 15);
    }

    // Throws when the local player is not in PlayersInfo, which is the case outside a campaign
    // because OnSwitchInternals(null) clears the dictionary.
    public PlayerRights GetLocalPlayerRights()
    {
        if(!PlayersInfo.TryGetValue(LocalPlayer.Id, out PlayerInfo info))
            throw new Exception("Right should have been set up for local player by this point");

        return info.Rights;
    }

    public static bool CanLocalPlayerGm() => CanPlayerGm(LocalPlayer.Id);
    // Players missing from PlayersInfo count as unable to GM.
    public static bool CanPlayerGm(PlayerGuid playerGuid)
    {
        return PlayersInfo.TryGetValue(playerGuid, out PlayerInfo info) && info.Rights.CanGm;
    }

    // Upserts each listed member with backend rights and alias; players already cached but absent
    // from the list are kept.
    private static void ApplyRights(List<Api3CampaignMember> members)
    {
        PlayerRights localPlayerRights = default;
        bool         localPlayerDetected    = false;

        foreach(var member in members)
        {
            PlayerGuid   playerGuid         = new PlayerGuid(member.UserGuid);
            PlayerRights rights             = new PlayerRights(member.IsOwner, member.CanGm, member.CanInvite, member.CanPlay, member.CanPromote);
            string       inGameName = member.Alias;

            // Overwrites any earlier entry, including the seed from OnSwitchInternals, so the
            // alias replaces the Photon nickname for the local player.
            PlayersInfo[playerGuid] = new PlayerInfo(inGameName, rights);

            if(LocalPlayer.Id == playerGuid)
            {
                localPlayerRights   = rights;
                localPlayerDetected = true;
            }
        }

        // Local rights are pushed once after the loop rather than per member, and only if the list
        // contained the local player.
        if(localPlayerDetected)
        {
            LocalPlayer.SetRights(localPlayerRights, true);
        }

        // Rights changes can change which client is the principal GM, so the board session
        // recomputes it while a board is loaded.
        if(BoardSessionManager.InBoard)
        {
            BoardSessionManager.UpdateIfOurClientIsPrincipleGm();
        }

        OnPlayerInfoUpdated?.Invoke();
    }

    // Same upsert as the list version, for a single member announced by broadcast.
    private static void ApplyRights(Api3CampaignMemberAdded member)
    {
        PlayerGuid   playerGuid     = new PlayerGuid(member.UserId);
        // The broadcast carries no CanPlay flag, so new members are recorded as able to play.
        PlayerRights rights         = new PlayerRights(member.IsOwner, member.CanGm, member.CanInvite, true, member.CanPromote);
        string       inGameName =   member.Alias;

        PlayersInfo[playerGuid] = new PlayerInfo(inGameName, rights);

        if(LocalPlayer.Id == playerGuid)
        {
            LocalPlayer.SetRights(rights, true);
        }
        
        Debug.Log("Adding "+ inGameName);

        if(BoardSessionManager.InBoard)
        {
            BoardSessionManager.UpdateIfOurClientIsPrincipleGm();
        }

        OnPlayerInfoUpdated?.Invoke();
    }

    // Only updates players already cached; an unknown user's rights change still updates local
    // rights if it is the local player, but adds no entry.
    private static void ApplyRights(Api3MemberRightsUpdated2 newRights)
    {
        PlayerGuid   playerGuid = new PlayerGuid(newRights.UserId);
        PlayerRights both       = new PlayerRights(newRights.IsOwner, newRights.CanGm, newRights.CanInvite, newRights.CanPlay, newRights.CanPromote);

        // UpdateRights mutates the stored PlayerInfo rather than replacing the dictionary entry.
        if(PlayersInfo.TryGetValue(playerGuid, out PlayerInfo info))
        {
            info.UpdateRights(both);
        }

        // For the local player the three-argument SetRights is used, and the principal-GM
        // recompute is not reached in that branch.
        if(LocalPlayer.Id == playerGuid)
        {
            LocalPlayer.SetRights(both, true, true);
        }
        else if(BoardSessionManager.InBoard)
        {
            BoardSessionManager.UpdateIfOurClientIsPrincipleGm();
        }

        OnPlayerInfoUpdated?.Invoke();
    }

    public static event Action OnPlayerInfoUpdated;
    // -1 means no retry pending; a failed member list sets it to Time.time + 5.
    private static float         _nextPlayerFetchTime = -1;

    // Member list refresh; the result goes through ApplyRights, and the timer is cleared first so
    // only a fresh failure reschedules it.
    private static void FetchPlayerInfoFromBackend()
    {
        // Captured so a reply arriving after a campaign switch is discarded instead of filling
        // PlayersInfo with another campaign's members.
        var campaignId = Id;
        _nextPlayerFetchTime = -1;

        int retries = 3;

        GarteTro.Api3.CampaignListMembers(campaignId.Value, BackendManager.SessionId, response => {
            if(Id != campaignId)
                return;
            if(response.Success)
            {
                ApplyRights(response.Members);
            }
            else
            {
                Debug.LogWarning("FetchMembers failed");
                _nextPlayerFetchTime = Time.time + TIME_BETWEEN_PLAYER_FETCH_ATTEMPTS;
            }
        }, e => {
        }, we => {
            retries--;
            return retries >= 0;
        }, 15);
    }

    // Does nothing, with no callback, when the local player cannot GM; IsOwner is not part of the
    // request, only the four other flags.
    public static void PushPlayerRightsToBackend(PlayerGuid memberGuid, PlayerRights rights, Action onSuccess = null, Action<RightsFailureReason> onFailure = null)
    {
        if(!LocalPlayer.Rights.CanGm)
        {
            return;
        }

        int retries = 3;

        GarteTro.Api3.CampaignUpdateMemberRights(Id.Value, rights.CanGm, rights.CanInvite, rights.CanPlay, rights.CanPromote, BackendManager.SessionId, memberGuid.Value, response => {
            if(response.ResCode == 0)
            {
                onSuccess?.Invoke();
            }
            else
            {
                // Backend codes 1 and 2 map to named reasons; any other code is passed through as
                // an unnamed enum value.
                onFailure?.Invoke((RightsFailureReason) response.ResCode);
            }
        }, e => {
            onFailure?.Invoke(RightsFailureReason.BackendFailure);
        }, we => {
            retries--;
            return retries >= 0;
        }, 15);
    }

    // Expressed as an all-false rights update, so the player stays a member with no rights.
    public void BanPlayer(PlayerGuid playerGuid)
    {
        PushPlayerRightsToBackend(playerGuid, new PlayerRights(false, false, false, false, false));
    }

    // On success the player is dropped from PlayersInfo but OnPlayerInfoUpdated is not raised on
    // this path; the Api3CampaignMemberRemoved handler removes and raises it.
    public static void RemovePlayer(PlayerGuid playerId)
    {
        int retries = 3;

        GarteTro.Api3.CampaignRemoveMember(Id.Value, BackendManager.SessionId, playerId.Value, response => {
            if(response.ResCode == 0)
            {
                SystemMessage.DisplayInfoText("Player removed from campaign", 4);
                PlayersInfo.Remove(playerId);
            }
            else
            {
                SystemMessage.SendSystemMessage("Remove Player Failed", "Could not remove the player. Do you have permission to do that?", "OK");
            }
        }, e => {
            SystemMessage.SendSystemMessage("Remove Player Failed", "Could not remove the player due to error on backend", "OK");
        }, we => {
            retries--;
            return retries >= 0;
        }, 15);
    }

    public void OnBroadcastMessage(Api3CampaignMemberAdded member)
    {
        Log("OnBroadcastMessage Api3CampaignMemberAdded");

        ApplyRights(member);
    }

    // Removal of the local player while in the build scene sends the client back to the login
    // scene; in other states only the cache entry goes.
    public void OnBroadcastMessage(Api3CampaignMemberRemoved member)
    {
        Log("OnBroadcastMessage Api3CampaignMemberRemoved");

        NGuid userGuid = member.UserId;
        var playerId = new PlayerGuid(userGuid);
        PlayersInfo.Remove(playerId);
        
        if(CurrentState.Is<InCampaignInBuildScene>() && LocalPlayer.Id.Value == userGuid)
        {
            const string title = "Left Campaign";
            const string text = "You are no longer a member of this campaign";
            GameMaster.ReturnToLoginScene(title, text);
        }

        OnPlayerInfoUpdated?.Invoke();
    }

    // Broadcast rights changes use the same path as other rights updates.
    public void OnBroadcastMessage(Api3MemberRightsUpdated2 rights) => ApplyRights(rights);

    // BOARD SUMMARIES

    public static string TryMakeAnUnusedBoardName()
    {
        // Appends increasing numbers until no cached board has that name; with "Unknown Realm 1"
        // and "Unknown Realm 2" present it returns "Unknown Realm 3". It only checks
        // MostRecentBoardList, so it is as current as the last fetch or broadcast.
        const string baseName = "Unknown Realm ";
        int          number   = 1;
        string       result;

        do
        {
            result = baseName + number;
            number++;
        } while(MostRecentBoardList.FindIndex(info => info.BoardName == result) >= 0);

        return result;
    }

    // tpRef is passed back untouched to onSuccess and onFailure so callers can match replies to
    // requests. A success also sends BoardSummaries to the state machine and raises
    // OnBoardListUpdated.
    public static void FetchBoardInfoFromServer(uint                       tpRef = 0,
                                                bool                       forLoad = false,
                                                Action<uint, BoardInfo[]>  onSuccess = null,
                                                Action<uint>               onFailure = null
    )
    {
        if(!HasInstance || Info == null)
        {
            Instance.Msg<BoardSummariesFetchFailed>();
            onFailure?.Invoke(tpRef);
            return;
        }

        // The campaign id is captured so a reply for a campaign already left is ignored; in that
        // case neither callback nor message is sent.
        var       campaignId = Info.CampaignId;
        int retries = 3;
        GarteTro.Api3.CampaignBoardsSummaries(Id.Value, BackendManager.SessionId, response => {
            if(response.Success)
            {
                if(HasInstance && Id == campaignId)
                {
                    List<Api3BoardSummary> boards = response.Boards;
                    var                    count  = boards.Count;
                    BoardInfo[]            infos  = new BoardInfo[count];

                    for(int i = 0; i < count; i++)
                    {
                        Api3BoardSummary board = boards[i];
                        infos[i] = new BoardInfo(new BoardGuid(board.BoardGuid), Id, board.Alias, board.Description, board.Version);
                    }

                    // Boards are ordered by name using String.Compare; onSuccess receives this
                    // sorted array.
                    Array.Sort(infos, (x, y) => String.Compare(x.BoardName, y.BoardName));

                    MostRecentBoardList.Clear();
                    MostRecentBoardList.AddRange(infos);

                    MostRecentDefaultBoardId = new BoardGuid(response.DefaultBoardId);

                    // A default board id that is not in the returned list is reset to default, so
                    // listeners never see a default pointing at a missing board.
                    if(MostRecentBoardList.FindIndex(x => x.Id == MostRecentDefaultBoardId) == -1)
                    {
                        MostRecentDefaultBoardId = default;
                    }

                    // The message goes to the current state first (only InCampaignInBuildScene
                    // acts on it), then to event listeners.
                    var summaries = new BoardSummaries {Boards = MostRecentBoardList, DefaultBoard = MostRecentDefaultBoardId, ForLoad = forLoad};
                    Instance.Msg(summaries);
                    OnBoardListUpdated?.Invoke(summaries);

                    onSuccess?.Invoke(tpRef, infos);
                    return;
                }
            }
            else
            {
                Instance.Msg<BoardSummariesFetchFailed>();
                onFailure?.Invoke(tpRef);
            }
        }, e => {
            Instance.Msg<BoardSummariesFetchFailed>();
            onFailure?.Invoke(tpRef);
        }, we => {
            retries--;
            return retries >= 0;
        }, 15);
        
    }

    // Marks the board deleted on the backend and, on ResCode 0, removes it from the cached list
    // and clears the default if it was that board.
    private static void DeleteCampaignBoard(BoardGuid boardId)
    {
        if(!CanLocalPlayerGm())
        {
            SystemMessage.SendSystemMessage("Error", "You do not have permissions to delete this board", "OK");
        }

        // Captured campaign id; replies arriving after a switch or after the instance is gone are
        // ignored.
        var maker = Id;
        int retries = 3;
        GarteTro.Api3.BoardMarkDeleted(boardId.Value, maker.Value, BackendManager.SessionId, resp => {
            if(!HasInstance || Id != maker)
                return;

            switch(resp.ResCode)
            {
                case 0:
                    SystemMessage.DisplayInfoText("Board deleted", 2.5f);

                    MostRecentBoardList.RemoveAll(x => x.Id == boardId);

                    if(MostRecentDefaultBoardId == boardId)
                    {
                        MostRecentDefaultBoardId = default;
                    }

                    // ForLoad stays false here, so the build-scene state does not load a board
                    // from this refresh.
                    OnBoardListUpdated?.Invoke(new BoardSummaries {Boards = MostRecentBoardList, DefaultBoard = MostRecentDefaultBoardId});
                    break;
                case 1:
                    WebLink.OnFailure("You do not have permissions to delete this board");
                    break;
                default:
                    WebLink.OnFailure("Could not delete board. Unknown failure " + resp.ResCode);
                    break;
            }
        }, e => {
            WebLink.OnFailure("Could not delete board. Backend failure");
        }, we => {
            retries--;
            return retries >= 0;
        }, 15);
    }

    // Upserts the board into the cached list with version fixed at 1; a new board is appended at
    // the end, so the list is not re-sorted by name until the next full fetch.
    public void OnBroadcastMessage(Api3CampaignBoardUpdated board)
    {
        Log("OnBroadcastMessage Api3CampaignBoardUpdated");

        var  boardId    = new BoardGuid(board.BoardId);
        var boardInfo  = new BoardInfo(boardId, Id, board.Alias, board.Description, 1);
        int boardIndex = MostRecentBoardList.FindIndex(x => x.Id == boardId);

        if(boardIndex == -1)
        {
            MostRecentBoardList.Add(boardInfo);
        }
        else
        {
            MostRecentBoardList[boardIndex] = boardInfo;
        }
        
        OnBoardListUpdated?.Invoke(new BoardSummaries {Boards = MostRecentBoardList, DefaultBoard = MostRecentDefaultBoardId});
    }

    // If the removed board is the one loaded, the client leaves it before the list is updated and
    // listeners are told.
    public void OnBroadcastMessage(Api3CampaignBoardRemoved board)
    {
        Log("OnBroadcastMessage Api3CampaignBoardRemoved");

        var boardId = new BoardGuid(board.BoardId);

        // The the active board was he removed board, then log off, idk what else we can do.
        if(BoardSessionManager.InBoard && BoardSessionManager.CurrentBoardInfo.Id == boardId)
        {
            BoardSessionManager.RequestToLeaveBoard(false, null);
            SystemMessage.SendSystemMessage("Board Deleted", "The board your were just in was deleted", "OK");
        }

        // Remove the board from the list
        MostRecentBoardList.RemoveAll(x => x.Id == boardId);
        
        OnBoardListUpdated?.Invoke(new BoardSummaries {Boards = MostRecentBoardList, DefaultBoard = MostRecentDefaultBoardId});
    }
    
    public static event Action<BoardSummaries> OnBoardListUpdated;

    // CREATURES

    public static void AwaitUniqueCreatures(Action successCallback)
    {
        // Runs the callback at once if this visit's fetch has succeeded, otherwise queues it for
        // FetchUniqueCreatures; queued callbacks are dropped by ClearAwaiting on a campaign
        // switch.
        if(_haveFetchedUniqueCreatures)
        {
            successCallback();
        }
        else
        {
            _onUniqueCreaturesFetched.Add(successCallback);
        }
    }

    public static event Action OnCampaignUniquesChanged;

    // -1 means no retry pending; set to Time.time + 2 on failure and polled by
    // InCampaignInBuildScene.Update.
    private static float _nextUniqueCreatureFetchTime = -1;

    // Replaces the whole creature list on success, sorts it, notifies listeners and then runs
    // queued await callbacks; on failure it only schedules a retry.
    private static void FetchUniqueCreatures()
    {
        _nextUniqueCreatureFetchTime = -1;

        // No retry predicate is passed; retrying is handled by the timer instead.
        GarteTro.Api5.ListUniqueCreatures(resp => {
            if(resp.ResCode == 0)
            {
                UniqueCreaturesInfo.Clear();
                UniqueCreatureInfo.AppendUniqueCreatures(resp.Creatures,UniqueCreaturesInfo);
                SortUniqueCreatures();
                OnCampaignUniquesChanged?.Invoke();

                // The flag is set before callbacks run, so a callback that calls
                // AwaitUniqueCreatures again is invoked directly rather than queued.
                _haveFetchedUniqueCreatures = true;

                // Iterates the raw buffer up to its count, which avoids touching the unused tail
                // of the BList buffer.
                var    callbacks = _onUniqueCreaturesFetched.GetBufferUnsafe(out var callbacksCount);
                for(int i = 0; i < callbacksCount; i++)
                {
                    callbacks[i]();
                }
            }
            else
            {
                _nextUniqueCreatureFetchTime = Time.time + TIME_BETWEEN_CREATURE_FETCH_ATTEMPTS;
            }
        },
        e => {
            _nextUniqueCreatureFetchTime = Time.time + TIME_BETWEEN_CREATURE_FETCH_ATTEMPTS;
        }, null, 15);
    }

    // Matches on Data.UniqueId, the same key used by every creature broadcast handler.
    private static bool HaveUniqueCreature(NGuid uniqueId) => UniqueCreaturesInfo.Exists(x => x.Data.UniqueId.Value == uniqueId);

    private static int IndexOfUniqueCreature(NGuid uniqueId) => UniqueCreaturesInfo.FindIndex(x => x.Data.UniqueId.Value == uniqueId);

    // Creatures with an alias sort before those without; two aliased creatures compare by alias,
    // two unaliased ones by CreatureId value. For aliases "Bob" and null, Bob comes first.
    private static int CompareUnique(UniqueCreatureInfo a, UniqueCreatureInfo b)
    {
        return a.Data.Alias == null ? (b.Data.Alias == null ? a.Data.CreatureId.Value.CompareTo(b.Data.CreatureId.Value) : 1) : (b.Data.Alias == null ? -1 : a.Data.Alias.CompareTo(b.Data.Alias));
    }

    private static void SortUniqueCreatures()
    {
        UniqueCreaturesInfo.Sort(CompareUnique);
    }

    // Linear search; info is null and the result false when the creature is not cached.
    public static bool TryGetUniqueCreatureInfo(UniqueCreatureGuid creatureId, out UniqueCreatureInfo info)
    {
        var creatureIndex = IndexOfUniqueCreature(creatureId.Value);

        if(creatureIndex > -1)
        {
            info = UniqueCreaturesInfo[creatureIndex];
            return true;
        }

        info = null;
        return false;
    }
    
    // Ignores a creature that is already cached, so a repeated broadcast does not add a duplicate;
    // the debug logs print the id list before and after.
    public void OnBroadcastMessage(Api4NewUniqueAdded msg)
    {
        Debug.Log("We had: " + BounceMisc.Join(", ",UniqueCreaturesInfo, x => x.Data.UniqueId));
        NGuid uniqueId = msg.Creature.CreatureId;
        if(!HaveUniqueCreature(uniqueId))
        {
            Debug.Log("Adding: " + uniqueId);
            UniqueCreaturesInfo.Add(UniqueCreatureInfo.ToUniqueCreatureInfo(msg.Creature));
            SortUniqueCreatures();
            OnCampaignUniquesChanged?.Invoke();
        }
        Debug.Log("Now we have: " + BounceMisc.Join(", ",UniqueCreaturesInfo, x => x.Data.UniqueId));
    }
    
    // Same handling as the Api4 variant, for the Api5 message form.
    public void OnBroadcastMessage(Api5NewUniqueAdded msg)
    {
        Debug.Log("We had: " + BounceMisc.Join(", ",UniqueCreaturesInfo, x => x.Data.UniqueId));
        NGuid uniqueId = msg.Creature.CreatureId;
        if(!HaveUniqueCreature(uniqueId))
        {
            Debug.Log("Adding: " + uniqueId);
            UniqueCreaturesInfo.Add(UniqueCreatureInfo.ToUniqueCreatureInfo(msg.Creature));
            SortUniqueCreatures();
            OnCampaignUniquesChanged?.Invoke();
        }
        Debug.Log("Now we have: " + BounceMisc.Join(", ",UniqueCreaturesInfo, x => x.Data.UniqueId));
    }

    // Re-sorts after the update, since CompareUnique orders by alias; broadcasts for creatures not
    // cached are ignored.
    public void OnBroadcastMessage(Api4UniqueCreatureNameUpdated creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);
        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            SortUniqueCreatures();
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    // Colour, location, stats, hide, torch, move, morph, scale and emote updates patch the cached
    // entry in place without re-sorting.
    public void OnBroadcastMessage(Api4UniqueCreatureColorsUpdated creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);

        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    public void OnBroadcastMessage(Api4UniqueCreatureLocationUpdated creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);
        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    public void OnBroadcastMessage(Api4UniqueCreatureStatsUpdated creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);

        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    public void OnBroadcastMessage(Api4UniqueCreatureHideStateUpdated creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);

        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    public void OnBroadcastMessage(Api4UniqueCreatureTorchStateUpdated creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);

        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    public void OnBroadcastMessage(Api4UniqueCreatureMoveStateUpdated creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);

        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    public void OnBroadcastMessage(Api4UniqueCreatureMorphAssetsUpdated creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);
        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    public void OnBroadcastMessage(Api4UniqueCreatureScalesUpdated creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);

        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    public void OnBroadcastMessage(Api4UniqueCreatureEmoteOverridesUpdated creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);

        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    public void OnBroadcastMessage(Api4UniqueCreatureActiveMorphUpdated creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);

        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    // Re-sorted after a link update, like a name update.
    public void OnBroadcastMessage(Api5UniqueCreatureLinkUpdated creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);

        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            SortUniqueCreatures();
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    public void OnBroadcastMessage(Api5UniqueCreatureOwnerAdded creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);
        if(creatureIndex != -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    public void OnBroadcastMessage(Api5UniqueCreatureOwnerRemoved creature)
    {
        var creatureIndex = IndexOfUniqueCreature(creature.CreatureId);

        if(creatureIndex > -1)
        {
            UniqueCreaturesInfo[creatureIndex].Update(creature);
            OnCampaignUniquesChanged?.Invoke();
        }
    }

    // Removes every entry with that id and raises the change event even when nothing matched.
    public void OnBroadcastMessage(Api3UniqueRemoved creature)
    {
        Debug.Log("We had: " + BounceMisc.Join(", ",UniqueCreaturesInfo, x => x.Data.UniqueId));
        NGuid uniqueId = creature.CreatureId;
        Debug.Log("Removing: " + creature.CreatureId + "(" + uniqueId + ")");
        UniqueCreaturesInfo.RemoveAll(x => x.Data.UniqueId.Value == uniqueId);
        OnCampaignUniquesChanged?.Invoke();
        Debug.Log("Now we have: " + BounceMisc.Join(", ",UniqueCreaturesInfo, x => x.Data.UniqueId));
    }

    // Invites are only logged; no invite state is cached here.
    public void OnBroadcastMessage(Api3CampaignInviteAdded invite)
    {
        Log("OnBroadcastMessage Api3CampaignInviteAdded");
    }

    public void OnBroadcastMessage(Api3CampaignInviteRemoved invite)
    {
        Log("OnBroadcastMessage Api3CampaignInviteRemoved");
    }

    // Only the current campaign's Info is replaced, with version 1; the upgrade-or-downgrade event
    // fires for any campaign id.
    public void OnBroadcastMessage(Api3CampaignUpgradedForEarlyAccess msg)
    {
        if(Info != null && Info.CampaignId.Value == msg.CampaignId)
        {
            Info = Info.CloneWithNewVersion(1);
            OnCampaignInfoUpdated?.Invoke(Info);
        }
        
        OnCampaignUpgradeOrDowngrade?.Invoke();
    }

    // Mirror of the upgrade handler, setting version 0.
    public void OnBroadcastMessage(Api3CampaignDowngradedFromEarlyAccess msg)
    {
        if(Info != null && Info.CampaignId.Value == msg.CampaignId)
        {
            Info = Info.CloneWithNewVersion(0);
            OnCampaignInfoUpdated?.Invoke(Info);
        }
        
        OnCampaignUpgradeOrDowngrade?.Invoke();
    }

    // BOARD CHANGES BUILDER OR OTHER
    
    public void UserRenamed(PlayerGuid playerId, string newName)
    {
        // Renames only players already cached; unknown ids are ignored without raising the event.
        if(PlayersInfo.TryGetValue(playerId, out PlayerInfo info))
        {
            info.UpdateName(newName);
            OnPlayerInfoUpdated?.Invoke();
        }
    }

    // Info is not changed here; the Api4CampaignAliasUpdated handler replaces it when the backend
    // broadcasts the new alias. onFailure gets the ResCode, or -1 for a request error.
    public static void RenameCampaign(CampaignGuid campaignId, string newName, Action onSuccess, Action<int> onFailure)
    {
        int retries = 3;

        GarteTro.Api4.UpdateCampaignAlias(campaignId.Value, newName, resp => {
            if(resp.ResCode == 0)
            {
                onSuccess?.Invoke();
            }
            else
            {
                onFailure?.Invoke(resp.ResCode);
            }
        }, e => {
            onFailure?.Invoke(-1);
        }, we => {
            // Post-decrement makes the predicate return true for 3, 2, 1 and 0, then false, so
            // this call allows up to four retries.
            return retries-- >= 0;
        }, 15);
    }

    public static event Action<CampaignInfo> OnCampaignInfoUpdated;
    public static event Action            OnCampaignUpgradeOrDowngrade;

    public void OnBroadcastMessage(Api4CampaignAliasUpdated msg)
    {
        var campaignGuid = new CampaignGuid(msg.CampaignId);
        // Id is the default guid outside a campaign, so aliases for other campaigns are ignored.
        if(Id == campaignGuid)
        {
            Info = Info.CloneWithNewAlias(msg.NewAlias);
            OnCampaignInfoUpdated?.Invoke(Info);
        }
    }
    
    // SETTINGS

    public static void SetDefaultBoard(BoardGuid boardId)
    {
        // Captured campaign id guards against replies that arrive after a switch.
        var maker = Id;
        int retries = 3;

        GarteTro.Api3.CampaignSetDefaultBoard(boardId.Value, maker.Value, BackendManager.SessionId, response => {
            if(!HasInstance || Id != maker)
                return;

            if(response.ResCode == 0)
            {
                MostRecentDefaultBoardId = boardId;
            }
            else
            {
                Debug.Log("Couldnt set board as default: " + response.ResCode);
            }

            // Listeners are told on both outcomes; on failure they get the unchanged default.
            OnBoardListUpdated?.Invoke(new BoardSummaries {Boards = MostRecentBoardList, DefaultBoard = MostRecentDefaultBoardId});
        }, e => {
        }, we => {
            retries--;
            return retries >= 0;
        }, 15);
    }

    // BOOKMARKS
    private static readonly CampaignMarker.Comparer _markerComparer = new CampaignMarker.Comparer();

    // Sorts only the first count entries of the buffer so that stale slots past the count are left
    // out.
    private static void SortMarkers()
    {
        var buf = Markers.GetBufferUnsafe(out var count);
        Array.Sort(buf, 0 , count, _markerComparer);
    }

    // Same pattern as AwaitUniqueCreatures, using the marker flag and queue.
    public static void AwaitMarkers(Action successCallback)
    {
        if(_haveFetchedMarkers)
        {
            successCallback();
        }
        else
        {
            _onMarkersFetched.Add(successCallback);
        }
    }

    public static event Action OnCampaignMarkersChanged;

    // -1 means no retry pending; set to Time.time + 2 on failure.
    private static float _nextMarkersFetchTime = -1;
    
    // Replaces all markers on success, sorts them, notifies listeners and runs queued await
    // callbacks; failures only schedule a retry.
    private static void FetchMarkers()
    {
        _nextMarkersFetchTime = -1;

        GarteTro.Api5.BookmarkListCurrentCampaign(resp => {
            if(resp.ResCode == 0)
            {
                Markers.Clear();
                CampaignMarker.ConvertAndAppendToCollection(resp.Bookmarks,Markers);
                SortMarkers();
                OnCampaignMarkersChanged?.Invoke();

                // Set before the callbacks, so a callback awaiting markers again runs directly.
                _haveFetchedMarkers = true;

                var    callbacks = _onMarkersFetched.GetBufferUnsafe(out var callbacksCount);
                for(int i = 0; i < callbacksCount; i++)
                {
                    callbacks[i]();
                }
            }
            else
            {
                _nextMarkersFetchTime = Time.time + TIME_BETWEEN_MARKER_FETCH_ATTEMPTS;
            }
        },
        e => {
            _nextMarkersFetchTime = Time.time + TIME_BETWEEN_MARKER_FETCH_ATTEMPTS;
        }, null, 15);
    }

    // Markers are values replaced with a renamed clone; the list is not re-sorted after the
    // change.
    public void OnBroadcastMessage(Api5BookmarkNameUpdated msg)
    {
        var markerIndex = IndexOfMarker(msg.BookmarkId);
        
        if(markerIndex != -1)
        {
            Markers[markerIndex] = Markers[markerIndex].CloneWithNewName(msg.Name);
            OnCampaignMarkersChanged?.Invoke();
        }
    }

    public void OnBroadcastMessage(Api5BookmarkLinkUpdated msg)
    {
        var markerIndex = IndexOfMarker(msg.BookmarkId);
        if(markerIndex != -1)
        {
            Markers[markerIndex] = Markers[markerIndex].CloneWithNewLink(msg.Link);
            OnCampaignMarkersChanged?.Invoke();
        }
    }

    // Upserts a whole bookmark; a new one is appended at the end without sorting, so order matches
    // the comparer again only after the next full fetch.
    public void OnBroadcastMessage(Api5BookmarkWasSet msg)
    {
        var markerIndex = IndexOfMarker(msg.Bookmark.Id);
        var newMarker  = CampaignMarker.ToCampaignMarker(msg.Bookmark);

        if(markerIndex != -1)
        {
            Markers[markerIndex] = newMarker;
        }
        else
        {
            Markers.Add(newMarker);
        }
        
        OnCampaignMarkersChanged?.Invoke();
    }

    public void OnBroadcastMessage(Api3BookmarkWasDeleted msg)
    {
        var markerIndex = IndexOfMarker(msg.BookmarkId);

        if(markerIndex != -1)
        {
            // Shifts later entries down so the remaining order is kept.
            Markers.RemoveAtShifting(markerIndex);
            OnCampaignMarkersChanged?.Invoke();
        }
    }
    
    // Drops queued await callbacks without calling them.
    private static void ClearAwaiting()
    {
        _onUniqueCreaturesFetched.Clear();
        _onMarkersFetched.Clear();
    }

    // Linear scan over the buffer up to count; returns -1 when the id is not present.
    private static int IndexOfMarker(NGuid markerId)
    {
        var    buf = Markers.GetBufferUnsafe(out var count);
        for(int i  = 0; i < count; i++)
        {
            CampaignMarker campaignMarker = buf[i];
            if(campaignMarker.Id.Value == markerId)
                return i;
        }

        return -1;
    }

    // BOARD SESSION

    public static void NewBoard()
    {
        // Builder mode and any non-default tool are closed before the board changes.
        PreChangeBoardActions();
        BoardSessionManager.RequestMakeAndJoinNewBoard(false);
    }

    public static void LoadBoard(BoardInfo boardInfo)
    {
        PreChangeBoardActions();
        BoardSessionManager.RequestFetchAndLoadBoard(boardInfo, null);
    }

    // Leaves builder mode and returns to DefaultBoardTool so no tool keeps acting on the board
    // being left.
    private static void PreChangeBoardActions()
    {
        if(BoardBuilder.InBuilderMode)
        {
            BoardBuilder.State.Msg<BoardBuilder.Mode.Disable>();
        }

        if(BoardToolManager.HasInstance && !BoardToolManager.Instance.IsCurrentTool<DefaultBoardTool>())
        {
            BoardToolManager.Instance.SwitchToTool<DefaultBoardTool>(BoardToolManager.Type.Normal);
        }
    }

    public static void DeleteBoard(BoardInfo boardInfo)
    {
        // The delete runs only when the typed text matches, per the prompt's 'DELETE'; a mismatch
        // shows a message and keeps the board.
        SystemMessage.AskToConfirmDelete("Delete Board", "Are you sure you want to delete this board?\nType 'DELETE' below to confirm.", "OK", "DELETE", false, textMatches =>
        {
            if(textMatches)
            {
                DeleteCampaignBoard(boardInfo.Id);
            }
            else
            {
                SystemMessage.SendSystemMessage("Incorrect delete confirmation", "Board was not deleted", "OK");
            }
        },
        () =>
        {
            // Close label
        },
        "NO!", () =>
        {
            // Back to normal
        }, "");
    }

    // On ResCode 0 the first returned campaign is passed to onSuccess; an empty campaign list is
    // reported as a failure, and ResCode 1 and 2 map to fixed messages.
    public static void RedeemInvite(string inviteCode, Action<CampaignInfo> onSuccess, Action<string> onFailure)
    {
        int retries = 3;

        GarteTro.Api3.CampaignRedeemInvite2(inviteCode, BackendManager.SessionId, resp => {
            switch(resp.ResCode)
            {
                case 0:
                    if(resp.Campaign.Count == 0)
                    {
                        onFailure?.Invoke("Bug: Invite code redeem but campaign info was missing");
                        break;
                    }

                    onSuccess?.Invoke(new CampaignInfo(resp.Campaign[0]));
                    break;
                case 1:
                    onFailure?.Invoke("Session id invalid");
                    break;
                case 2:
                    onFailure?.Invoke("Invite code invalid");
                    break;
            }
        }, e => {
            onFailure?.Invoke(e.Message);
        }, we => {
            // Post-decrement allows up to four retries, the same as RenameCampaign.
            return retries-- >= 0;
        }, 15);
    }
    
    
    // Defaults fix the number of stat names at eight; _targetStatCount is derived from this array.
    private static readonly string[]  _statNameDefaults = new[] {"Stat 1", "Stat 2", "Stat 3", "Stat 4", "Stat 5", "Stat 6", "Stat 7", "Stat 8"};
    private static readonly int             _targetStatCount  = _statNameDefaults.Length;
    // A clone, so writing names never changes the defaults; the array reference itself never
    // changes, so callers holding StatNames see later updates.
    private static readonly string[]  _statNames        = (string[]) _statNameDefaults.Clone();
    public static string[] StatNames
    {
        get => _statNames;
        // Always yields exactly eight names: null restores all defaults, otherwise the first
        // min(8, length) come from value and the rest from defaults. For three names, slots 3 to 7
        // become "Stat 4" to "Stat 8", and extra names past eight are dropped.
        private set
        {
            if(value == null)
            {
                Array.Copy(_statNameDefaults, _statNames, _statNames.Length);
            }
            else
            {
                int i, valueLength = value.Length;
                for(i = 0; i < _targetStatCount && i < valueLength; i++)
                    _statNames[i] = value[i];
                
                for(; i < _targetStatCount; i++)
                    _statNames[i] = _statNameDefaults[i];
            }

            // Raised on every set, even when the names did not change.
            OnStatNamesChange?.Invoke(StatNames);
        }
    }
    
    // Single default unit of one per tile; the setter below only ever fills one slot.
    private static readonly DistanceUnit[] _distanceUnitsDefaults = new []{ new DistanceUnit("Tiles",1),  };
    private static DistanceUnit[] _distanceUnits = (DistanceUnit[]) _distanceUnitsDefaults.Clone();
    public static DistanceUnit[] DistanceUnits
    {
        get => _distanceUnits;
        // A null value swaps in a fresh clone of the defaults, while any other value is written
        // into slot 0 of the current array; with three units only the first is kept, and an empty
        // array restores the default unit.
        private set
        {
            if(value == null)
            {
                _distanceUnits = (DistanceUnit[]) _distanceUnitsDefaults.Clone();
            }
            else
            {
                int i, valueLength = value.Length;
                for(i = 0; i < 1 && i < valueLength; i++)
                    _distanceUnits[i] = value[i] ;
                
                for(; i < 1; i++)
                    _distanceUnits[i] = _distanceUnitsDefaults[i];
            }

            OnDistanceUnitsChanged?.Invoke(DistanceUnits);
        }
    }

    // -1 means no retry pending; set to Time.time + 5 when the settings request errors.
    private static float _nextSettingsFetchTime = -1;
    public const  float  TIME_BETWEEN_SETTINGS_FETCH_ATTEMPTS = 5f;

    public static event Action<string[]> OnStatNamesChange;
    public static event Action<DistanceUnit[]> OnDistanceUnitsChanged;


    // Applies snap-to-grid default, stat names and distance units from one settings reply; the
    // setters raise their change events.
    private static void FetchCampaignSettings()
    {
        _nextSettingsFetchTime = -1;

        GarteTro.Api3.CampaignSettingsGet2(resp => {
            if(resp.ResCode == 0)
            {
                _snapToGridDefault = resp.SnapToGridDefault;
                StatNames = resp.StatNames;
                DistanceUnits = DistanceUnit.UnitsFromArrays(resp.LengthUnitNames, resp.LengthUnitSizes);
            }
        }, e => {
            _nextSettingsFetchTime = Time.time + TIME_BETWEEN_SETTINGS_FETCH_ATTEMPTS;
        }, null, 15);
    }

    // Compares only the first min(current, new) names, so a list whose prefix matches is treated
    // as unchanged. Local StatNames are not updated here; the Api3CreatureStatNamesWereSet
    // broadcast does that.
    public static void SetCreatureStatNames(string[] statNames)
    {
        bool                          changed = false;
        
        for(int i = math.min(_statNames.Length, statNames.Length), k = 0; k < i; k++)
        {
            if(_statNames[k] != statNames[k])
            {
                changed = true;
                break;
            }
        }

        // The non-short-circuit & still evaluates both sides; the request is sent only when an
        // instance exists and a name differs.
        if(HasInstance & changed)
        {
            int retries = 3;

            GarteTro.Api3.CreatureStatNamesSet(statNames, resp => {
                if(resp.ResCode != 0)
                {
                    Debug.LogWarning("stat names set failed with rescode=" + resp.ResCode);
                }
            }, e => {
                Debug.LogWarning("stat names set failed");
            }, we => {
                retries--;
                // Decrement-then-test with > 0 returns true for 2 and 1, then false at 0, so at
                // most two retries.
                return retries > 0;
            }, 15);
        }
    }
    
    // Unlike stat names, this applies the new units locally at once and restores the old ones if
    // the backend rejects the request or it errors.
    public static void SetDistanceUnits(DistanceUnit[] units)
    {
        bool                          changed = false;
        
        // Only the overlapping prefix is compared, by name and NumberPerTile.
        for(int i = math.min(_distanceUnits.Length, units.Length), k = 0; k < i; k++)
        {
            if(_distanceUnits[k].Name != units[k].Name || _distanceUnits[k].NumberPerTile != units[k].NumberPerTile)
            {
                changed = true;
                break;
            }
        }

        if(HasInstance & changed)
        {
            // The backend takes names and sizes as parallel arrays, so every unit is split into
            // both.
            string[]          unitNames = new string[units.Length];
            float[] unitSizes = new float[units.Length];

            for(int i = 0; i < units.Length; i++)
            {
                unitNames[i] = units[i].Name;
                unitSizes[i] = units[i].NumberPerTile;
            }

            int          retries  = 3;
            // Cloned because the setter writes into the current array in place; without the copy,
            // oldUnits would share that array and the rollback would restore the new value.
            DistanceUnit[] oldUnits = (DistanceUnit[]) DistanceUnits.Clone();
            DistanceUnits = units;

            
            GarteTro.Api3.LengthUnitsSet(unitNames, unitSizes, resp => {
                if(resp.ResCode != 0)
                {
                    Debug.LogWarning("distance units set failed with rescode=" + resp.ResCode);
                    DistanceUnits = oldUnits;
                }
            }, e => {
                Debug.LogWarning("distance units set failed");
                DistanceUnits = oldUnits;
            }, we => {
                retries--;
                return retries > 0;
            }, 15);
        }
    }
    
    public void OnBroadcastMessage(Api3CreatureStatNamesWereSet msg)
    {
        Log("OnBroadcastMessage CreatureStatNamesWereSet");
        StatNames = msg.StatNames;
    }

    // Rebuilds units from the parallel name and size arrays; the setter keeps only the first one.
    public void OnBroadcastMessage(Api3LengthUnitsWereSet msg)
    {
        Log("OnBroadcastMessage LengthUnitsWereSet");
        DistanceUnits = DistanceUnit.UnitsFromArrays(msg.UnitNames,msg.UnitSizes);
    }

    // Restores default names without raising OnStatNamesChange, unlike the StatNames setter.
    private static void ResetStatNames() => Array.Copy(_statNameDefaults, _statNames, _statNames.Length);

}
