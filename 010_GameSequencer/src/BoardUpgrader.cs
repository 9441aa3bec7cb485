/*
 * Upgrades one legacy board by running a singleton state machine. On request it downloads the
 * legacy board file into a fresh path under persistent data and deserializes it into static
 * fields. It then lists the board's non-unique creatures, subscribes to the board, and pushes
 * markers, water, navigation, atmosphere and board-mat settings one step at a time. Finally it
 * uploads sectors and creatures and asks the backend to mark the board upgraded. Each step
 * advances only from an asynchronous callback, and each callback compares a captured
 * StateChangeCount so that a late reply from an abandoned step does nothing. A SwitchToInactive
 * message from any working state leads through TransitioningToInactive, which sets the final
 * LastState and disposes the board before returning to Inactive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using TMPro;
using Unity.Collections;
using UnityEngine;

public class BoardUpgrader : SingletonStateMBehaviour<BoardUpgrader> {
    /// <summary>
    /// Seconds PullingCreatures waits after an error or a non-zero ResCode before it requests the
    /// non-unique creature list again.
    /// </summary>
    private const float TIME_BETWEEN_CREATURE_FETCH_ATTEMPTS = 2f;
    /// <summary>
    /// ScheduleFetch adds this delay only once an attempt has been used up; the very first fetch
    /// starts at once.
    /// </summary>
    private const float DELAY_BEFORE_RETRYING_FETCH_FROM_BACKEND = 3f;
    /// <summary>
    /// Seconds PullingCreatures allows from its Begin before it aborts the load; if Begin runs at
    /// t=100 and no list has arrived, it gives up after t=120.
    /// </summary>
    private const float BOARD_SETUP_TIMEOUT = 20f;
    private const float EXTRA_TIME_ON_PROGRESS = 5f;
    /// <summary>
    /// Total fetch attempts: the counter starts at 10 and drops as each fetch starts, so the tenth
    /// failure sees 0 remaining and aborts. EnqueueCreatures also uses this value as an initial
    /// list capacity.
    /// </summary>
    private const int HOW_MANY_TIMES_TO_RETRY_FETCHING_BOARD = 10;

    /// <summary>
    /// Unset before any request, Processing from the start of a fetch, and Succeeded only when the
    /// backend accepts the upgrade mark. TransitioningToInactive turns every other ending into
    /// Failed.
    /// </summary>
    public enum UpgradeState {
        Unset,
        Processing,
        Succeeded,
        Failed
    }

    private const string FETCH_SUB_DIR = "BoardFetch";

    /// <summary>
    /// Recomputed on every read; GenFetchFilePath picks a new, unused file name inside this
    /// directory for each attempt.
    /// </summary>
    private static string FetchRootPath => FileB.EnsureDir(Path.Combine(Application.persistentDataPath, FETCH_SUB_DIR));

    public static UpgradeState LastState { get; private set; }

    /// <summary>
    /// Is false when no instance exists, so callers can poll it without checking HasInstance first.
    /// </summary>
    public static bool IsIdle => HasInstance && Instance.CurrentStateIs<Inactive>();

    /// <summary>
    /// The static fields below are written together by LoadBoardFromFile through out parameters and
    /// read by later states. They outlive any single state's Begin, and each run fills them again.
    /// </summary>
    private static DataModel.Board _board;
    private static byte _boardMatColorIndex;
    private static DataModel.AtmosphereData _atmosphere;
    private static float _north;
    private static DataModel.WaterState _waterState;
    private static List<LegacyDataModel.V4.MarkerBlock> _markers;
    /// <summary>
    /// Taken from the completed fetch rather than from the request. Every later backend call uses
    /// it, and Done resets it.
    /// </summary>
    private static BoardInfo CurrentBoardInfo;
    /// <summary>
    /// Set at the start of each fetch so that SetUiText sends progress text to the matching
    /// campaign task.
    /// </summary>
    private static CampaignUpgrader.UpgradeTaskKey _currentTaskKey;

    /// <summary>
    /// Written through Parent by the PullingCreatures callback and read by
    /// UploadingCreaturesAndSectors when it builds the creature upload.
    /// </summary>
    private GarteTro.Api3NonUniqueCreature[] _nonUniqueCreatures;

    /// <summary>
    /// All states are registered before CurrentState.Begin runs, so the starting state's Begin, and
    /// with it Clear, runs once setup is complete.
    /// </summary>
    protected override void OnSetupInternals() {
        AddState<Inactive>(true);
        AddState<FetchingExistingBoard>();
        AddState<PullingCreatures>();
        AddState<SubscribeToBoard>();
        AddState<PushingMarkers>();
        AddState<PushingWater>();
        AddState<PushingNav>();
        AddState<PushingAtmosphere>();
        AddState<PushingBoardMat>();
        AddState<UploadingCreaturesAndSectors>();
        AddState<MarkingBoardUpgraded>();
        AddState<TransitioningToInactive>();
        CurrentState.Begin();
    }

    protected override void OnInstanceSetup() {
        Noisy = true;
    }

    protected override void OnInstanceDestroy() {
        // Releases a loaded board if the singleton is destroyed partway through an upgrade.
        DisposeBoard();
    }

    private static void DisposeBoard() {
        // The null-conditional call makes a second call harmless, and nulling the field stops the
        // same board from being disposed twice.
        _board?.Dispose();
        _board = null;
    }

    /// <summary>
    /// Resets the loaded values without disposing; Done disposes the board through DisposeBoard
    /// before Inactive's Begin calls this.
    /// </summary>
    private static void Clear() {
        _board = null;
        _boardMatColorIndex = default;
        _atmosphere = default;
        _north = default;
        _waterState = default;
    }

    public static void RequestUpgradeBoard(BoardInfo info, CampaignUpgrader.UpgradeTaskKey taskKey) {
        // An invalid BoardInfo is dropped without a message, so no state changes and LastState
        // keeps its previous value.
        if (info.IsValid) {
            // Only Inactive reacts to SwitchToBoard; every other state ignores it, so a request
            // made during a running upgrade has no effect.
            Instance.Msg<SwitchToBoard>(new SwitchToBoard(info, taskKey));
        }
    }

    public static void RequestCancelUpgrade() {
        // Every working state answers this by switching to TransitioningToInactive; Inactive and
        // TransitioningToInactive both ignore it.
        Instance.Msg<SwitchToInactive>();
    }

    private static void SetUiText(string text) {
        Debug.Log($"Setting Board Upgrade UI Text to: '{text}'");
        CampaignUpgrader.SetUiText(_currentTaskKey, text);
    }
    
    private class SwitchToInactive : Message { }

    /// <summary>
    /// Carries the board and its campaign task key into FetchingExistingBoard.Begin, which takes
    /// this message as its argument.
    /// </summary>
    private class SwitchToBoard : Message {
        public readonly BoardInfo BoardInfo;
        public readonly CampaignUpgrader.UpgradeTaskKey TaskKey;

        public SwitchToBoard(BoardInfo boardInfo, CampaignUpgrader.UpgradeTaskKey taskKey) {
            BoardInfo = boardInfo;
            TaskKey = taskKey;
        }
    }
    
    private class Inactive : State {
        public Inactive() {
            // This runs in the constructor, so it happens when the state object is built, not on
            // each return to Inactive.
            BackendSocketClient.SetBoardSubscription(BoardGuid.Empty, false);
            // The incoming SwitchToBoard is passed on as the Begin argument of
            // FetchingExistingBoard.
            ListenAndSwitch<SwitchToBoard, FetchingExistingBoard, SwitchToBoard>();
            Ignore<SwitchToInactive>();
        }

        public override void Begin() {
            Clear();
        }
    }

    private class FetchingExistingBoard : State<SwitchToBoard> {
        /// <summary>
        /// -1 means no fetch is scheduled; Update starts a fetch only when this is positive and its
        /// time has come.
        /// </summary>
        private float _fetchStartTime = -1f;
        private FetchLegacyBoardFromBackend _fetchLegacyFromBackend;
        private BoardInfo _boardToJoinInfo;
        private int _retriesRemaining;
        
        public FetchingExistingBoard() {
            ListenAndSwitch<SwitchToInactive, TransitioningToInactive>();
            Ignore<SwitchToBoard>();
        }

        /// <summary>
        /// Every field is reset here because the same state object is reused for each upgrade
        /// request.
        /// </summary>
        public override void Begin(SwitchToBoard msg) {
            LastState = UpgradeState.Processing;
            _currentTaskKey = msg.TaskKey;
            _fetchLegacyFromBackend = null;
            _fetchStartTime = -1f;
            _retriesRemaining = HOW_MANY_TIMES_TO_RETRY_FETCHING_BOARD;
            _boardToJoinInfo = msg.BoardInfo;
            ScheduleFetch();
        }

        private void ScheduleFetch() {
            Log("Scheduling fetch");
            // On the first call retriesRemaining still equals 10, so the fetch starts now. After
            // the first fetch it is 9 or lower, so each later call sets the start time 3 seconds
            // ahead.
            _fetchStartTime = _retriesRemaining == HOW_MANY_TIMES_TO_RETRY_FETCHING_BOARD ? Time.time : Time.time + DELAY_BEFORE_RETRYING_FETCH_FROM_BACKEND;
        }

        public override void Update() {
            // Setting _fetchStartTime back to -1 after starting means one schedule starts exactly
            // one fetch.
            if (_fetchStartTime > 0f && _fetchStartTime <= Time.time) {
                // At most one fetch object may exist at a time; the reset at the end of the
                // completion branch keeps this true between attempts.
                Bounce.BDebug.AssertHard(_fetchLegacyFromBackend == null, "Starting new fetch up _fetchFromBackend is populated");
                SetUiText($"Fetching '{_boardToJoinInfo.BoardName}'");
                // Each attempt downloads into its own file, so a partial file from an earlier
                // attempt is never read again.
                string dataPath = GenFetchFilePath();
                _fetchLegacyFromBackend = new FetchLegacyBoardFromBackend(dataPath, _boardToJoinInfo);
                _fetchStartTime = -1f;
                _retriesRemaining--;
            }
            
            // The fetch object has no loop of its own; it advances only through this per-frame
            // call.
            _fetchLegacyFromBackend?.Update();

            if (_fetchLegacyFromBackend != null && _fetchLegacyFromBackend.HasCompleted) {
                if (_fetchLegacyFromBackend.HasSucceeded) {
                    try {
                        CurrentBoardInfo = _fetchLegacyFromBackend.BoardInfo;
                        // A default NativeArray is passed for the sub-board masks. A successful
                        // load fills _board, _markers and the other static settings that later
                        // states push.
                        var deserializeResult = LoadBoardFromFile(_fetchLegacyFromBackend.FinalBoardPath, default);
                        // A board saved by a newer build cannot be loaded, so the user is told and
                        // the upgrade is aborted instead of continuing.
                        if (deserializeResult == DataModel.PersistDeserializeResult.TooRecent) {
                            SystemMessage.SendSystemMessage("Error", "The board stored on the server is from a more recent build of TaleSpire than yours.\nPlease check Steam to see if there is an update pending.\nNow leaving board.", "OK");
                            Msg<SwitchToInactive>();
                            return;
                        }
                    } catch (Exception e) {
                        // Any exception during loading is reported. The returned id is shown to
                        // the user, and the upgrade is aborted.
                        string errorId = AppStateManager.ReportError(e.ToString());
                        SystemMessage.SendSystemMessage("Error", $"Error deserializing the board. Please call Gondor for aid.\nError Id to report to devs: {errorId}");
                        Msg<SwitchToInactive>();
                        return;
                    }
                    // Only a successful, loadable fetch moves on.
                    SwitchState<PullingCreatures>();
                }
                else if (_retriesRemaining > 0) {
                    SystemMessage.DisplayInfoText($"Failed to fetch board. Retrying", DELAY_BEFORE_RETRYING_FETCH_FROM_BACKEND);
                    ScheduleFetch();
                } else {
                    SystemMessage.SendSystemMessage("Error", "Error fetching board info. Board load aborted.");
                    Msg<SwitchToInactive>();
                }

                // Dropping the finished fetch stops its result from being handled again and lets
                // the next scheduled fetch pass the assert.
                _fetchLegacyFromBackend = null;
            }
        }
    }
    
    private class PullingCreatures : State {
        private float _nextNonUniqueCreatureFetchTime;
        private bool _haveFetchedNonUniques;
        private float _deadline;

        public PullingCreatures() {
            ListenAndSwitch<SwitchToInactive, TransitioningToInactive>();
            Ignore<SwitchToBoard>();
        }

        public override void Begin() {
            _haveFetchedNonUniques = false;
            // 0 makes the first Update send the request; -1 means a request is in flight and no
            // resend is due.
            _nextNonUniqueCreatureFetchTime = 0f;
            _deadline = Time.time + BOARD_SETUP_TIMEOUT;
        }

        public override void Update() {
            // A new request goes out only when a next-attempt time is set and has passed, so
            // failures are paced by TIME_BETWEEN_CREATURE_FETCH_ATTEMPTS.
            if (_nextNonUniqueCreatureFetchTime >= 0f && _nextNonUniqueCreatureFetchTime < Time.time) {
                FetchNonUniqueCreatures();
            }

            // The flag is set inside the response callback and read here on the next frame.
            if (_haveFetchedNonUniques) {
                // -1 turns off the timeout check below.
                _deadline = -1f;
                SwitchState<SubscribeToBoard>();
                return;
            }
            
            // The deadline is checked only while no list has arrived, so a slow but successful
            // reply still advances as long as it lands before the deadline.
            if (_deadline > 0f && Time.time > _deadline) {
                SystemMessage.SendSystemMessage("Error", "Timed out setting up board. Load aborted.");
                Msg<SwitchToInactive>();
            }
        }

        private void FetchNonUniqueCreatures() {
            SetUiText("Fetching Creatures");
            // Stops Update from sending another request while this one is pending; the callbacks
            // set a new time when a retry is needed.
            _nextNonUniqueCreatureFetchTime = -1f;
            int retries = 3;
            // StateChangeCount is captured now. If it differs when a reply arrives, the machine
            // has moved on, and the reply is ignored so it cannot touch a later run.
            var tpRef = StateChangeCount;
            // The final lambda counts down a local copy: retries-- != 0 returns true on its first
            // three calls and false on the fourth.
            GarteTro.Api3.BoardListLegacyNonuniqueCreatures(
                BoardUpgrader.CurrentBoardInfo.Id.Value,
                resp => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                            
                    // A non-zero ResCode is handled like a transport error: another request is
                    // scheduled 2 seconds later.
                    if (resp.ResCode == 0) {
                        Parent._nonUniqueCreatures = resp.Creatures;
                        _haveFetchedNonUniques = true;
                        // Adds 5 seconds to the timeout once progress has been made.
                        _deadline += EXTRA_TIME_ON_PROGRESS;
                    }
                    else {
                        _nextNonUniqueCreatureFetchTime = Time.time + TIME_BETWEEN_CREATURE_FETCH_ATTEMPTS;
                    }
                },
                e => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                            
                    _nextNonUniqueCreatureFetchTime = Time.time + TIME_BETWEEN_CREATURE_FETCH_ATTEMPTS;
                },
                we => retries-- != 0
            );
        }
    }

    private class SubscribeToBoard : State {
        public SubscribeToBoard() {
            ListenAndSwitch<SwitchToInactive, TransitioningToInactive>();
            Ignore<SwitchToBoard>();
        }

        public override void Begin() {
            SetUiText("Preparing for upload");
            var tpRef = StateChangeCount;
            // The subscription call is given 3 and two callbacks. Success moves on to pushing
            // markers, and failure aborts the upgrade; both are gated by the captured
            // StateChangeCount.
            BackendSocketClient.SetBoardSubscription(CurrentBoardInfo.Id, true, 3,
                () => { if (tpRef == StateChangeCount) OnSuccess(); },
                () => { if (tpRef == StateChangeCount) OnFailure(); });
        }

        void OnSuccess() {
            SwitchState<PushingMarkers>();
        }

        void OnFailure() {
            Msg<SwitchToInactive>();
        }
    }
    
    private class PushingMarkers : State {
        public PushingMarkers() {
            ListenAndSwitch<SwitchToInactive, TransitioningToInactive>();
            Ignore<SwitchToBoard>();
        }

        public override void Begin() {
            SetUiText("Pushing markers");
            // An empty marker list skips the backend call and goes straight to water. _markers
            // must already have been filled by LoadBoardFromFile.
            if (_markers.Count == 0) {
                SwitchState<PushingWater>();
                return;
            }
            PushToBackend();
        }

        private void PushToBackend() {
            int retries = 3;
            var tpRef = StateChangeCount;
            // The parallel arrays share one index per marker. Every description is sent as an
            // empty string, and the position is split into its x, y and z parts.
            int markersCount = _markers.Count;
            string[] markerNames = new string[markersCount];
            string[] markerDescriptions = new string[markersCount];
            float[] markerHeights = new float[markersCount];
            float[] markerPositionsX = new float[markersCount];
            float[] markerPositionsY = new float[markersCount];
            float[] markerPositionsZ = new float[markersCount];

            for (int i = 0; i < markersCount; i++) {
                markerNames[i] = _markers[i].Name;
                markerDescriptions[i] = "";
                markerHeights[i] = _markers[i].Height;
                markerPositionsX[i] = _markers[i].Position.x;
                markerPositionsY[i] = _markers[i].Position.y;
                markerPositionsZ[i] = _markers[i].Position.z;
            }

            // In this step a non-zero ResCode or an error aborts the whole upgrade. In the water,
            // navigation, atmosphere and mat steps both outcomes move on.
            GarteTro.Api3.BookmarksSet(
                markerNames, markerDescriptions, markerHeights, 
                markerPositionsX, markerPositionsY, markerPositionsZ,
                resp => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                            
                    if (resp.ResCode == 0) {
                        SwitchState<PushingWater>();
                    }
                    else {
                        Msg<SwitchToInactive>();
                    }
                },
                e => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                    
                    Msg<SwitchToInactive>();
                },
                we => retries-- != 0
            );
        }
    }

    private class PushingWater : State {
        public PushingWater() {
            ListenAndSwitch<SwitchToInactive, TransitioningToInactive>();
            Ignore<SwitchToBoard>();
        }

        public override void Begin() {
            SetUiText("Pushing water state");
            // Sends the water state loaded from the legacy file; it is separate from the water
            // fields inside the atmosphere data.
            PushToBackend(_waterState);
        }

        private void PushToBackend(DataModel.WaterState waterState) {
            int retries = 3;
            var tpRef = StateChangeCount;
            GarteTro.Api3.UpdateBoardWaterState0(
                new GarteTro.Api3WaterState0() {
                    WaterKind = waterState.WaterKind,
                    WaterDepth = waterState.WaterDepth,
                    WaterFogFactor = waterState.WaterFogFactor
                },
                resp => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                    
                    // Both a reply and an error move on to navigation, so a failed water push does
                    // not stop the upgrade.
                    SwitchState<PushingNav>();
                },
                e => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                    
                    SwitchState<PushingNav>();
                },
                we => retries-- != 0
            );
        }
    }

    private class PushingNav : State {
        public PushingNav() {
            ListenAndSwitch<SwitchToInactive, TransitioningToInactive>();
            Ignore<SwitchToBoard>();
        }

        public override void Begin() {
            SetUiText("Pushing navigation state");
            PushToBackend();
        }

        private void PushToBackend() {
            int retries = 3;
            var tpRef = StateChangeCount;
            
            // Sends only the loaded north value. The final lambda uses --retries != 0, which with
            // 3 returns true on its first two calls and false on the third.
            GarteTro.Api3.UpdateBoardNavState0(
                _north,
                resp => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                    
                    SwitchState<PushingAtmosphere>();
                },
                e => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                    
                    SwitchState<PushingAtmosphere>();
                },
                we => --retries != 0
            );
        }
    }

    private class PushingAtmosphere : State {
        public PushingAtmosphere() {
            ListenAndSwitch<SwitchToInactive, TransitioningToInactive>();
            Ignore<SwitchToBoard>();
        }

        public override void Begin() {
            SetUiText("Pushing atmosphere state");
            PushToBackend();
        }

        private void PushToBackend() {
            int retries = 3;
            var tpRef = StateChangeCount;
            
            // The atmosphere payload carries its own water sub-state, built from the atmosphere's
            // waterKind, waterDepth and waterFogFactor rather than from _waterState.
            GarteTro.Api3.UpdateBoardAtmosphereState0(
                new GarteTro.Api3Atmosphere0() {
                    AmbientMusic = _atmosphere.ambientMusic,
                    AmbientVolume = _atmosphere.ambientVolume,
                    DayCycle = _atmosphere.dayCycle,
                    Exposure = _atmosphere.exposure,
                    FogMultiplier = _atmosphere.fogMultiplier,
                    Music = _atmosphere.music,
                    MusicVolume = _atmosphere.musicVolume,
                    PostEffect = _atmosphere.posteffect,
                    PostEffectAmount = _atmosphere.postEffectAmount,
                    SunDirection = _atmosphere.sunDirection,
                    TimeOfDay = _atmosphere.timeOfDay,
                    WaterState = new GarteTro.Api3WaterState0() {
                        WaterKind = _atmosphere.waterKind,
                        WaterDepth = _atmosphere.waterDepth,
                        WaterFogFactor = _atmosphere.waterFogFactor
                    }
                },
                resp => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                    
                    // Whatever the outcome, the machine continues to the board mat, so atmosphere
                    // errors are not fatal.
                    SwitchState<PushingBoardMat>();
                },
                e => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                    
                    SwitchState<PushingBoardMat>();
                },
                we => --retries != 0
            );
        }
    }

    private class PushingBoardMat : State {
        public PushingBoardMat() {
            ListenAndSwitch<SwitchToInactive, TransitioningToInactive>();
            Ignore<SwitchToBoard>();
        }

        public override void Begin() {
            SetUiText("Pushing board mat state");
            PushToBackend();
        }

        private void PushToBackend() {
            int retries = 3;
            var tpRef = StateChangeCount;
            
            // Sends the single color index loaded from the legacy file; both outcomes continue to
            // the upload step.
            GarteTro.Api3.UpdateBoardMatState0(
                _boardMatColorIndex,
                resp => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                    
                    SwitchState<UploadingCreaturesAndSectors>();
                },
                e => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                    
                    SwitchState<UploadingCreaturesAndSectors>();
                },
                we => --retries != 0
            );
        }
    }

    private class UploadingCreaturesAndSectors : State {
        public UploadingCreaturesAndSectors() {
            ListenAndSwitch<SwitchToInactive, TransitioningToInactive>();
            Ignore<SwitchToBoard>();
        }

        public override void Begin() {
            SetUiText("Uploading Board");
            // One notifier gets two handles, one for the board upload and one for the creature
            // upload. Its callback moves on to MarkingBoardUpgraded.
            SyncCompleteNotifier notifier = new SyncCompleteNotifier(BoardAndCreatureUploadsComplete);
            var boardHandle = notifier.TakeHandle();
            var creatureHandle = notifier.TakeHandle();
            EnqueueBoard(boardHandle);
            EnqueueCreatures(creatureHandle);
        }

        private void EnqueueBoard(SyncCompleteNotifier.Handle handle) {
            // The list starts with capacity 100, and AppendAllSectorIds adds every sector id of
            // the loaded board to it.
            BList<DataModel.SubBoardSectorId> sectors = new BList<DataModel.SubBoardSectorId>(100);
            _board.AppendAllSectorIds(sectors);
            // All sectors are enqueued with OnUploadFailed as the failure callback. The completion
            // handle goes only to the following save-and-enqueue call.
            SectorUploadManager.Enqueue(CurrentBoardInfo, sectors, null, OnUploadFailed, true);
            SectorUploadManager.ForceSaveAndEnqueueAllBoardChanges(CurrentBoardInfo, _board, handle);
        }

        private void OnUploadFailed() {
            // Cancels every pending sector upload before aborting, so no partial upload keeps
            // running after the upgrade has ended.
            SectorUploadManager.CancelAllUploads();
            Msg<SwitchToInactive>();
        }

        private void EnqueueCreatures(SyncCompleteNotifier.Handle handle) {
            // The creature handle is registered with CreatureUploadManager before the upload is
            // added.
            CreatureUploadManager.AddCompletionNotifier(handle);
            var ownersToCreaturesMap = new Dictionary<PlayerGuid,HashSet<CreatureGuid>>();
            var creatureToOwnersMap = new Dictionary<CreatureGuid, HashSet<PlayerGuid>>();
            BList<DataModel.CreatureDataV0> creatures = new BList<DataModel.CreatureDataV0>(HOW_MANY_TIMES_TO_RETRY_FETCHING_BOARD);
            // Builds owner-to-creature and creature-to-owner maps plus one creature record per
            // fetched entry, then collates them into one upload.
            ProcessNonUniqueCreatures(Parent._nonUniqueCreatures, ownersToCreaturesMap, creatureToOwnersMap, creatures);
            var collatedNonUniques = CollatedCreatureDataV0.CollateNonUniqueCreatures(ownersToCreaturesMap, creatureToOwnersMap, creatures);
            CreatureUploadManager.AddUpload(
                new UploadNonUniqueCreaturesToBackendV0(
                    CurrentBoardInfo,
                    collatedNonUniques,
                    false
                )
            );
        }

        private void BoardAndCreatureUploadsComplete() {
            SwitchState<MarkingBoardUpgraded>();
        }
    }

    private class MarkingBoardUpgraded : State {
        public MarkingBoardUpgraded() {
            ListenAndSwitch<SwitchToInactive, TransitioningToInactive>();
            Ignore<SwitchToBoard>();
        }

        public override void Begin() {
            SetUiText("Completing Board Upgrade");
            NotifyBackend();
        }

        private void NotifyBackend() {
            int retries = 3;
            var tpRef = StateChangeCount;
            // Only a zero ResCode records success. Any reply or error then leads to
            // TransitioningToInactive.
            GarteTro.Api3.MarkBoardUpgradedForEarlyAccess(
                resp => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }

                    if (resp.ResCode == 0) {
                        LastState = UpgradeState.Succeeded;
                    }
                            
                    Msg<SwitchToInactive>();
                },
                e => {
                    if (tpRef != StateChangeCount) {
                        return;
                    }
                            
                    Msg<SwitchToInactive>();
                },
                we => retries-- != 0
            );
        }
    }

    private class TransitioningToInactive : State {
        private Action _onComplete = null;

        public TransitioningToInactive() {
            Ignore<SwitchToInactive>();
        }

        public override void Begin() {
            // Keeps Succeeded and turns everything else, including Processing, into Failed.
            if (LastState != UpgradeState.Succeeded) {
                LastState = UpgradeState.Failed;
            }

            // The text shows the enum name, for example "Board upgrade Failed".
            SetUiText($"Board upgrade {LastState}");
            // Both outcomes of the subscription call lead to Done, so leaving the upgrade does not
            // depend on this call succeeding.
            BackendSocketClient.SetBoardSubscription(CurrentBoardInfo.Id, true, 3, OnSuccess, OnFailure);
        }

        void OnSuccess() {
            Done();
        }

        void OnFailure() {
            Done();
        }

        void Done() {
            // The board info is reset and the board disposed before switching, and Inactive's
            // Begin then clears the remaining loaded settings.
            CurrentBoardInfo = default;
            DisposeBoard();
            _onComplete?.Invoke();
            SwitchState<Inactive>();
        }
    }

    /// <summary>
    /// Five loader arguments are passed as null. The outputs go straight into the static fields,
    /// and the result is returned so the caller can detect TooRecent.
    /// </summary>
    private static DataModel.PersistDeserializeResult LoadBoardFromFile(string filePath, NativeArray<DataModel.SubBoardMask> subBoardMasks) {
        return DataModel.Legacy.LegacyBoardFileLoader.LoadLegacyFromPersistenceFile(
            filePath,
            null,
            null,
            null,
            null,
            null,
            subBoardMasks,
            out _board,
            out _boardMatColorIndex, 
            out _atmosphere, 
            out _north, 
            out _waterState,
            out _markers
            );
    }

    private static string GenFetchFilePath() {
        // Draws a new GUID file name until one is found that is not already on disk, which gives
        // each fetch attempt its own file.
        string dirPath = FetchRootPath;
        string p;
        do {
            p = Path.Combine(dirPath, Guid.NewGuid().ToString());
        } while (File.Exists(p));
        return p;
    }

    private static void ProcessNonUniqueCreatures(GarteTro.Api3NonUniqueCreature[] nonUniqueCreatures,
        Dictionary<PlayerGuid,HashSet<CreatureGuid>> ownersToCreaturesMap,
        Dictionary<CreatureGuid, HashSet<PlayerGuid>> creatureToOwnersMap,
        BList<DataModel.CreatureDataV0> creatures) {
        // Expects the non-null array stored by a successful creature listing. Each entry adds to
        // both maps and appends one creature record.
        foreach (var c in nonUniqueCreatures) {
            ProcessNonUniqueCreature(c, ownersToCreaturesMap, creatureToOwnersMap, creatures);
        }
    }

    private static void ProcessNonUniqueCreature(GarteTro.Api3NonUniqueCreature creatureInfo,
        Dictionary<PlayerGuid,HashSet<CreatureGuid>> ownersToCreaturesMap,
        Dictionary<CreatureGuid, HashSet<PlayerGuid>> creatureToOwnersMap,
        BList<DataModel.CreatureDataV0> creatures
        ) {
        var creatureGuid = new CreatureGuid(creatureInfo.CreatureId);
        foreach (var owner in creatureInfo.Owners) {
            // An owner string that does not parse as an NGuid is skipped. The creature is still
            // recorded, with only the owners that did parse.
            if (!NGuid.TryParse(owner, out NGuid nOwner)) {
                continue;
            }
            var player = new PlayerGuid(nOwner);
            // The two maps are kept as mirrors: each parsed owner adds the creature under that
            // player, and the player under that creature. Duplicate owners leave the sets
            // unchanged.
            if (!ownersToCreaturesMap.TryGetValue(player, out var playerCreatures)) {
                playerCreatures = new HashSet<CreatureGuid>();
                ownersToCreaturesMap.Add(player, playerCreatures);
            }
            if (!playerCreatures.Contains(creatureGuid)) {
                playerCreatures.Add(creatureGuid);
            }
            if (!creatureToOwnersMap.TryGetValue(creatureGuid, out var owners)) {
                owners = new HashSet<PlayerGuid>();
                creatureToOwnersMap.Add(creatureGuid, owners);
            }
            if (!owners.Contains(player)) {
                owners.Add(player);
            }
        }
        
        var guid = new CreatureGuid(creatureInfo.CreatureId);
        var pos = creatureInfo.Position;
        var pyr = creatureInfo.Rotation;
        // The four rotation values become quaternion components in order x, y, z, w. They are then
        // turned into Euler degrees through UnityEngine's Quaternion and packed with
        // bam3.FromEulerDegrees.
        var quat = new Unity.Mathematics.quaternion(pyr[0], pyr[1], pyr[2], pyr[3]);
        (CreatureStat stat1, CreatureStat stat2, CreatureStat stat3, CreatureStat stat4) = DataModel.CreatureDataV0.StatArraysToStats(creatureInfo.Stats, creatureInfo.StatsMax);
        // Position comes from the first three values of the position array. Zeros and defaults
        // fill the constructor arguments that the legacy entry does not provide.
        var creature = new DataModel.CreatureDataV0(
            creatureInfo.BoardAssetId,
            guid,
            new Unity.Mathematics.float3(pos[0], pos[1], pos[2]),
            Bounce.Mathematics.bam3.FromEulerDegrees((Unity.Mathematics.float3)((Quaternion)quat).eulerAngles),
            creatureInfo.Scale,
            creatureInfo.Alias,
            0,
            0,
            0,
            0,
            0,
            0,
            default,
            new CreatureStat(
                creatureInfo.Hp,
                creatureInfo.HpMax
            ), 
            stat1,
            stat2, 
            stat3,
            stat4,
            creatureInfo.TorchState,
            default,
            creatureInfo.ExplicitlyHidden,
            creatureInfo.Flying
        );
        creatures.Add(creature);
    }
}
