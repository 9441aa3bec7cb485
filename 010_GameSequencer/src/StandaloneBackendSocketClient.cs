/*
 * Keeps one WebSocket link to a backend through a message-driven state machine with Disconnected,
 * Connecting and Connected states. Requests sit in a slot list that reuses freed indices and is
 * keyed by id. They are sent at once when connected, or resent when Connected begins, and removed
 * on reply, timeout or failed send. Socket callbacks parse binary frames into broadcasts (negative
 * id) or replies and push them into lock-guarded queues, which Connected.Update drains on the
 * frame loop. After a close, Connecting rotates servers and retries a fixed number of times before
 * dropping to Disconnected and erroring every pending request.
 */
using GarteTro;
using System;
using System.Collections.Generic;
using Bounce;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

public class StandaloneBackendSocketClient : StateMBehaviour<StandaloneBackendSocketClient>
{
#region Constants
    /// <summary>
    /// Indicates how long should any request waits to be sent before be timed out
    /// </summary>
    public const float DEFAULT_TIMEOUT = 15f;

    /// <summary>
    /// Indicates how much time between 2 heartbeat messages (so the connection is not dropped for inactivity)
    /// </summary>
    const float HEARTBEAT_DELAY = 3;

    const char REQUEST_MESSAGE_SPLIT_TOKEN = '#';

    const char BROADCAST_MESSAGE_SPLIT_TOKEN = '$';

    /// <summary>
    /// Seconds Connecting waits after a repeated close before calling TryConnect again, measured
    /// against Time.time.
    /// </summary>
    const float DELAY_BETWEEN_RECONNECT_ATTEMPTS = 3;

    /// <summary>
    /// After the first close there is one immediate retry on the next server; with 10, closes two
    /// to eleven each schedule a delayed retry and the twelfth close gives up.
    /// </summary>
    const int RECONNECT_RETRY_COUNT = 10;
#endregion

#region Instance Data
    /// <summary>
    /// Lookup used when a reply arrives; holds the same requests as the non-null slots of
    /// _requests.
    /// </summary>
    private readonly Dictionary<long, IWsRequest> _requestsById = new Dictionary<long, IWsRequest>();

    /// <summary>
    /// Slots are nulled rather than removed, so each live request's Index stays valid while the
    /// list never shrinks.
    /// </summary>
    private readonly List<IWsRequest> _requests = new List<IWsRequest>();

    /// <summary>
    /// Indices of null slots in _requests; EnqueueRequest takes one of these before growing the
    /// list.
    /// </summary>
    private readonly StackList<int> _holes = new StackList<int>();

    /// <summary>
    /// Guards the static reply queue _queue, which socket callbacks fill and DeliverInboundRequests
    /// drains.
    /// </summary>
    private object _queueLock = new object();
    
    /// <summary>
    /// JSON broadcasts produced while not connected; Connected.Begin sends and clears them,
    /// ClearAllRequestsAndMessages drops them.
    /// </summary>
    private readonly List<string> _pendingMsgs = new List<string>();

    private readonly Queue<IWsMsg> _inboundBroadcastMsgQueue = new Queue<IWsMsg>();

    private object _inboundBroadcastMsgQueueLock = new object();

    /// <summary>
    /// Reused buffer so listeners run after the lock is released instead of while holding it.
    /// </summary>
    private readonly List<IWsMsg> _dequeuedBroadcastMsgs = new List<IWsMsg>(100);

    /// <summary>
    /// Requests whose SendAsync reported failure; handed to OnSendFailed on the frame loop so
    /// retries and callbacks happen there.
    /// </summary>
    private readonly Queue<IWsRequest> _sendFailedQueue = new Queue<IWsRequest>(10);
    private readonly List<IWsRequest> _sendFailedDequeued = new List<IWsRequest>(10);
    private object _sendFailedQueueLock = new object();

    /// <summary>
    /// Assigned only when Connecting sees a successful open and reset to null in Disconnected;
    /// RequestSwitchServer compares its address.
    /// </summary>
    private ConnectInfo _connectInfo;

    /// <summary>
    /// Keyed by the concrete message type; every value is the BroadcastListeners&lt;T&gt; created
    /// by GetListeners for that same T.
    /// </summary>
    private Dictionary<Type, BackendSocketClient.BroadcastListeners> _broadcastListeners = new Dictionary<Type, BackendSocketClient.BroadcastListeners>();

    /// <summary>
    /// Remembered while offline so Connected.Begin can resubscribe with force after each connect.
    /// </summary>
    private NGuid _currentCampaignSubscription;
    private NGuid _currentBoardSubscription;
    
    /// <summary>
    /// Replaced on every TryConnect; event handlers compare the sender with it to drop events from
    /// earlier sockets.
    /// </summary>
    private WebSocketSharp.WebSocket _websocket;
    /// <summary>
    /// Starts at 0, so the first Connected update sends a heartbeat at once.
    /// </summary>
    private float _nextHeartbeatTime;
#endregion

#region Instance Events
    public event Action OnOpen;
    public event Action OnLostConnection;
    public event Action OnClose;
#endregion

#region Instance Properties
    private bool IsConnected => CurrentStateIs<Connected>();
#endregion

#region Lifecycle
    protected override void OnInit()
    {
        // Static, persistent buffer reused by Send for every request; OnDestroy disposes it.
        _tmpMessageData = new NativeList<byte>(1024, Allocator.Persistent);

        AddState<Disconnected>(defaultState: true);
        AddState<Connecting>();
        AddState<Connected>();
    }

    private void OnDestroy()
    {
        ClearEvents();
        _tmpMessageData.Dispose();
    }

    protected override void OnUpdate()
    {
        // Runs in every state, so requests queued while disconnected can still time out.
        HandleTimeouts();
    }
    #endregion

    #region API
    /// <summary>
    /// Reconnects and creates a new user session
    /// </summary>
    public void RequestSwitchServer(string serverAddr, Action onConnectedCallback = null)
    {
        // While disconnected _connectInfo is null, so a null serverAddr also matches and the
        // callback runs without any connection attempt.
        if (_connectInfo?.ServerAddr == serverAddr)
        {
            onConnectedCallback?.Invoke();
            return;
        }

        // Disconnected turns this into a switch to Connecting; Connected stores it as the next
        // target and closes the current socket.
        Msg(new SwitchServer(serverAddr, BackendManager.SessionId, onConnectedCallback));
    }
    
    /// <summary>
    /// Returns true only when already disconnected; otherwise posts a SwitchServer with null Info,
    /// which makes Connected.OnClosed go to Disconnected once the socket closes.
    /// </summary>
    public bool Disconnect()
    {
        if (CurrentStateIs<Disconnected>())
        {
            return true;
        }

        Msg(new SwitchServer());
        return false;
    }

    public void SetCampaignSubscription(NGuid campaignId, bool force = false)
    {
        // force is used by Connected.Begin to resubscribe an unchanged id after a reconnect.
        if (campaignId != _currentCampaignSubscription || force)
        {
            // Offline, the id is only stored; the server-side change happens when Connected.Begin
            // forces it.
            if (!IsConnected)
            {
                _currentCampaignSubscription = campaignId;
            }
            
            // NGuid.Empty means unsubscribe from the current campaign; the stored id is cleared in
            // the success callback.
            if (campaignId == NGuid.Empty)
            {
                Api3.UnsubscribeFromCampaignEvents(_currentCampaignSubscription, (x) =>
                {
                    _currentCampaignSubscription = campaignId;
                }, ex =>
                {
                    Debug.LogWarning("Failed to set campaign subscription");
                    // Closing the socket on failure feeds HasClosed into the state machine, so
                    // Connected reconnects and resubscribes.
                    _websocket.CloseAsync();
                });

                return;
            }

            _currentCampaignSubscription = campaignId;
            Api3.SubscribeToCampaignEvents(campaignId, (x) => { }, ex =>
            {
                Debug.LogWarning("Failed to set campaign subscription");
                _websocket.CloseAsync();
            });
        }

    }

    private void SetBoardSubscription(NGuid boardId, bool force = false)
    {
        if (boardId != _currentBoardSubscription || force)
        {
            Debug.Log("FuckSpoon: " + boardId.ToString());
            // Captured before the offline overwrite so the unsubscribe below can still name the
            // previous board.
            var oldBoardId = _currentBoardSubscription;
            if (!IsConnected)
            {
                _currentBoardSubscription = boardId;
            }

            if (boardId == NGuid.Empty)
            {
                Api3.UnsubscribeFromBoardEvents(oldBoardId, (x) =>
                {
                    _currentBoardSubscription = boardId;
                }, ex =>
                {
                    Debug.LogWarning("Failed to set board subscription");
                    _websocket.CloseAsync();
                });

                return;
            }

            _currentBoardSubscription = boardId;
            Api3.SubscribeToBoardEvents(boardId, (x) => { }, ex =>
            {
                Debug.LogWarning("Failed to set board subscription");
                _websocket.CloseAsync();
            });
        }
    }
#endregion

#region websocket event handlers
    /// <summary>
    /// Socket event handlers only post messages; the states react to them in their Update on the
    /// frame loop.
    /// </summary>
    private void OnOpenHandler(object sender, EventArgs args)
    {
        if (sender == _websocket)
        {
            Msg<HasConnected>();
        }
    }

    private void OnCloseHandler(object sender, WebSocketSharp.CloseEventArgs args)
    {
        if (sender == _websocket)
        {
            Msg<HasClosed>();
        }
    }

    private void OnErrorHandler(object sender, WebSocketSharp.ErrorEventArgs args)
    {
        if (sender == _websocket)
        {
            Msg<HasErrored>(new HasErrored() {Exception = args.Exception, ErrorMessage = args.Message});
        }
    }

    /// <summary>
    /// Binary frame layout is a header, an int id, then payload. A negative id is a broadcast of
    /// kind -id, so -7 decodes as kind 7; other ids are replies.
    /// </summary>
    private unsafe void OnMessageHandler(object sender, WebSocketSharp.MessageEventArgs args)
    {
        if (args.IsPing)
        {
            Debug.Log("WS_PING!");
            return;
        }
        
        byte[] data;
        if (args.IsBinary)
        {
            Debug.LogWarning("BackendSocketConnection: woop! got a binary message!");
            try
            {
                data = args.RawData;
                // A zero-length binary frame is treated as the heartbeat answer and carries
                // nothing else.
                if (data.Length == 0)
                {
                    Debug.Log($"BackendSocketConnection: Got heartbeat reply");
                }
                else
                {
                    // The array is pinned and wrapped without copying, so the NativeArray view is
                    // valid only inside this block; replies therefore keep the byte array and
                    // cursor, not the view.
                    fixed (byte* ptr = data)
                    {
                        NativeArray<byte> dataByteView = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<byte>(
                            ptr, data.Length,
                            Allocator.None);
    
                        int cursor = 0;
                        if (!Wrangle.EnsureHeader(dataByteView, ref cursor))
                        {
                            Debug.LogWarning($"BackendSocketConnection: Invalid message version {dataByteView[0]}");
                            return;
                        }
                    
                        if (!Wrangle.Read(dataByteView, ref cursor, out int msgId))
                        {
                            Debug.LogWarning("BackendSocketConnection: failed to read message id");
                            return;
                        }
    
                        if (msgId < 0)
                        {
                            // This is a broadcast message
                            var message = Api3.DecodeMessage(-msgId, dataByteView, ref cursor);
                            if (message == null)
                            {
                                Debug.LogWarning("BackendSocketConnection: Incorrect field count for message");
                            }
                            else
                            {
                                lock (_inboundBroadcastMsgQueueLock)
                                {
                                    _inboundBroadcastMsgQueue.Enqueue(message);
                                }
                            }
                            
                            return;
                        }
                        
                        // Keeps the cursor just past the id, so the request's OnMessage resumes
                        // parsing from there on the frame loop.
                        var holder = (id: (long) msgId, data, cursor);
                        lock (_queueLock)
                        {
                            _queue.Enqueue(holder);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"BackendSocketConnection: error parsing message\nvvvvvvvvvvvvvvv\n{ex.Message}\n^^^^^^^^^^^^^^^");
            }
            
            return;
        }

        // Text frames carry nothing this client reads.
        if (args.IsText)
        {
            Debug.Log("BackendSocketConnection: Ignoring a text message");
        }

    }
#endregion

    #region Register/UnregisterFromBroadcast API
    /// <summary>
    /// Creates the listener set on first use; the cast holds because only this method stores
    /// entries, under the key typeof(T).
    /// </summary>
    private BackendSocketClient.BroadcastListeners<T> GetListeners<T>() where T : IWsMsg
    {
        Type msgType = typeof(T);
        BackendSocketClient.BroadcastListeners<T> listeners;

        if (_broadcastListeners.TryGetValue(msgType, out var typedListeners))
        {
            listeners = (BackendSocketClient.BroadcastListeners<T>)typedListeners;
        }
        else
        {
            listeners = new BackendSocketClient.BroadcastListeners<T>();
            _broadcastListeners[msgType] = listeners;
        }

        return listeners;
    }

    /// <summary>
    /// Matches only the exact runtime type, so listeners registered for a base type do not receive
    /// derived messages.
    /// </summary>
    private bool TryGetExistingListenersForMessage(IWsMsg msg, out BackendSocketClient.BroadcastListeners listeners)
    {
        Type msgType = msg.GetType();

        if (_broadcastListeners.TryGetValue(msgType, out var typedListeners))
        {
            listeners = typedListeners;
            return true;
        }

        listeners = null;
        return false;
    }

    public void RegisterForBroadcast<T>(IBroadcastListener<T> listener) where T : IWsMsg
    {
        var listeners = GetListeners<T>();
        listeners.Add(listener);
    }

    /// <summary>
    /// Goes through GetListeners, so unregistering an unknown type leaves an empty set in the
    /// dictionary.
    /// </summary>
    public void UnregisterFromBroadcast<T>(IBroadcastListener<T> listener) where T : IWsMsg
    {
        var listeners = GetListeners<T>();
        listeners.Remove(listener);
    }
#endregion

#region Sent/Received messages queue management
    /// <summary>
    /// Called on the frame loop from DeliverInboundRequests with requests whose send reported
    /// failure.
    /// </summary>
    private void OnSendFailed(IWsRequest request)
    {
        if (request == null)
        {
            Debug.LogWarning("OnSendFailed was passed a null request. Weird");
            return;
        }

        if (request.ShouldRetryCallback != null && request.ShouldRetryCallback(new WsRequestFailure()))
        {
            Debug.Log("WsRequest has asked to be retried");
            // The retry reuses the same request, slot and id; it is only written to the socket
            // again.
            ResendRequest(request);
        }
        else
        {
            request.ExceptionCallback(new Exception("Send Failed"));   
            // Removes only if the id still maps to this same object, so a request already ended by
            // reply or timeout, or cleared on disconnect, is not freed twice.
            if (_requestsById.TryGetValue(request.Id, out var live) && live == request)
                RemoveRequest(request);
        }

    }

    /// <summary>
    /// This method will clear all request and any request awaiting for response will be given an exception and never be called otherwise.
    /// This means that eventually every Action callback passed throughout a Request will be called once
    /// </summary>
    private void ErrorAndClearAllRequests()
    {
        // Snapshot taken before clearing, so the loop is unaffected if a callback touches the
        // emptied collections.
        var requests = _requests.ToArray();
        
        _requestsById.Clear();
        _requests.Clear();
        _holes.Clear();
        
        var requestCount = requests.Length;
        for (int iReq = 0; iReq < requestCount; iReq++)
        {
            var request = requests[iReq];
            if(request == null)
                continue;
            
            // A throwing callback is swallowed so the remaining requests still get their error,
            // and finally still returns each request's internals.
            try
            {
                request.ExceptionCallback?.Invoke(new Exception("Socket disconnected"));
            }
            catch
            {
                
            }
            finally
            {
                request.ReturnInternalsToPools();
            }
        }
    }

    private void HandleTimeouts()
    {
        // Removal only nulls a slot, so the cached count and indices stay valid while requests
        // time out inside the loop.
        var time = Time.time;
        for (int iRequest = 0, count = _requests.Count; iRequest < count; iRequest++)
        {
            var request = _requests[iRequest];
            if(request == null)
                continue;

            if (time > request.Deadline)
            {
                request.ExceptionCallback(new TimeoutException());
                RemoveRequest(request);
            }
        }
    }

    private void DeliverInboundBroadcastMessages()
    {
        // Messages are moved out under the lock and dispatched afterwards.
        lock (_inboundBroadcastMsgQueueLock)
        {
            while (_inboundBroadcastMsgQueue.Count > 0)
            {
                _dequeuedBroadcastMsgs.Add(_inboundBroadcastMsgQueue.Dequeue());
            }
        }

        var count = _dequeuedBroadcastMsgs.Count;
        for (var i = 0; i < count; i++)
        {
            var msg = _dequeuedBroadcastMsgs[i];
            if (TryGetExistingListenersForMessage(msg, out var listeners))
            {
                listeners.OnBroadcastMessage(msg);
                
                msg.ReturnToPool();
            }
        }

        _dequeuedBroadcastMsgs.Clear();
    }

    private void DeliverInboundRequests()
    {
        // Failed sends are handled before replies, so a retried or failed request is settled
        // before any reply for its id is looked up.
        lock (_sendFailedQueueLock)
        {
            while (_sendFailedQueue.Count > 0)
            {
                _sendFailedDequeued.Add(_sendFailedQueue.Dequeue());
            }
        }

        var sendFailedCount = _sendFailedDequeued.Count;
        for (var i1 = 0; i1 < sendFailedCount; i1++)
        {
            OnSendFailed(_sendFailedDequeued[i1]);
        }
        _sendFailedDequeued.Clear();

        lock (_queueLock)
        {
            while (_queue.Count > 0)
            {
                _dequeued.Add(_queue.Dequeue());
            }
        }

        var count = _dequeued.Count;
        for (var i = 0; i < count; i++)
        {
            // offset is the cursor saved by OnMessageHandler just past the id.
            var (id, data, offset) = _dequeued[i];
            if (_requestsById.TryGetValue(id, out var request))
            {
                try
                {
                    request.OnMessage(data, offset);
                }
                finally
                {
                    // The request is removed even if OnMessage throws, so one reply ends the
                    // request.
                    RemoveRequest(request);
                }
            }
            else
            {
                // Reached when a reply arrives after a timeout, a failed send or a clear has
                // removed its id.
                Debug.Log($"BackendSocketConnection: Didnt find the request. Maybe it timed out already [{id}]");
            }
        }
        
        _dequeued.Clear();
    }

    /// <summary>
    /// Request.Index must still point at this request's slot; the index goes back to _holes for
    /// reuse.
    /// </summary>
    private void RemoveRequest(IWsRequest request)
    {
        var index = request.Index;
        _holes.Add(index);
        _requests[index] = null;
        _requestsById.Remove(request.Id);
        
        request.ReturnInternalsToPools();
    }

    private void ResendRequest(IWsRequest request)
    {
        Send(request);
    }
#endregion

#region Send API
    /// <summary>
    /// Starting point where all Requests go to be sent
    /// </summary>
    private WsRequestHandle EnqueueRequest<O, I>(WsRequest<O, I> request)
        where O : WsRequestMsg, new()
        where I : WsResponseMsg, new()
    {
        // Ids must be positive; the receive path treats negative ids as broadcasts.
        BDebug.AssertHard(request.Id > 0);

        if (_holes.Count > 0)
        {
            var index = _holes.Pop();
            request.Index = index;
            _requests[index] = request;
        }
        else
        {
            var index = _requests.Count;
            _requests.Add(request);
            request.Index = index;
        }
        
        _requestsById[request.Id] = request;

        // When not connected the request just waits in its slot; Connected.Begin sends every
        // non-null slot.
        if (IsConnected)
        {
            Send(request);
        }

        return new WsRequestHandle(request.Id);
    }

    private void EnqueueMessage<T>(T msg) where T : IWsMsg
    {
        BDebug.AssertHard(msg.MsgId > 0);
        // Serialised with JsonUtility, so only fields Unity can serialise reach the server.
        var json = JsonUtility.ToJson(msg);

        if (IsConnected)
        {
            SendBroadcast(json);
        }
        else
        {
            _pendingMsgs.Add(json);
        }
    }

    private void Send(IWsRequest request)
    {
        // The shared buffer is cleared, filled and copied by ToArray before SendAsync, so the next
        // Send can reuse it.
        _tmpMessageData.Clear();
        request.Write(_tmpMessageData);
        
        // The completion callback may run off the frame loop, so SendComplete only queues failures
        // under a lock.
        _websocket.SendAsync(_tmpMessageData.ToArray(), (ss) => SendComplete(request, ss));
    }

    private void SendBroadcast(string json)
    {
        _websocket.SendAsync(json, (ss) =>
        {
            if (!ss)
            {
                Debug.LogWarning("Broadcast message lost");
            }
        });
    }

    private void SendComplete(IWsRequest request, bool sendSucceeded)
    {
        if (!sendSucceeded)
        {
            lock (_sendFailedQueueLock)
            {
                _sendFailedQueue.Enqueue(request);
            }
        }
    }

    public void Broadcast<T>(T msg) where T : IWsMsg
    {
        EnqueueMessage(msg);
    }

    /// <summary>
    /// Unlike ErrorAndClearAllRequests, this drops requests without calling their exception
    /// callbacks.
    /// </summary>
    private void ClearAllRequestsAndMessages()
    {
        _requestsById.Clear();
        _requests.Clear();
        _holes.Clear();
        _pendingMsgs.Clear();
    }

    private void ClearEvents()
    {
        OnOpen = null;
        OnLostConnection = null;
        OnClose = null;
    }
#endregion
    
    #region Message Objects
    /// <summary>
    /// Carries the next connection target; the parameterless form leaves Info null, which Connected
    /// treats as a disconnect request.
    /// </summary>
    private class SwitchServer : Message
    {
        public readonly ConnectInfo Info;
        public readonly Action OnConnectedCallback;

        public SwitchServer(string serverAddr, NGuid sessionId, Action onConnectedCallback = null, bool connectSyncronously = false)
        {
            Info = new ConnectInfo(serverAddr, sessionId);
            OnConnectedCallback = onConnectedCallback;
        }

        public SwitchServer(ConnectInfo info, Action onConnectedCallback = null)
        {
            Info = info;
            OnConnectedCallback = onConnectedCallback;
        }

        public SwitchServer()
        {
        }
    }
    
    private class HasErrored : Message
    {
        public Exception Exception;
        public string ErrorMessage;
    }

    private class HasConnected : Message
    {
    }

    private class HasClosed : Message
    {
    }
    #endregion

    #region States
    /// <summary>
    /// A SwitchServer moves to Connecting and is passed to its Begin; a late HasClosed from the
    /// last socket is ignored.
    /// </summary>
    private class Disconnected : State
    {
        public Disconnected()
        {
            ListenAndSwitch<SwitchServer, Connecting, SwitchServer>();
            Ignore<HasClosed>();
        }

        /// <summary>
        /// Only drops the socket reference and target; it does not close the socket before raising
        /// OnClose.
        /// </summary>
        public override void Begin()
        {
            Parent._websocket = null;
            Parent._connectInfo = null;
            Parent.OnClose?.Invoke();
        }
    }

    /// <summary>
    /// Socket events only set flags here; Update acts on them so connection, retry and failure
    /// happen on the frame loop.
    /// </summary>
    private class Connecting : State<SwitchServer>
    {
        private SwitchServer _switchRequest;
        private bool _hasConnected = false;
        private bool _hasClosed = false;
        
        public Connecting()
        {
            Listen<HasConnected>(On);
            Listen<HasClosed>(On);
            Listen<HasErrored>(On);
        }

        private float _retryTime = -1;
        private int _retriesRemaining = -1;
        
        /// <summary>
        /// Clearing the counters sets _retriesRemaining to -1, which marks that no close has been
        /// seen for this target yet.
        /// </summary>
        public override void Begin(SwitchServer connectInfo)
        {
            _switchRequest = connectInfo;
            _retriesRemaining = -1;
            _retryTime = -1;
            _hasClosed = false;
            _hasConnected = false;

            TryConnect();
        }

        private void TryConnect()
        {
            // Handlers are removed before Close so the old socket's close does not post a
            // HasClosed that Update would read as a failure.
            if (Parent._websocket != null)
            {
                Parent._websocket.OnClose -= Parent.OnCloseHandler;
                Parent._websocket.OnMessage -= Parent.OnMessageHandler;
                Parent._websocket.OnError -= Parent.OnErrorHandler;
                Parent._websocket.OnOpen -= Parent.OnOpenHandler;
                Parent._websocket.Close();
            }

            var info = _switchRequest.Info;
            var wsServerAddr = info.ServerAddr.Replace("http", "ws") + "/api/redeem_session";
            Parent._websocket = new WebSocketSharp.WebSocket(wsServerAddr);
            Parent._websocket.SetCookie(new WebSocketSharp.Net.Cookie("session", info.SessionId.ToString()));
            Parent._websocket.OnClose += Parent.OnCloseHandler;
            Parent._websocket.OnMessage += Parent.OnMessageHandler;
            Parent._websocket.OnError += Parent.OnErrorHandler;
            Parent._websocket.OnOpen += Parent.OnOpenHandler;

            Parent._websocket.ConnectAsync();
        }
        
        public override void Update()
        {
            // _connectInfo must be set before SwitchState because Connected.Begin reads it; the
            // caller's callback runs after the switch.
            if (_hasConnected)
            {
                var request = _switchRequest;
                _hasConnected = false;
                Parent._connectInfo = request.Info;
                SwitchState<Connected>();
                request.OnConnectedCallback?.Invoke();
                
                return;
            }
            
            // A positive _retryTime means a delayed retry is scheduled; it is reset to -1 before
            // reconnecting.
            if (_retryTime > 0 && _retryTime < Time.time)
            {
                _retryTime = -1f;
                TryConnect();
                return;
            }

            if (_hasClosed)
            {
                _hasClosed = false;
                if (_retriesRemaining == -1)
                {
                    // First close: pending requests fail, the next server is picked and tried at
                    // once, then the retry count runs.
                    _retriesRemaining = StandaloneBackendSocketClient.RECONNECT_RETRY_COUNT;
                    Parent.ErrorAndClearAllRequests();
                    PickAServer();
                    
                    // PickAServer may already have switched to Disconnected when no servers are
                    // active.
                    if (Parent.CurrentStateIs<Connecting>())
                        TryConnect();
                    return;
                }
                
                if (_retriesRemaining == 0)
                {
                    Parent.ErrorAndClearAllRequests();
                    SwitchState<Disconnected>();
                    return;
                }

                // Each later close uses one retry and schedules TryConnect after
                // DELAY_BETWEEN_RECONNECT_ATTEMPTS.
                _retriesRemaining--;
                _retryTime = Time.time + DELAY_BETWEEN_RECONNECT_ATTEMPTS;
            }
        }

        /// <summary>
        /// Moves to the next scanned server after the current address and keeps the session id and
        /// callback; with no active servers it fails everything and disconnects.
        /// </summary>
        private void PickAServer()
        {
            if (ServerScanner.HasActiveServers)
            {
                var currentInfo = _switchRequest.Info;
                var nextServer = ServerScanner.GetNextServerAfter(currentInfo.ServerAddr);
                _switchRequest = new SwitchServer(nextServer, currentInfo.SessionId, _switchRequest.OnConnectedCallback);
                ServerScanner.RequestScan();
            }
            else
            {
                Parent.ErrorAndClearAllRequests();
                SwitchState<Disconnected>();
            }
        }
        
        private void On(HasConnected msg)
        {
            _hasConnected = true;
        }

        private void On(HasClosed msg)
        {
            _hasClosed = true;
        }

        private void On(HasErrored msg)
        {
            Debug.LogWarning($"OnError: {msg.Exception?.ToString()}");
        }
    }

    /// <summary>
    /// In this state the connection to the backend is active and any SwitchServer message sent will either be ignored or immediatly set next state
    /// </summary>
    private class Connected : State
    {
        /// <summary>
        /// Target for the next connection; Begin sets it to the current target so a plain drop
        /// reconnects there, SwitchServer replaces it, and a null Info leads to Disconnected.
        /// </summary>
        private SwitchServer _nextConnection;
        private bool _hasClosed = false;

        public Connected()
        {
            Listen<HasClosed>(On);
            Listen<HasErrored>(On);
            Listen<SwitchServer>(On);
            Ignore<HasConnected>();
        }

        public override void Begin()
        {
            Debug.Log("## CONNECTED TO: " + Parent._connectInfo.ServerAddr);
            _hasClosed = false;
            _nextConnection = new SwitchServer(Parent._connectInfo);
            
            Parent.OnOpen?.Invoke();
            // Forcing both subscriptions resends them on every connect, including ones stored
            // while offline.
            Parent.SetCampaignSubscription(Parent._currentCampaignSubscription, force: true);
            Parent.SetBoardSubscription(Parent._currentBoardSubscription, force: true);

            var broadcastCount = Parent._pendingMsgs.Count;
            Debug.Log($"Sending {broadcastCount} broadcast messages that were enqueued before the connection was established");
            for (var iMsg = 0; iMsg < broadcastCount; iMsg++)
            {
                Parent.SendBroadcast(Parent._pendingMsgs[iMsg]);
            }
            Parent._pendingMsgs.Clear();

            // Includes requests kept from a connection that dropped with an unchanged target, so
            // they are written again on the new socket.
            var requestCount = Parent._requests.Count;
            Debug.Log($"Sending {requestCount} requests that were enqueued before the connection was established");
            for (var iRequest = 0; iRequest < requestCount; iRequest++)
            {
                var request = Parent._requests[iRequest];
                if (request == null)
                    continue;

                Parent.Send(request);
            }
        }

        public override void Update()
        {
            if (_hasClosed)
            {
                OnClosed();
                return;
            }


            if (Parent._nextHeartbeatTime < Time.time)
            {
                Parent._nextHeartbeatTime = Time.time + StandaloneBackendSocketClient.HEARTBEAT_DELAY;
                // Plain text heartbeat sent every HEARTBEAT_DELAY seconds; its send result is
                // ignored.
                Parent._websocket.SendAsync("{ \"MsgKind\": -1 }", x =>
                {
                });
            }

            // Replies and broadcasts are dispatched only in this state; while reconnecting they
            // wait in their queues.
            Parent.DeliverInboundRequests();
            Parent.DeliverInboundBroadcastMessages();
        }

        /// <summary>
        /// With an unchanged target the requests survive for Begin to resend; with a new target
        /// they and pending broadcasts are dropped.
        /// </summary>
        private void OnClosed()
        {
            Debug.Log("OnClosed 0");
            // Holds while the target is still the one Begin set, the same server and session.
            if (_nextConnection.Info == Parent._connectInfo)
            {
                Debug.Log("OnClosed 1");
            }
            else
            {
                Debug.Log($"OnClosed 2");
                Parent.ClearAllRequestsAndMessages();
            }

            if (_nextConnection.Info == null)
            {
                Debug.Log("OnClosed 3");
                SwitchState<Disconnected>();
            }
            else
            {
                Debug.Log("OnClosed 4");
                Parent.OnLostConnection?.Invoke();
                SwitchState<Connecting, SwitchServer>(_nextConnection);
            }
        }

        private void On(HasClosed msg)
        {
            _hasClosed = true;
        }

        private void On(SwitchServer msg)
        {
            _nextConnection = msg;
            // The close that follows posts HasClosed, and Update then runs OnClosed with this
            // target.
            Parent._websocket.Close();
        }

        private void On(HasErrored msg)
        {
            Debug.LogWarning($"OnError: {msg.Exception?.ToString()}");
        }
    }
    #endregion

    /// <summary>
    /// Static, so shared by every instance; holds reply id, raw frame bytes and the cursor just
    /// past the id.
    /// </summary>
    private static readonly Queue<(long id, byte[] data, int offset)> _queue = new Queue<(long, byte[], int)>(100);
    private static readonly List<(long id, byte[] data, int offset)> _dequeued = new List<(long, byte[], int)>(100);

    private static long _lastRequestId = 1;
    /// <summary>
    /// A reference type with no equality override, so the comparison in OnClosed matches only the
    /// same object.
    /// </summary>
    private class ConnectInfo
    {
        public string ServerAddr;
        public NGuid SessionId;

        public ConnectInfo(string serverAddr, NGuid sessionId)
        {
            ServerAddr = serverAddr;
            SessionId = sessionId;
        }
    }

    private static NativeList<byte> _tmpMessageData;
}
