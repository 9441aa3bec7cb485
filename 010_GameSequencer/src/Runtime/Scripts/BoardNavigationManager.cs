using System;
using DataModel;
using UnityEngine;

namespace Runtime.Scripts {
    /// <summary>
    /// Keeps track of and notifies listeners about changes to board navigation features, like north direction.
    /// </summary>
    public class BoardNavigationManager : Bounce.Singletons.SimpleSingletonBehaviour<BoardNavigationManager>, IExternalSyncDataProvider, IExternalOpReceiver<BoardNavigationManager.SetNorthOp> {
        private static ExternalOpHub<SetNorthOp> _sender;
        public static event Action<float> OnNorthChanged;
        private static float _currentNorth;
        /// <summary>
        /// Gets the current north direction of a board.
        /// </summary>
        public static float CurrentNorthDirection { get; private set; }


        /// <summary>
        /// Called whenever an instance is loaded into a scene
        /// </summary>
        protected override void OnSetupInternals()
        {
            // Removing before adding keeps a single subscription when setup runs again for the
            // same instance, so handlers never fire twice.
            BoardSyncManager.OnSetupExternalSyncProviders -= OnBoardSetup;
            BoardSyncManager.OnSetupExternalSyncProviders += OnBoardSetup;
            BoardSessionManager.OnCurrentBoardChanged -= OnBoardChanged;
            BoardSessionManager.OnCurrentBoardChanged += OnBoardChanged;
            CurrentNorthDirection = 0f;
        }

        protected override void OnInstanceDestroy() {
            // Clears outside subscribers when the instance goes, because the event is static and
            // would otherwise keep them alive into the next instance.
            OnNorthChanged = null;
            BoardSyncManager.OnSetupExternalSyncProviders -= OnBoardSetup;
            BoardSessionManager.OnCurrentBoardChanged -= OnBoardChanged;
        }
        
        /// <summary>
        /// Sets pending state to be applied whenever anyone deserializes this board
        /// </summary>
        public static void SetNorthFromBackendState(BoardInitState initState) {
            _currentNorth = initState.North;
            // Goes through the non-announcing path so that loading saved state is never sent back
            // out to other players.
            Instance.SetNorth(_currentNorth, false);
        }


        private void OnBoardSetup(ExternalSyncManager mgr) {
            // The returned hub is what announced changes are sent through; until a board sets this
            // up, announced changes are applied locally only.
            _sender = mgr.RegisterAsSyncDataProvider<BoardNavigationManager, SetNorthOp>
                (this, ExternalOp.Create<BoardNavigationManager, SetNorthOp>(this));
        }

        private void OnBoardChanged() {
            // Only leaving a board resets north to 0; moving to another board waits for its sync
            // data or backend state instead.
            if (BoardSessionManager.Board == null) {
                _currentNorth = 0;
                SetNorth(_currentNorth, false);
            }
        }

        public void OnBoardSyncSerialize(BrSerialize.Writer writer) {
            // Writes one float, and the deserialize method below reads exactly one float, so both
            // must change together.
            writer.Write(CurrentNorthDirection);
        }

        public void OnBoardSyncDeserialize(DataModel.Board board, BrSerialize.Reader reader) {
            reader.Read(out float north);
            SetNorth(north, false);
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        public readonly struct SetNorthOp {
            public readonly float North;
            public SetNorthOp(float north) {
                North = north;
            }
        }

        /// <summary>
        /// Sets the north direction of the board.
        /// </summary>
        /// <param name="north">New north direction. Value should be degrees on [0,360) on the XZ plane </param>
        public static void SetNorth(float north) {
            if (HasInstance)
                Instance.SetNorth(north, true);
        }

        /// <summary>
        /// Changes the north direction of the board. 
        /// Listeners are notified and the change is sent only when the value differs from the current one.
        /// </summary>
        /// <param name="north"> The new north value to use. Should be on the range [0,360)</param>
        /// <param name="announce">Whether or not to announce the change to others on the board. Setting to false allows following a board sync without catching an echo from the server.</param>
        private void SetNorth(float north, bool announce) {
            // Exact float comparison: listeners and the network hear only about real changes, and
            // setting the same value again does nothing.
            if (!north.Equals(CurrentNorthDirection)) {
                CurrentNorthDirection = north;
                OnNorthChanged?.Invoke(north);
                
                if (announce) {
                    _sender?.Send(new SetNorthOp(north));
                }
            }
            // Set on every call, including when the value is unchanged.
            _currentNorth = north;
        }

        public void OnOp(SetNorthOp op, MessageInfo a) { 
            // Incoming ops are applied without announcing, so a received change is never sent
            // again as an echo.
            SetNorth(op.North, false);

            // Only the lead game master saves north to the backend, so each change is stored by a
            // single client.
            if (BoardSessionManager.OurClientIsPrincipleGm) {
                int retries = 3;
                GarteTro.Api3.UpdateBoardNavState0(op.North, response => {
                    if (response.ResCode == GarteTro.ResCode.Ok) {
                        Debug.Log($"~UpdateBoardNavState0: Success");
                    } else {
                        Debug.LogWarning($"~TODO: UpdateBoardNavState0: ResCode={response.ResCode}");
                    }
                }, exception => {
                    Debug.LogWarning($"~TODO: UpdateBoardNavState0: {exception}");
                }, failure => {
                    //Must retry for Api0/1/2/3
                    retries--;
                    // With retries starting at 3 this permits three retries (values 2, 1 and 0
                    // return true), so there are four attempts in all.
                    return (retries >= 0);
                }, 15f);
            }
        }
    }
}
