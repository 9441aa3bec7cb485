/*
 * Runs one websocket connection to the backend as a three-state machine and carries
 * request/response and broadcast traffic over it. Socket callbacks can run off the main thread, so
 * they only post state messages or push data into locked queues; the Connected state's Update
 * drains those queues, hands each response to the request with the matching id and each broadcast
 * to the listeners of its type. Requests live in a slot list with a free-slot stack and an id map,
 * expire in OnUpdate, and are sent at once when connected or held until Connected begins, as are
 * outgoing broadcasts.
 */
global using Lansarex.TaleSpire.Runtime; // its callers name BackendSocketClient without importing this namespace
using Bounce;
using Bounce.Unmanaged;
using GarteTro;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Unity.Collections;
using UnityEngine;
using LogData = WebSocketSharp.LogData;
using LogLevel = WebSocketSharp.LogLevel;
using WebSocket = WebSocketSharp.WebSocket;

// ReSharper disable once CheckNamespace

namespace Lansarex.TaleSpire.Runtime
{
    /// <summary>
    /// A couple notes about the state machine:
    ///
    /// Connecting is the entry point to get authentication information setup and establish a websocket connection.
    /// It is also a waiting point when a connection fails and needs to retry, just in case we totally fail to establish a connection.
    ///
    /// Connected has two behaviours, the initial setup of the connection when it is created, and an Update loop that is responsible for
    /// - Sending Heartbeats
    /// - Forwarding responses and errors to their callback handlers
    /// - Handling Disconnects by jumping back to Connecting state
    ///
    /// To perform a Disconnect, set the switch to start state, at worse it will take one frame before Connecting realizes its done and drops the websocket
    ///
    /// </summary>
    public partial class BackendSocketClient : SingletonStateMBehaviour<BackendSocketClient>
    {

        /// <summary>
        /// Used as the socket's wait time and as the timeout of the subscription requests.
        /// </summary>
        public const float DEFAULT_TIMEOUT = 15.0f;
        public static event Action OnOpen;
        public static event Action OnLostConnection;
        public static event Action OnClose;

        private static bool IsConnected => Instance.CurrentStateIs<Connected>();

        /// <summary>
        /// Live requests by id; a response, timeout or failure that finds no entry here is dropped.
        /// </summary>
        private static readonly Dictionary<long, IWsRequest> _requestsById = new Dictionary<long, IWsRequest>();
        /// <summary>
        /// Slot list of live requests where null marks a free slot; each request stores its slot
        /// index, and freed indices wait on _holes for reuse.
        /// </summary>
        private static readonly List<IWsRequest> _requests = new List<IWsRequest>();
        private static readonly StackList<int> _holes = new StackList<int>();
        /// <summary>
        /// Responses handed over from the socket thread: request id, the whole frame and the read
        /// offset just past the message id.
        /// </summary>
        private static readonly Queue<(long id,byte[] data,int index)> _queue = new Queue<(long, byte[],int)>(100);
        private static readonly List<(long id,byte[] data,int index)> _dequeued = new List<(long, byte[],int)>(100);
        private static object _queueLock = new object();
        /// <summary>
        /// Encoded broadcasts waiting for the connection; Connected.Begin sends them and
        /// ClearAllRequestsAndMessages drops them.
        /// </summary>
        private static readonly List<byte[]> _pendingMsgs = new List<byte[]>();
        private static readonly Queue<IWsMsg> _inboundBroadcastMsgQueue = new Queue<IWsMsg>();
        private static object _inboundBroadcastMsgQueueLock = new object();
        private static readonly List<IWsMsg> _dequeuedBroadcastMsgs = new List<IWsMsg>(100);
        /// <summary>
        /// Requests whose async send reported failure, filled from the send completion callback and
        /// drained by DeliverInboundRequests.
        /// </summary>
        private static readonly Queue<IWsRequest> _sendFailedQueue = new Queue<IWsRequest>(RECONNECT_RETRY_COUNT);
        private static readonly List<IWsRequest> _sendFailedDequeued = new List<IWsRequest>(RECONNECT_RETRY_COUNT);
        private static object _sendFailedQueueLock = new object();

        /// <summary>
        /// Set only when Connecting reaches Connected and cleared by Disconnected, so it names the
        /// server actually connected to.
        /// </summary>
        private static ConnectInfo _connectInfo;
        /// <summary>
        /// Remembered subscriptions that Connected.Begin sends again on each new socket.
        /// </summary>
        private static CampaignGuid _currentCampaignSubscription;
        private static BoardGuid _currentBoardSubscription;

        private static readonly Dictionary<Type, BroadcastListeners> _broadcastListeners = new Dictionary<Type, BroadcastListeners>();
        private static WebSocket _websocket;
        private static StringBuilder _logSb = new StringBuilder();
        private static float _nextHeartbeatTime;
        private static int _lastRequestId = 1;

        /// <summary>
        /// Builds the heartbeat frame once in a temporary native list and keeps a managed copy for
        /// every later send.
        /// </summary>
        static BackendSocketClient()
        {
            using (var tmp = new NativeList<byte>(Allocator.Temp))
            {
                Wrangle.WriteHeader(tmp);
                Wrangle.WriteMsgId(tmp, 255, 255);
                _heartBeatMessage = tmp.ToArray();
            }
        }

        /// <summary>
        /// Allocates the shared encode buffer that OnInstanceDestroy disposes and registers the
        /// three states.
        /// </summary>
        protected override void OnSetupInternals()
        {
            _tmpMessageData = new NativeList<byte>(1024, Allocator.Persistent);
            AddState<Disconnected>(true);
            AddState<Connecting>();
            AddState<Connected>();
        }

        protected override void OnInstanceSetup()
        {
            Noisy = DevSettings.NoisyStateMachines;
        }

        protected override void OnInstanceDestroy()
        {
            ClearEvents();
            _websocket     = null;
            _tmpMessageData.Dispose();
        }

        /// <summary>
        /// Runs every frame in every state, so requests still waiting for a connection also expire
        /// by their deadline.
        /// </summary>
        protected override void OnUpdate()
        {
            HandleTimeouts();
        }

        /// <summary>
        /// If the connected server already has this address the callback runs at once and nothing
        /// is posted; otherwise a SwitchServer carrying the current BackendManager session id is
        /// posted.
        /// </summary>
        public static void RequestSwitchServer(string serverAddr, Action onConnectedCallback=null)
        {
            if (_connectInfo?.ServerAddr == serverAddr)
                onConnectedCallback?.Invoke();
            else Instance.Msg(new SwitchServer(serverAddr, BackendManager.SessionId, onConnectedCallback));
        }

        /// <summary>
        /// Returns true only when already disconnected; otherwise posts a SwitchServer with no
        /// target and returns false, so callers learn of completion from a later call or the
        /// OnClose event.
        /// </summary>
        public static bool Disconnect()
        {
            if (Instance.CurrentStateIs<Disconnected>())
                return true;
            else Instance.Msg(new SwitchServer());
            return false;
        }

        /// <summary>
        /// The non-short-circuit | lets force re-send an unchanged id. Offline, the field is
        /// updated at once so Connected.Begin sends it later; online, a subscribe updates it before
        /// the request and an unsubscribe only on success. A failed request closes the socket,
        /// which makes Connected reconnect.
        /// </summary>
        public static void SetCampaignSubscription(CampaignGuid campaignId, bool force = false)
        {
            if (campaignId != _currentCampaignSubscription | force)
            {
                if (!IsConnected)
                    _currentCampaignSubscription = campaignId;
                if (campaignId == CampaignGuid.Empty)
                {
                    // This passes the campaign still subscribed to (offline, already the empty
                    // id). The field is only updated once the server confirms.
                    Api3.UnsubscribeFromCampaignEvents(_currentCampaignSubscription.Value,
                        resp =>
                        {
                            _currentCampaignSubscription = campaignId;
                        },
                        e =>
                        {
                            Debug.LogError("Failed to set campaign subscription");
                            _websocket.CloseAsync();
                        },
                        null,
                        DEFAULT_TIMEOUT);
                }
                else
                {
                    _currentCampaignSubscription = campaignId;
                    Api3.SubscribeToCampaignEvents(
                        campaignId.Value,
                        resp => // success callback
                        {
                        },
                        e => // Networking failure callback
                        {
                            Debug.LogError("Failed to set campaign subscription");
                            _websocket.CloseAsync();
                        },
                        null,
                        DEFAULT_TIMEOUT);
                }
            }
        }

        /// <summary>
        /// retries is decremented by the retry callback after each comparison with 0: 0 means no
        /// retry, 2 gives two retries and then failure. previousBoard is read before the offline
        /// update, so an unsubscribe names the board that was subscribed before.
        /// </summary>
        public static void SetBoardSubscription(BoardGuid boardId, bool force = false, int retries=0, Action onSuccess=null, Action onFailure=null)
        {
            if (boardId != _currentBoardSubscription | force)
            {
                var previousBoard = _currentBoardSubscription;
                if (!IsConnected)
                    _currentBoardSubscription = boardId;

                if (boardId == BoardGuid.Empty)
                {
                    Api3.UnsubscribeFromBoardEvents(previousBoard.Value,
                        resp =>
                        {
                            _currentBoardSubscription = boardId;
                            onSuccess?.Invoke();
                        },
                        e =>
                        {
                            Debug.LogError("Failed to set board subscription");
                            onFailure?.Invoke();
                            _websocket?.CloseAsync();
                        },
                        we => retries-- != 0,
                        DEFAULT_TIMEOUT
                    );
                }
                else
                {
                    _currentBoardSubscription = boardId;
                    Api3.SubscribeToBoardEvents(
                        boardId.Value,
                        resp => // success callback
                        {
                            onSuccess?.Invoke();
                        },
                        e => // Networking failure callback
                        {
                            Debug.LogError("Failed to set board subscription");
                            onFailure?.Invoke();
                            _websocket?.CloseAsync();
                        },
                        we => retries-- != 0,
                        DEFAULT_TIMEOUT
                    );
                }
            }
        }

        /// <summary>
        /// The sender check drops events from sockets that were replaced or detached, so only the
        /// current socket drives the state machine.
        /// </summary>
        private static void OnOpenHandler(object sender, EventArgs args)
        {
            if (sender == _websocket)
            {
                Instance.Msg<HasConnected>();
            }
        }

        private static void OnCloseHandler(object sender, WebSocketSharp.CloseEventArgs args)
        {
            if (sender == _websocket)
            {
                Instance.Msg(new HasClosed(args));
            }
            else
            {
                Debug.Log("OH! it didnt match");
            }
        }

        private static void OnErrorHandler(object sender, WebSocketSharp.ErrorEventArgs args)
        {
            if (sender == _websocket)
            {
                Instance.Msg(new HasErrored() { Exception = args.Exception, ErrorMessage = args.Message });
            }
            else
            {
                Debug.Log("OH! it didnt match");
            }
        }

        /// <summary>
        /// Runs on the socket's thread: pings and text are only logged, and empty frames are
        /// skipped. A binary frame must pass the header check and yield a message id; a negative id
        /// is a broadcast, decoded here and queued, and any other id is a response, queued raw with
        /// the read offset so the matching request decodes it on the main thread. Parse exceptions
        /// are caught and logged, so the frame is dropped.
        /// </summary>
        private static void OnMessageHandler(object sender, WebSocketSharp.MessageEventArgs args)
        {
            if (args.IsPing)
            {
                Debug.Log("WS_PING!");
                return;
            }

            if (args.IsBinary)
            {
                try
                {
                    var data = args.RawData;
                    if (data.Length == 0) return;
                    unsafe
                    {
                        fixed (byte* dataPtr = data)
                        {
                            NativeRefView<byte> buf = new NativeRefView<byte>(dataPtr, data.Length);
                            var                 at  = 0;
                            if (!Wrangle.EnsureHeader(buf, ref at))
                            {
                                Debug.LogWarning($"BackendSocketConnection: Invalid message version {buf[0]}");
                                return;
                            }

                            if (!Wrangle.Read(buf, ref at, out int msgId))
                            {
                                Debug.LogWarning("BackendSocketConnection: failed to read message id");
                                return;
                            }

                            if (msgId < 0) // a broadcast message
                            {
                                var (api, type) = UnpackBroadcastMsgId(msgId);
                                IWsMsg msg = api switch
                                {
                                    3 => Api3.DecodeMessage(type, buf, ref at),
                                    4 => Api4.DecodeMessage(type, buf, ref at),
                                    5 => Api5.DecodeMessage(type, buf, ref at),
                                    _ => null,
                                };
                                if (msg == null)
                                {
                                    Debug.LogWarning($"BackendSocketConnection: Unknown bcast msg api:{api} msg:{type}");
                                }
                                else
                                {
                                    lock (_inboundBroadcastMsgQueueLock)
                                    {
                                        _inboundBroadcastMsgQueue.Enqueue(msg);
                                    }
                                }
                            }
                            else // must be a response from a request, skip doing anything with buf here
                            {
                                var rp = (requestId: msgId, data: data, index: at);
                                lock (_queueLock)
                                {
                                    _queue.Enqueue(rp);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("BackendSocketConnection: error parsing message\nvvvvvvvvvvvvvvv\n" + e + "\n^^^^^^^^^^^^^^^");
                }
            }
            else if (args.IsText)
            {
                Debug.Log("BackendSocketConnection: Ignoring a text message");
            }
        }

        /// <summary>
        /// Broadcast ids are negated, then split into blocks of MSG_PER_API per API starting at API
        /// 3: e.g. -2005 gives 2005, API 2005 / 1000 + 3 = 5 and message 5; -17 gives API 3,
        /// message 17.
        /// </summary>
        private static (int api, int msg) UnpackBroadcastMsgId(int id)
        {
            var msgId = -id;
            var api   = msgId / MSG_PER_API + 3;
            var rem   = msgId % MSG_PER_API;
            return (api, rem);
        }

        /// <summary>
        /// Creates the set on first use, so unregistering from a type never seen still leaves an
        /// empty set registered.
        /// </summary>
        private static BroadcastListeners<T> GetListeners<T>() where T : IWsMsg
        {
            var type = typeof(T);
            BroadcastListeners<T> listeners;
            if (_broadcastListeners.TryGetValue(type, out var value))
            {
                listeners = (BroadcastListeners<T>)value;
            }
            else
            {
                listeners                   = new BroadcastListeners<T>();
                _broadcastListeners[type] = listeners;
            }

            return listeners;
        }

        /// <summary>
        /// Looks up by exact runtime type, so a message reaches only listeners registered for that
        /// type, not for a base type or interface.
        /// </summary>
        private static bool TryGetExistingListenersForMessage(IWsMsg msg, out BroadcastListeners listeners)
        {
            var type = msg.GetType();
            return _broadcastListeners.TryGetValue(type, out listeners);
        }

        public static void RegisterForBroadcast<T>(IBroadcastListener<T> listener) where T : IWsMsg
        {
            GetListeners<T>().Add(listener);
        }

        public static void UnregisterFromBroadcast<T>(IBroadcastListener<T> listener) where T : IWsMsg
        {
            GetListeners<T>().Remove(listener);
        }

        /// <summary>
        /// With no override exception and a retry callback that agrees, the request is re-sent and
        /// stays live. Otherwise its exception callback gets the override or a send-failed
        /// exception, and exceptions it throws are swallowed. The request is removed only when it
        /// is still the live entry for its id, since a timeout or a clear may already have removed
        /// it; with an override the caller removes it.
        /// </summary>
        private static void OnSendFailed(IWsRequest request, Exception overrideExceptionSkippingRetry = null)
        {
            if (request == null)
            {
                Debug.LogWarning("OnSendFailed was passed a null request. Weird");
                return;
            }
            if (overrideExceptionSkippingRetry == null && request.ShouldRetryCallback != null && request.ShouldRetryCallback(new WsRequestFailure()))
            {
                Debug.Log("WsRequest has asked to be retried");
                ResendRequest(request);
                return;
            }
            try
            {
                request.ExceptionCallback(overrideExceptionSkippingRetry ?? new Exception("Send Failed"));
            }
            catch
            {
                // ignored
            }
            if (overrideExceptionSkippingRetry == null && _requestsById.TryGetValue(request.Id, out var live) && live == request)
            {
                RemoveRequest(request);
            }
        }

        /// <summary>
        /// The tables are snapshotted and cleared before any callback runs, so requests created
        /// inside a callback land in fresh tables and are not failed here; each request's internals
        /// go back to the pools even if its callback throws. Pending broadcasts are left untouched.
        /// </summary>
        private static void ErrorAndClearAllRequests()
        {
            var reqs = _requests.ToArray();
            _requestsById.Clear();
            _requests.Clear();
            _holes.Clear();
            var count = reqs.Length;
            for (int i = 0; i < count; ++i)
            {
                var req = reqs[i];
                if (req == null) continue;
                try
                {
                    req.ExceptionCallback?.Invoke(new Exception("Socket disconnected"));
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    req.ReturnInternalsToPools();
                }
            }
        }

        /// <summary>
        /// The count is taken up front and RemoveRequest only nulls slots, so indices stay valid
        /// while iterating; requests appended by a callback are first checked next frame. A request
        /// expires only once the time is strictly past its deadline.
        /// </summary>
        private static void HandleTimeouts()
        {
            var time = Time.time;
            var count = _requests.Count;
            for (int i = 0; i < count; ++i)
            {
                var req = _requests[i];
                if (req == null) continue;
                if (time > req.Deadline)
                {
                    try
                    {
                        req.ExceptionCallback(new TimeoutException());
                    }
                    catch
                    {
                        // ignored
                    }

                    RemoveRequest(req);
                }
            }
        }

        /// <summary>
        /// Moves messages out under the lock and dispatches after releasing it, so listeners never
        /// run while the socket thread is blocked; a message goes back to its pool after its
        /// listeners have run.
        /// </summary>
        private static void DeliverInboundBroadcastMessages()
        {
            lock (_inboundBroadcastMsgQueueLock)
            {
                while (_inboundBroadcastMsgQueue.Count > 0)
                {
                    _dequeuedBroadcastMsgs.Add(_inboundBroadcastMsgQueue.Dequeue());
                }
            }

            var dcount = _dequeuedBroadcastMsgs.Count;
            for (int i = 0; i < dcount; ++i)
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

        // For simplicities sake, this is called later in the same frame as we enqueue things there, but the dequeue only happens later on in the message pump
        private static void DeliverInboundRequests()
        {
            // requests that failed to send, we need to fail them (or retry them)
            lock (_sendFailedQueueLock)
            {
                while (_sendFailedQueue.Count > 0)
                {
                    _sendFailedDequeued.Add(_sendFailedQueue.Dequeue());
                }
            }

            var failedSendCount = _sendFailedDequeued.Count;
            for (int i = 0; i < failedSendCount; ++i)
            {
                OnSendFailed(_sendFailedDequeued[i]);
            }
            _sendFailedDequeued.Clear();
            // responses back from the server, or timeouts (well handled later)
            lock (_queueLock)
            {
                while (_queue.Count > 0)
                {
                    _dequeued.Add(_queue.Dequeue());
                }
            }

            var dcount = _dequeued.Count;
            for (int i = 0; i < dcount; ++i)
            {
                var pair = _dequeued[i];
                var id = pair.id;
                var data = pair.data;
                var index = pair.index;
                // The request is removed in finally, so it ends even if decoding or its callback
                // throws; ids with no live request are only logged.
                if (_requestsById.TryGetValue(id, out var req))
                {
                    try
                    {
                        req.OnMessage(data, index);
                    }
                    finally
                    {
                        RemoveRequest(req);
                    }
                }
                else
                {
                    Log($"BackendSocketConnection: Didnt find the request. Maybe it timed out already [{id}]");
                }
            }

            _dequeued.Clear();
        }
        /// <summary>
        /// Must be called once per live request, since each call pushes its slot onto _holes and
        /// returns its internals to the pools.
        /// </summary>
        private static void RemoveRequest(IWsRequest request)
        {
            var index = request.Index;
            _holes.Add(index);
            _requests[index] = null;
            _requestsById.Remove(request.Id);
            request.ReturnInternalsToPools();
        }

        /// <summary>
        /// Re-sends with the same id, slot and deadline, so every retry counts against the original
        /// timeout.
        /// </summary>
        private static void ResendRequest(IWsRequest request)
        {
            Send(request);
        }

        /// <summary>
        /// Reuses the most recently freed slot before growing the list, then registers the id.
        /// Offline, the request just waits for Connected.Begin; if a send attempt throws at once,
        /// the failure is reported with that exception, which skips retries, and the request is
        /// removed. A handle with the id is returned in every case.
        /// </summary>
        private WsRequestHandle EnqueueRequest<O, I>(WsRequest<O, I> request) where O : WsRequestMsg, new()
                                                                               where I : WsResponseMsg, new()
        {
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
            if (IsConnected)
            {
                try
                {
                    Send(request);
                }
                catch (Exception e)
                {
                    OnSendFailed(request, e);
                    RemoveRequest(request);
                }
            }

            return new WsRequestHandle(request.Id);
        }

        /// <summary>
        /// The message is encoded into the shared buffer and copied to its own array, so the buffer
        /// can be reused while the copy is sent or held until connected.
        /// </summary>
        private static void EnqueueMessage<T>(T msg) where T : IWsMsg
        {
            BDebug.AssertHard(msg.MsgId > 0);
            _tmpMessageData.Clear();
            msg.Write(_tmpMessageData);
            var messageData = _tmpMessageData.ToArray();
            if (IsConnected)
            {
                SendBroadcast(messageData);
            }
            else
            {
                _pendingMsgs.Add(messageData);
            }
        }

        /// <summary>
        /// SendAsync gets a copy of the shared buffer because it completes later; only a failed
        /// completion is acted on.
        /// </summary>
        private static void Send(IWsRequest request)
        {
            _tmpMessageData.Clear();
            request.Write(_tmpMessageData);
            _websocket.SendAsync(_tmpMessageData.ToArray(), ss => SendComplete(request, ss));
        }

        private static void SendBroadcast(byte[] msg)
        {
            _websocket.SendAsync(msg, LogLostMessage);
        }

        /// <summary>
        /// Runs from the socket's send completion, so it only queues the request under the lock for
        /// the main thread.
        /// </summary>
        private static void SendComplete(IWsRequest request, bool sendSucceeded)
        {
            if (!sendSucceeded)
            {
                lock (_sendFailedQueueLock)
                {
                    _sendFailedQueue.Enqueue(request);
                }
            }
        }

        public static void Broadcast<T>(T msg) where T : IWsMsg
        {
            EnqueueMessage(msg);
        }

        /// <summary>
        /// Drops everything without calling exception callbacks or returning request internals to
        /// the pools.
        /// </summary>
        private static void ClearAllRequestsAndMessages()
        {
            _requestsById.Clear();
            _requests.Clear();
            _holes.Clear();
            _pendingMsgs.Clear();
        }

        private static void ClearEvents()
        {
            OnOpen           = null;
            OnLostConnection = null;
            OnClose          = null;
        }

        /// <summary>
        /// Error and Fatal entries map to LogError, Warn to LogWarning and every lower level to
        /// Log.
        /// </summary>
        private static void WebSocketToUnityLogAdapter(LogData data, string logFilePath)
        {
            var msg = $"[WsLog {data.Date}] {data.Message}\n---\nWsTrace:\n{data.Caller}\n---";
            if (data.Level >= LogLevel.Error) UnityEngine.Debug.LogError(msg);
            else if (data.Level >= LogLevel.Warn) UnityEngine.Debug.LogWarning(msg);
            else UnityEngine.Debug.Log(msg);
        }

        /// <summary>
        /// Completion callback for heartbeats, whose outcome is not checked.
        /// </summary>
        private static void IgnoreCompleted(bool _) { }

        private static void LogLostMessage(bool ss)
        {
            if (!ss)
            {
                UnityEngine.Debug.LogWarning($"Broadcast message lost");
            }
        }

        /// <summary>
        /// Removes every handler TryConnect added, so a replaced socket stops feeding this client;
        /// a null socket is skipped.
        /// </summary>
        private static void ClearWebsocketHandlers(WebSocket websocket)
        {
            if (websocket != null)
            {
                websocket.OnClose   -= OnCloseHandler;
                websocket.OnMessage -= OnMessageHandler;
                websocket.OnError   -= OnErrorHandler;
                websocket.OnOpen    -= OnOpenHandler;
            }
        }
    }
}
