using System;
using DataModel;
using UnityEngine;
using Unity.Mathematics;
using Bounce.Unmanaged;
using static BrSerialize;

namespace Runtime.Scripts {
    /// <summary>
    /// Keeps track of and notifies listeners about changes to water plane features and fog settings
    /// </summary>
    public class BoardWaterManager : Bounce.Singletons.SimpleSingletonBehaviour<BoardWaterManager>, IExternalSyncDataProvider, IExternalOpReceiver<BoardWaterManager.SetWaterStateOp> {
        private static ExternalOpHub<SetWaterStateOp> _sender;

        public static event Action<WaterState> OnChangeWaterState;

        /// <summary>
        /// The current water and fog state of the board
        /// </summary>
        public static WaterState CurrentWaterState { get; private set; }


        /// <summary>
        ///  Called when internals of a singleton should be setup. Used to handle situations like reloading the game in the editor.
        /// </summary>
        protected override void OnSetupInternals()
        {
            BoardSyncManager.OnSetupExternalSyncProviders -= OnBoardSetup;
            BoardSyncManager.OnSetupExternalSyncProviders += OnBoardSetup;
            BoardSessionManager.OnCurrentBoardChanged -= OnBoardChanged;
            BoardSessionManager.OnCurrentBoardChanged += OnBoardChanged;
            // Starts from default(WaterState), which may not equal WaterState.Default, the value
            // used when leaving a board.
            CurrentWaterState = default(WaterState);
        }

        protected override void OnInstanceDestroy() {
            // The static event would otherwise keep subscribers from a destroyed instance.
            OnChangeWaterState = null;
        }

        /// <summary>
        /// Sets pending state to be applied whenever anyone deserializes this board
        /// </summary>
        public static void SetWaterStateFromBackendState(BoardInitState initState, bool pushToBackend = false) {
            // Without a live instance this returns early, so neither the local state nor the
            // backend is updated.
            if (HasInstance) {
                Instance.SetWaterState(initState.WaterState, false);

                if (pushToBackend) {
                    // Called even when SetWaterState saw no change, because the backend push does
                    // not check for equality.
                    PushToBackend(initState.WaterState);
                }
            }
        }

        private void OnBoardSetup(ExternalSyncManager mgr) {
            _sender = mgr.RegisterAsSyncDataProvider<BoardWaterManager, SetWaterStateOp>
                (this, ExternalOp.Create<BoardWaterManager, SetWaterStateOp>(this));
        }

        private void OnBoardChanged() {
            if (BoardSessionManager.Board == null) {
                // Resets to WaterState.Default only when there is no board, so a board switch
                // keeps the state until the new board's sync arrives.
                SetWaterState(WaterState.Default, false);
            }
        }

        public void OnBoardSyncSerialize(BrSerialize.Writer writer) {
            // The whole struct is written in one go and must match the single Read in
            // OnBoardSyncDeserialize.
            writer.Write(CurrentWaterState);
        }

        public void OnBoardSyncDeserialize(DataModel.Board board, BrSerialize.Reader reader) {
            reader.Read(out WaterState state);
            SetWaterState(state, false);
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        /// <summary>
        /// Sets the information about the board's water and fog setting
        /// </summary>
        /// <param name="waterState">New water state struct holding details about the water and fog</param>
        public void SetWaterState(WaterState waterState) {
            SetWaterState(waterState, true);
        }

        /// <summary>
        /// Sets the board's water information display
        /// </summary>
        /// <param name="waterState">Water state of the board with info about water and fog</param>
        /// <param name="announce">Whether or not to announce the change to others on the board. Setting to false allows following a board sync without catching an echo from the server.</param>
        private void SetWaterState(WaterState waterState, bool announce) {

            // Relies on WaterState.Equals, so what counts as a change depends on that struct's
            // equality.
            if (!waterState.Equals(CurrentWaterState)) {
                CurrentWaterState = waterState;
                OnChangeWaterState?.Invoke(waterState);
                
                if (announce) {
                    _sender?.Send(new SetWaterStateOp(waterState));
                }
            }
        }

        public readonly struct SetWaterStateOp {
            public readonly WaterState WaterState;
            
            public SetWaterStateOp(WaterState waterState) {
                WaterState = waterState;
            }
        }

        public void OnOp(SetWaterStateOp op, MessageInfo a) {
            WaterState waterState = op.WaterState;
            SetWaterState(waterState, false);
            // The backend is pushed for every received op, even one that matched the current
            // state; inside, this only happens for the lead game master.
            PushToBackend(waterState);
        }


        private static void PushToBackend(WaterState waterState) {
            if (BoardSessionManager.OurClientIsPrincipleGm) {
                int retries = 3;
                // Only kind, depth and fog factor are copied into the backend request.
                GarteTro.Api3.UpdateBoardWaterState0(new GarteTro.Api3WaterState0 { WaterKind = waterState.WaterKind, WaterDepth = waterState.WaterDepth, WaterFogFactor = waterState.WaterFogFactor }, response => {
                    if (response.ResCode == GarteTro.ResCode.Ok) {
                        Debug.Log($"~UpdateBoardWaterState0: Success");
                    } else {
                        Debug.LogWarning($"~TODO: UpdateBoardWaterState0: ResCode={response.ResCode}");
                    }
                }, exception => {
                    Debug.LogWarning($"~TODO: UpdateBoardWaterState0: {exception}");
                }, failure => {
                    //Must retry for Api0/1/2/3
                    retries--;
                    // With retries starting at 3 this allows two retries (values 2 and 1), so
                    // there are three attempts in all, one fewer than for north.
                    return retries != 0;
                }, 15f);
            }
        }
    }
}
