/*
 * Runs the Photon connection as a message-driven state machine: public static requests and Photon
 * callbacks become private messages for the current state, and that state decides whether to
 * connect, join, leave, retry or switch state. The static _requestedRoom holds the board the
 * client should be in, and states set, clear and read it across transitions, as they do the shared
 * join-retry counter and ping timestamp. A normal path runs from a disconnected state through
 * ConnectToPhoton to Connected, JoiningRoom and InRoom. ReconnectingForJoinRoomRetry and
 * WaitingOnPhotonPostLeavingRoom handle reconnects after a dropped join or a room leave.
 */
using System.Collections.Generic;
using Bounce.Unmanaged;
using ExitGames.Client.Photon;
using UnityEngine;

public class PhotonConnectionManager : PhotonSimpleSingletonStateMBehaviour<PhotonConnectionManager>
{
    // ping stuff
    const float _pingFrequency = 3f;
    /// <summary>
    /// Static, so it keeps its value across visits to InRoom; entering the room fires a ping at
    /// once unless one went out within the last _pingFrequency seconds.
    /// </summary>
    static float _lastPingTime;

    // join room stuff
    const int JOIN_ROOM_RETRY_COUNT = 3;
    /// <summary>
    /// Budget shared by JoiningRoom and ReconnectingForJoinRoomRetry. Both a failed join and a
    /// disconnect during a join spend from it, and JoiningRoom.Begin does not refill it, so
    /// reconnecting does not restart the count.
    /// </summary>
    static int _remainingRoomJoinRetries = JOIN_ROOM_RETRY_COUNT;

    // reconnect stuff
    const int RECONNECT_RETRY_COUNT = 10;
    /// <summary>
    /// Used by WaitingOnPhotonPostLeavingRoom as the delay between reconnect attempts.
    /// </summary>
    const float TIME_BETWEEN_RECONNECT_RETRIES = 3f;

    // request stuff
    static BoardGuid _requestedRoom;

    /// <summary>
    /// ReconnectingForJoinRoomRetry and WaitingOnPhotonPostLeavingRoom are not among these states,
    /// so a reconnect that is still pending reports as not disconnected.
    /// </summary>
    public static bool IsDisconnected => !HasInstance || Instance.CurrentStateIsOneOf<UnexpectedlyDisconnected, DeliberatelyDisconnected, InitialDisconnected>();

    /// <summary>
    /// The client id comes first and the player id follows a '#'. PhotonUserIdStringToIds and
    /// TooManyConnectionsFromOnePlayer split this same layout back apart.
    /// </summary>
    private static string UserId => LocalClient.Id.ToString() + "#" + BackendManager.TSUserID.ToString();

    protected override void OnInstanceSetup()
    {
        Noisy = DevSettings.NoisyStateMachines;
    }

    protected override void OnSetupInternals()
    {
        // NOTE Photon has a list of GameObjects with all the MonoBehaviours
        var targets = new HashSet<GameObject> {gameObject};
        // Limits Photon's callback messages to the MonoBehaviours on this GameObject, so the
        // overrides below receive them.
        PhotonNetwork.SendMonoMessageTargets = targets;

        // InitialDisconnected is the only state registered with true as the first argument.
        AddState<InitialDisconnected>(true, false);
        AddState<DeliberatelyDisconnected>(false, false);
        AddState<UnexpectedlyDisconnected>(false, false);
        AddState<Connected>(false, false);
        AddState<JoiningRoom>(false, false);
        AddState<ReconnectingForJoinRoomRetry>(false, false);
        AddState<InRoom>(false, false);
        AddState<WaitingOnPhotonPostLeavingRoom>(false, false);
    }

    /// <summary>
    /// A null id gives a pair of default ids. Otherwise the string is split at fixed positions,
    /// which relies on the layout written by UserId.
    /// </summary>
    public static NTuple<ClientGuid, PlayerGuid> PhotonUserIdStringToIds(string userIdStr) {
        if (userIdStr == null) {
            return NTuple.New(default(ClientGuid), default(PlayerGuid));
        }

        return NTuple.New(
            new ClientGuid(new NGuid(ClientPortionOfUserId(userIdStr))),
            new PlayerGuid(new NGuid(PlayerPortionOfUserId(userIdStr)))
        );
    }

    private static string ClientPortionOfUserId(string userIdStr) {
        // Takes the first 36 characters, which works only when the client id's string form fills
        // exactly that many, so the '#' lands at index 36.
        return userIdStr.Substring(0, 36);
    }

    private static string PlayerPortionOfUserId(string userIdStr) {
        // Starts at index 37, just after the '#', so "<36-char client id>#abc" yields "abc".
        return userIdStr.Substring(37);
    }

    private static void ConnectToPhoton()
    {
        // The UserId set here is what other clients read as player.UserId once rooms publish user
        // ids, as JoiningRoom's RoomOptions request.
        PhotonNetwork.AuthValues = new AuthenticationValues
        {
            AuthType = CustomAuthenticationType.None,
            UserId = UserId
        };
        PhotonNetwork.sendRate = 20;
        PhotonNetwork.sendRateOnSerialize = 20;
        PhotonNetwork.autoJoinLobby = false;
        PhotonNetwork.autoCleanUpPlayerObjects = true; // clean up after yourself, please
        PhotonNetwork.playerName = BackendManager.Username;
        // Only starts the connection. The outcome comes back through OnConnectedToMaster or the
        // disconnect callbacks as PhotonConnected or PhotonDisconnected.
        PhotonNetwork.ConnectToRegion(CampaignSessionManager.Info.Region, "v1.0.0", null);
    }

    public static void RequestRoom(BoardGuid roomId)
    {
        // Reads Instance without the HasInstance check used by the two methods below, so it needs
        // the manager to exist.
        Instance.Msg(new SwitchToRoom
        {
            RoomId = roomId
        });
    }

    public static void ShutDownForLeavingScene()
    {
        if (HasInstance) {
            Instance.Msg<ShutDown>();
        }
    }

    public static void RequestToLeaveRoom()
    {
        if (HasInstance)
        {
            Instance.Msg<LeaveRoom>();
        }
    }

    // ************** PHOTON CALLBACKS ******************
    public override void OnConnectedToMaster()
    {
        if (Noisy) Debug.Log("PhotonCallback: OnConnectedToMaster");
        Msg<PhotonConnected>();
    }

    public override void OnPhotonMaxCccuReached() {
        Debug.LogError("PhotonCallback: OnPhotonMaxCccuReached");
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        // NOTE WE DO NOT EXPECT THIS TO BE SENT
        if (Noisy) Debug.Log("PhotonCallback: OnFailedToConnectToPhoton: " + cause);
        // Sends the same message as OnDisconnectedFromPhoton, so states cannot tell a failed
        // connect from a dropped connection.
        Msg<PhotonDisconnected>();
    }

    public override void OnDisconnectedFromPhoton()
    {
        if (Noisy) Debug.Log("PhotonCallback: OnDisconnectedFromPhoton");
        Msg<PhotonDisconnected>();
    }

    // NOTE WE DO NOT EXPECT THIS TO HAPPEN EXCEPT IF WE CREATE A NEW BOARD
    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        // Only logs and sends no message, so JoiningRoom learns nothing from this callback and
        // keeps waiting.
        Debug.LogWarning("PhotonCallback: OnPhotonCreateRoomFailed: " + codeAndMsg[0] + " : " + codeAndMsg[1]);
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        Debug.LogWarning("PhotonCallback: OnPhotonJoinRoomFailed: " + codeAndMsg[0] + " : " + codeAndMsg[1]);
        Msg<JoinRoomFailed>();
    }

    public override void OnCreatedRoom()
    {
        if (Noisy) Debug.Log("PhotonCallback: OnCreatedRoom");
        // The host is set before RoomJoined is sent, so InRoom.Begin runs with the host already
        // assigned.
        DumbHostLink.SetInitialHostClient();
        Msg<RoomJoined>();
    }

    public override void OnJoinedRoom()
    {
        if (Noisy) Debug.Log("PhotonCallback: OnJoinedRoom");
        DumbHostLink.SetInitialHostClient();

        // NOTE OnPhotonPlayerConnected doesn't fire for myself (PhotonNetwork.player)
        OnPhotonPlayerConnectedImpl(PhotonNetwork.player);
        Msg<RoomJoined>();
    }

    public override void OnLeftRoom()
    {
        if (Noisy) Debug.Log("PhotonCallback: OnLeftRoom");
        // LeftRoom goes to the state first; the chat and upload cleanup follows after it.
        Msg<LeftRoom>();
        if (GUIManager.HasInstance)
        {
            GUIManager.Instance.Chat.Clear();
        }
        GmSyncUploadManager.OnLeftPhotonRoom();
    }

    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if (Noisy) Debug.Log("PhotonCallback: OnMasterClientSwitched. IsMe=" + (ReferenceEquals(newMasterClient, PhotonNetwork.player)));

        DumbHostLink.InstanceOrNull?.OnMasterClientSwitched();
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (Noisy) Debug.Log("PhotonCallback: OnPhotonPlayerConnected. IsMe=" + (ReferenceEquals(newPlayer, PhotonNetwork.player)));
        OnPhotonPlayerConnectedImpl(newPlayer);
    }

    private void OnPhotonPlayerConnectedImpl(PhotonPlayer newPlayer)
    {
        BoardSessionManager.OnClientConnected(newPlayer);
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        if (Noisy) Debug.Log("PhotonCallback: OnPhotonPlayerDisconnected. IsMe=" + (ReferenceEquals(otherPlayer,
                                                                                        PhotonNetwork.player)));
        BoardSessionManager.OnClientDisconnected(otherPlayer);
    }

    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        if (Noisy) Debug.Log("PhotonCallback: OnPhotonPlayerPropertiesChanged");

        // Not sent anymore all the time
        if (playerAndUpdatedProps != null)
        {
            // The array holds the player at index 0 and its changed properties at index 1.
            var player = (PhotonPlayer) playerAndUpdatedProps[0];
            var changedProps = (Hashtable) playerAndUpdatedProps[1];
            
            if (Noisy)    Debug.Log("OnPhotonPlayerPropertiesChanged Addendum: IsMe=" + ReferenceEquals(player, PhotonNetwork.player));

            BoardSessionManager.Instance.OnClientPhotonPropertiesChanged(player, changedProps);
        }
    }

    public override void OnPhotonCustomRoomPropertiesChanged(Hashtable props)
    {
        if (Noisy) Debug.Log("PhotonCallback: OnPhotonCustomRoomPropertiesChanged");
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        if (Noisy) Debug.Log("PhotonCallback: OnConnectionFail");
        // The traffic stats are read even when Noisy is off, but they are only printed when it is
        // on.
        var stats = PhotonNetwork.networkingPeer.TrafficStatsGameLevel;
        if (Noisy) {
            Debug.Log("PhotonCallback: OnConnectionFail" +
              "\nSTATS" +
              "\nLongestEventCallback: " + stats.LongestEventCallback +
              "\nTotalIncomingMessageCount: " + stats.TotalIncomingMessageCount +
              "\nTotalIncomingByteCount: " + stats.TotalIncomingByteCount +
              "\nTotalMessageCount: " + stats.TotalMessageCount +
              "\nTotalByteCount: " + stats.TotalByteCount +
              "\nSendOutgoingCommandsCalls: " + stats.SendOutgoingCommandsCalls +
              "\nDispatchIncomingCommandsCalls: " + stats.DispatchIncomingCommandsCalls +
              "\nLongestDeltaBetweenSending: " + stats.LongestDeltaBetweenSending +
              "\nLongestDeltaBetweenDispatching: " + stats.LongestDeltaBetweenDispatching +
              "\nLongestEventCallbackCode: " + stats.LongestEventCallbackCode +
              "\nTotalOutgoingMessageCount: " + stats.TotalOutgoingMessageCount +
              "\nLongestOpResponseCallbackOpCode: " + stats.LongestOpResponseCallbackOpCode +
              "\nLongestOpResponseCallback: " + stats.LongestOpResponseCallback +
              "\nEventCount: " + stats.EventCount +
              "\nEventByteCount: " + stats.EventByteCount +
              "\nResultCount: " + stats.ResultCount +
              "\nResultByteCount: " + stats.ResultByteCount +
              "\nOperationCount: " + stats.OperationCount +
              "\nOperationByteCount: " + stats.OperationByteCount +
              "\nTotalOutgoingByteCount: " + stats.TotalOutgoingByteCount)
              ;
        }

        // No message is sent here; states react to a drop only through OnDisconnectedFromPhoton.
        Debug.LogWarning("OnConnectionFail cause: " + cause);
    }

    public static bool TooManyConnectionsFromOnePlayer() {
        // Matches players by the part after the '#' in their user id, so several clients signed in
        // as one player each count, including this one.
        var thisPlayerShortId = PlayerPortionOfUserId(PhotonNetwork.player.UserId);
        int count = 0;
        foreach (PhotonPlayer player in PhotonNetwork.playerList) {
            if (PlayerPortionOfUserId(player.UserId) == thisPlayerShortId) {
                count++;
            }
        }

        // With JOIN_ROOM_RETRY_COUNT at 3, four matching connections return true and three return
        // false.
        return count > JOIN_ROOM_RETRY_COUNT;
    }

    // *********** CUSTOM CALLBACKS *************
    private void Ping()
    {
        // Sends Time.time to every other client in the room. InRoom.Update calls this every
        // _pingFrequency seconds.
        photonView.RPC("RPC_Pong", PhotonTargets.Others, Time.time);
    }

    /// <summary>
    /// The receiving handler has an empty body, so the message itself is the only effect.
    /// </summary>
    [PunRPC]
    private void RPC_Pong(float time)
    {
    }

    // ================================================
    private class PhotonConnected : Message {
    }

    private class PhotonDisconnected : Message {
    }

    private class RoomJoined : Message {
    }

    private class JoinRoomFailed : Message {
    }

    private class LeftRoom : Message {
    }

    private class ShutDown : Message {
    }

    private class SwitchToRoom : Message {
        public BoardGuid RoomId;
    }

    private class LeaveRoom : Message {
    }


    /// <summary>
    /// Starting state. Unlike the other disconnected states, it keeps retrying ConnectToPhoton on
    /// each disconnect once a room has been requested.
    /// </summary>
    public class InitialDisconnected : PhotonSimpleSingletonStateMBehaviour<PhotonConnectionManager>.State {
        public InitialDisconnected() {
            Listen<PhotonConnected>(On);
            Listen<SwitchToRoom>(On);
            Listen<ShutDown>(On);
            Listen<PhotonDisconnected>(On);
            Ignore<LeaveRoom>();

            // -1 means no connection attempt is running, so a PhotonDisconnected that arrives then
            // is ignored.
            _connectAttempt = -1;
        }

        private int _connectAttempt;

        public override void Begin() {
            Reset();
        }

        private void On(PhotonConnected msg) {
            Reset();
            SwitchState<Connected>();
        }

        private void On(SwitchToRoom msg) {
            _requestedRoom = msg.RoomId;
            _connectAttempt = 0; // we didn't find out why we're disconnected, but who cares.
            ConnectToPhoton();
        }

        private void On(ShutDown msg) {
            Reset();
            SwitchState<DeliberatelyDisconnected>();
        }

        private void On(PhotonDisconnected msg) {
            // Each failed attempt reconnects at once with no delay or limit, and the counter only
            // feeds the log line.
            if (_connectAttempt != -1) {
                Debug.Log($"Photon disconnect on attempt {_connectAttempt}. Retrying");
                _connectAttempt += 1;
                ConnectToPhoton();
            }
        }

        private void Reset() {
            _connectAttempt = -1;
        }
    }

    public class DeliberatelyDisconnected : PhotonSimpleSingletonStateMBehaviour<PhotonConnectionManager>.State {
        public DeliberatelyDisconnected() {
            Listen<SwitchToRoom>(On);
            Listen<PhotonConnected>(On);
            Ignore<PhotonDisconnected>();
            Ignore<ShutDown>();
            Ignore<LeaveRoom>();
        }

        /// <summary>
        /// Stores the target first, so Connected.Begin sees it after the connection succeeds and
        /// moves on to JoiningRoom.
        /// </summary>
        private static void On(SwitchToRoom msg) {
            _requestedRoom = msg.RoomId;
            ConnectToPhoton();
        }

        private void On(PhotonConnected msg) {
            SwitchState<Connected>();
        }
    }

    public class UnexpectedlyDisconnected : PhotonSimpleSingletonStateMBehaviour<PhotonConnectionManager>.State {
        public UnexpectedlyDisconnected() {
            Listen<PhotonConnected>(On);
            Listen<SwitchToRoom>(On);
            Ignore<PhotonDisconnected>();
            Ignore<ShutDown>();
            Ignore<LeaveRoom>();
        }

        private void On(PhotonConnected msg) {
            SwitchState<Connected>();
        }

        private static void On(SwitchToRoom msg) {
            _requestedRoom = msg.RoomId;
            ConnectToPhoton();
        }
    }

    /// <summary>
    /// Reached after any successful connect. Whether it stays or moves on depends on whether a room
    /// is still requested.
    /// </summary>
    public class Connected : PhotonSimpleSingletonStateMBehaviour<PhotonConnectionManager>.State
    {
        public Connected() {
            Listen<SwitchToRoom>(On);
            Listen<PhotonDisconnected>(On);
            Listen<ShutDown>(On);
            Ignore<PhotonConnected>();
            Ignore<LeaveRoom>();
        }

        /// <summary>
        /// Refilling the budget here gives a fresh join its 3 attempts. A state that enters
        /// JoiningRoom directly keeps whatever budget is left.
        /// </summary>
        public override void Begin() {
            // early-startup res to steer up the room
            if (_requestedRoom != BoardGuid.Empty) {
                _remainingRoomJoinRetries = JOIN_ROOM_RETRY_COUNT;
                SwitchState<JoiningRoom>();
            }
        }

        private void On(PhotonDisconnected msg) {
            SwitchState<UnexpectedlyDisconnected>();
        }

        private void On(SwitchToRoom msg) {
            _remainingRoomJoinRetries = JOIN_ROOM_RETRY_COUNT;
            _requestedRoom = msg.RoomId;
            SwitchState<JoiningRoom>();
        }

        private void On(ShutDown msg) {
            _requestedRoom = BoardGuid.Empty;
            SwitchState<DeliberatelyDisconnected>();
        }
    }

    public class JoiningRoom : PhotonSimpleSingletonStateMBehaviour<PhotonConnectionManager>.State
    {
        /// <summary>
        /// Set when a SwitchToRoom or LeaveRoom arrives while a join is in flight. The join that
        /// then completes is left instead of kept, and the next LeftRoom or PhotonConnected acts on
        /// the newest _requestedRoom.
        /// </summary>
        private bool _switchedDuringJoin;

        public JoiningRoom() {
            Listen<RoomJoined>(On);
            Listen<JoinRoomFailed>(On);
            Listen<PhotonConnected>(On);
            Listen<PhotonDisconnected>(On);
            Listen<SwitchToRoom>(On);
            Listen<ShutDown>(On);
            Listen<LeftRoom>(On);
            Listen<LeaveRoom>(On);
        }

        public override void Begin() {
            _switchedDuringJoin = false;
            Start();
        }

        /// <summary>
        /// Static and shared by Begin and the retry handlers. It throws when no room is requested,
        /// so every path into JoiningRoom must set _requestedRoom first.
        /// </summary>
        private static void Start() {
            if (_requestedRoom == BoardGuid.Empty) {
                throw new System.Exception($"JoiningBoard: requested board was null");
            }

            // The room is hidden, holds up to 16 players and publishes user ids, which
            // TooManyConnectionsFromOnePlayer and PhotonUserIdStringToIds rely on.
            var roomOptions = new RoomOptions {
                                                  MaxPlayers           = 16,
                                                  IsOpen               = true,
                                                  IsVisible            = false,
                                                  PublishUserId        = true
                                              };

            PhotonNetwork.playerName = BackendManager.Username;
            
            var myProps = new Hashtable {
                                            {"ClientVersion", 12},
                                            {"ClientMode", 1},
                                            {"PlayMode", PlayMode.Ids.FreeRoam}
                                        };

            PhotonNetwork.player.SetCustomProperties(myProps);
            PhotonNetwork.autoCleanUpPlayerObjects = true;
            // The room name is the board id's string. InRoom.Begin turns PhotonNetwork.room.Name
            // back into a BoardGuid, so the two must round-trip.
            PhotonNetwork.JoinOrCreateRoom(_requestedRoom.ToString(), roomOptions, null);
        }

        private void On(RoomJoined msg) {
            // A request changed during the join, so this room is left rather than entered; the
            // LeftRoom or PhotonConnected that follows restarts or ends the join.
            if (_switchedDuringJoin) {
                PhotonNetwork.LeaveRoom(true);
            }
            else {
                SwitchState<InRoom>();
            }
        }

        private void On(LeftRoom msg) {
            // After a LeaveRoom request the target is cleared, so nothing happens here and the
            // PhotonConnected handler below moves to Connected.
            if (_switchedDuringJoin && _requestedRoom != BoardGuid.Empty) {
                _switchedDuringJoin = false;
                Start();
            }
        }

        private void On(PhotonConnected msg) {
            if (_switchedDuringJoin) {
                // Someone asked us to leave and then come back right after we disconnect, most likely asking us to be
                // deliberately disconnected.
                _switchedDuringJoin = false;
                // LeaveRoom clears the target with default(BoardGuid), so it is compared the same
                // way here.
                if (_requestedRoom == default(BoardGuid)) {
                    SwitchState<Connected>();
                }
                else {
                    Start();
                }
            }
        }

        private void On(JoinRoomFailed msg) {
            // Starting from 3: the first failure leaves 2 and retries, the second leaves 1 and
            // retries, the third reaches 0 and gives up. That makes three join attempts in all.
            _remainingRoomJoinRetries--;
            if (_remainingRoomJoinRetries > 0)
            {
                Debug.Log($"Failed to join board. Retries remaining = {_remainingRoomJoinRetries}");
                Start();
            } else
            {
                SwitchState<UnexpectedlyDisconnected>();
            }
        }

        private void On(PhotonDisconnected msg) {
            // Spends from the same budget as failed joins, so a mix of disconnects and failures
            // still ends after three.
            _remainingRoomJoinRetries--;
            
            if (_remainingRoomJoinRetries > 0)
            {
                Debug.Log($"Failed to join board. Retries remaining = {_remainingRoomJoinRetries}");
                // That state reconnects and comes back to JoiningRoom, whose Begin keeps the
                // reduced budget.
                SwitchState<ReconnectingForJoinRoomRetry>();
            }
            else
            {
                SwitchState<UnexpectedlyDisconnected>();
            }
        }

        /// <summary>
        /// Only records the new target. The join already in flight finishes first, and the
        /// RoomJoined handler then leaves it.
        /// </summary>
        private void On(SwitchToRoom msg) {
            _requestedRoom = msg.RoomId;
            _switchedDuringJoin = true;
        }

        /// <summary>
        /// Clearing the target makes the follow-up handlers end in Connected rather than rejoining.
        /// </summary>
        private void On(LeaveRoom msg) {
            _requestedRoom = default(BoardGuid);
            _switchedDuringJoin = true;
        }

        private void On(ShutDown msg) {
            _requestedRoom = BoardGuid.Empty;
            SwitchState<DeliberatelyDisconnected>();
        }
    }

    public class ReconnectingForJoinRoomRetry : PhotonSimpleSingletonStateMBehaviour<PhotonConnectionManager>.State
    {
        public ReconnectingForJoinRoomRetry() {
            Listen<PhotonConnected>(On);
            Listen<PhotonDisconnected>(On);
            Listen<SwitchToRoom>(On);
            Listen<ShutDown>(On);
            Listen<LeaveRoom>(On);
        }

        /// <summary>
        /// This field is reset in Begin, so each visit starts without a pending leave.
        /// </summary>
        private bool _leave;

        /// <summary>
        /// Connects straight away on entry; a drop during this reconnect goes to
        /// UnexpectedlyDisconnected with no further retry.
        /// </summary>
        public override void Begin() {
            _leave = false;
            SystemMessage.DisplayInfoText("Retrying connection to realtime backend", 2.5f);
            ConnectToPhoton();
        }

        private void On(PhotonConnected msg) {
            // A LeaveRoom during the reconnect has cleared the target. Connected.Begin then finds
            // no room and stays, instead of JoiningRoom throwing on an empty target.
            if (_leave) {
                SwitchState<Connected>();
            }
            else {
                SwitchState<JoiningRoom>();
            }
        }

        private void On(PhotonDisconnected msg) {
            SwitchState<UnexpectedlyDisconnected>();
        }

        private void On(ShutDown msg) {
            _requestedRoom = BoardGuid.Empty;
            SwitchState<DeliberatelyDisconnected>();
        }

        /// <summary>
        /// Only swaps the target; JoiningRoom.Start picks it up after the reconnect.
        /// </summary>
        private void On(SwitchToRoom msg) {
            _requestedRoom = msg.RoomId;
        }

        private void On(LeaveRoom msg) {
            _requestedRoom = BoardGuid.Empty;
            _leave = true;
        }
    }

    public class InRoom : PhotonSimpleSingletonStateMBehaviour<PhotonConnectionManager>.State
    {
        /// <summary>
        /// Leave and disconnect are each issued at most once per visit; the flags also let the
        /// LeftRoom and PhotonDisconnected handlers tell a requested exit from an unexpected one.
        /// </summary>
        private bool _toldPhotonToLeave;
        private bool _toldPhotonToDisconnect;

        public InRoom() {
            Listen<LeftRoom>(On);
            Listen<SwitchToRoom>(On);
            Listen<PhotonDisconnected>(On);
            Listen<ShutDown>(On);
            Listen<LeaveRoom>(On);
            Ignore<RoomJoined>();
        }

        public override void Begin() {
            _toldPhotonToLeave = false;
            _toldPhotonToDisconnect = false;
            // Depends on the room name being the BoardGuid string passed to JoinOrCreateRoom.
            var boardId = new BoardGuid(PhotonNetwork.room.Name);
            BoardSessionManager.Instance.OnJoinedRoom(boardId);
        }

        public override void Update() {
            // ping stuff
            if (_lastPingTime < Time.time - _pingFrequency)
            {
                // For example, with _lastPingTime at 10 and Time.time at 13.5, 10 is below 10.5,
                // so a ping goes out and the timestamp becomes 13.5.
                _lastPingTime = Time.time;
                Parent.Ping();
            }
        }

        private void On(LeftRoom msg) {
            // After a shutdown request the LeftRoom is ignored, and the PhotonDisconnected that
            // follows decides the next state.
            if (!_toldPhotonToDisconnect) {
                SwitchState<WaitingOnPhotonPostLeavingRoom>();
            }
        }

        private void On(PhotonDisconnected msg) {
            // Only a disconnect this state asked for counts as deliberate and clears the target.
            // Any other drop keeps _requestedRoom for a later reconnect.
            if (_toldPhotonToDisconnect) {
                _requestedRoom = BoardGuid.Empty;
                BoardSessionManager.InstanceOrNull?.OnLeftRoomWontRejoin();
                SwitchState<DeliberatelyDisconnected>();
            }
            else {
                SwitchState<UnexpectedlyDisconnected>();
            }
        }

        private void On(SwitchToRoom msg) {
            // Once a leave or disconnect is in flight, further switches are dropped. Otherwise the
            // new target is kept, so WaitingOnPhotonPostLeavingRoom rejoins it after the leave.
            if (!_toldPhotonToLeave && !_toldPhotonToDisconnect) {
                _toldPhotonToLeave = true;
                _requestedRoom = msg.RoomId;
                PhotonNetwork.LeaveRoom(true);
            }
        }

        private void On(ShutDown msg) {
            if (!_toldPhotonToDisconnect) {
                _toldPhotonToDisconnect = true;
                _requestedRoom = BoardGuid.Empty;
                PhotonNetwork.Disconnect();
            }
        }

        /// <summary>
        /// Unlike SwitchToRoom this is not guarded, so a repeat request calls LeaveRoom again. The
        /// cleared target sends WaitingOnPhotonPostLeavingRoom on to Connected.
        /// </summary>
        private void On(LeaveRoom msg) {
            _toldPhotonToLeave = true;
            _requestedRoom = default(BoardGuid);
            PhotonNetwork.LeaveRoom(true);
        }
    }

    public class WaitingOnPhotonPostLeavingRoom : PhotonSimpleSingletonStateMBehaviour<PhotonConnectionManager>.State
    {
        public WaitingOnPhotonPostLeavingRoom() {
            Listen<PhotonConnected>(On);
            Listen<PhotonDisconnected>(On);
            Listen<SwitchToRoom>(On);
            Listen<ShutDown>(On);
            Listen<RoomJoined>(On);

            _nextRetryTime = -1f;
        }

        private int _connectAttempts;
        /// <summary>
        /// Above zero, this is the Time.time at which Update reconnects; -1 means no retry is
        /// scheduled.
        /// </summary>
        private float _nextRetryTime;

        public override void Begin() {
            // Begin only resets counters and connects nothing; the state waits for a
            // PhotonConnected or PhotonDisconnected message.
            _connectAttempts = RECONNECT_RETRY_COUNT;
            _nextRetryTime = -1f;
        }

        public override void Update() {
            // Fires once per scheduled time and clears it, so each PhotonDisconnected schedules at
            // most one reconnect.
            if (_nextRetryTime > 0f && _nextRetryTime < Time.time) {
                _nextRetryTime = -1;
                _connectAttempts--;
                ConnectToPhoton();
            }
        }

        private void On(PhotonConnected msg) {
            if (_requestedRoom == BoardGuid.Empty) {
                SwitchState<Connected>();
                return;
            }
            // Refills the join budget with the reconnect count, 10, rather than
            // JOIN_ROOM_RETRY_COUNT.
            _remainingRoomJoinRetries = RECONNECT_RETRY_COUNT;
            SwitchState<JoiningRoom>();
        }

        private void On(SwitchToRoom msg) {
            _requestedRoom = msg.RoomId;
        }

        private void On(PhotonDisconnected msg) {
            BoardSessionManager.InstanceOrNull?.OnLeftRoomMayRejoin();
            // Starting at 10, retries are scheduled while the count is 0 or more, which gives
            // eleven reconnects three seconds apart; the drop after the count reaches -1 gives up.
            if (_connectAttempts >= 0) {
                _nextRetryTime = Time.time + TIME_BETWEEN_RECONNECT_RETRIES;
            }
            else {
                SwitchState<UnexpectedlyDisconnected>();
            }
        }

        private void On(ShutDown msg) {
            _requestedRoom = BoardGuid.Empty;
            BoardSessionManager.InstanceOrNull?.OnLeftRoomWontRejoin();
            SwitchState<DeliberatelyDisconnected>();
        }

        // ReSharper disable once UnusedParameter.Local
        private static void On(RoomJoined msg) {
            // A RoomJoined in this state throws instead of being handled.
            throw new System.Exception("Well shit, we did have to handle this!");
        }
    }
}
