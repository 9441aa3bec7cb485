/*
 * Defines the connection state machine's states and the messages that drive it, along with the
 * pooled request helper, the connection identity and the per-type broadcast listener sets. Socket
 * events become HasConnected, HasClosed and HasErrored messages, and callers post SwitchServer to
 * connect, move or disconnect. Disconnected waits for a SwitchServer and hands it to Connecting,
 * which opens a socket, retries on closes and moves to Connected once the socket is open.
 * Connected flushes queued work, pumps heartbeats and the inbound queues, and on close either
 * reconnects through Connecting or drops to Disconnected. The connection state they act on lives
 * in the outer class's static fields.
 */
using Bounce.Unmanaged;
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using UnityEngine;
using Net = WebSocketSharp.Net;
using WebSocket = WebSocketSharp.WebSocket;

// ReSharper disable once CheckNamespace

namespace Lansarex.TaleSpire.Runtime
{
    public partial class BackendSocketClient
    {
        /// <summary>
        /// Connect request carried from callers through the states; an instance built with the
        /// parameterless constructor has a null Info, which Connected.OnClosed treats as a request
        /// to disconnect rather than reconnect.
        /// </summary>
        private class SwitchServer : Message, IEquatable<SwitchServer>
        {
            public readonly ConnectInfo Info;
            /// <summary>
            /// Invoked by Connecting.Update right after switching to Connected, and carried over to
            /// the fallback server by PickAServer.
            /// </summary>
            public readonly Action      OnConnectedCallback;

            public SwitchServer(string serverAddr, NGuid sessionIdStr, Action onConnectedCallback = null, bool connectSyncronously=false)
            {
                Info                = new ConnectInfo(serverAddr, sessionIdStr);
                OnConnectedCallback = onConnectedCallback;
            }

            public SwitchServer(ConnectInfo info, Action onConnectedCallback = null)
            {
                Info                = info;
                OnConnectedCallback = onConnectedCallback;
            }

            public SwitchServer() { }

            public bool Equals(SwitchServer other)
            {
                return Info == other.Info;
            }
        }

        /// <summary>
        /// Posted by OnErrorHandler; both Connecting and Connected only log it, because
        /// reconnecting is driven by HasClosed, not by errors.
        /// </summary>
        private class HasErrored : Message
        {
            public Exception Exception;
            public string    ErrorMessage;
        }

        private class HasConnected : Message
        {
        }

        /// <summary>
        /// Posted by OnCloseHandler with the close code, reason and clean flag, which Connecting
        /// logs.
        /// </summary>
        private class HasClosed : Message
        {
            public WebSocketSharp.CloseEventArgs CloseEventArgs;
            public HasClosed(WebSocketSharp.CloseEventArgs closeEventArgs)
            {
                CloseEventArgs = closeEventArgs;
            }
        }

        /// <summary>
        /// Idle state: a SwitchServer message moves to Connecting with that message as the Begin
        /// argument, and HasClosed from a socket being torn down is ignored.
        /// </summary>
        private class Disconnected : State
        {
            public Disconnected()
            {
                ListenAndSwitch<SwitchServer, Connecting, SwitchServer>();
                Ignore<HasClosed>();
            }

            /// <summary>
            /// Forgets the socket, the server and both subscriptions, then drops queued requests
            /// and pending broadcasts without calling their callbacks, and only after that raises
            /// OnClose.
            /// </summary>
            public override void Begin()
            {
                _websocket       = null;
                _connectInfo     = null;
                _currentCampaignSubscription = default(CampaignGuid);
                _currentBoardSubscription = default(BoardGuid);
                ClearAllRequestsAndMessages();
                OnClose?.Invoke();
            }
        }
        /// <summary>
        /// Opens a socket for its SwitchServer and turns close events into retries: the first close
        /// fails every queued request, may move to another server and reconnects at once; later
        /// closes each use one of RECONNECT_RETRY_COUNT retries spaced
        /// DELAY_BETWEEN_RECONNECT_ATTEMPTS seconds apart; the close after the last retry gives up.
        /// With 10 retries that is 12 socket attempts: the first, the immediate one and ten delayed
        /// ones.
        /// </summary>
        private class Connecting : State<SwitchServer>
        {
            private SwitchServer _switchRequest;
            private bool         _hasConnected;
            private bool         _hasClosed;

            public Connecting()
            {
                _retryTime        = -1;
                _retriesRemaining = -1;
                Listen<HasConnected>(On);
                Listen<HasClosed>(On);
                Listen<HasErrored>(On);
            }

            /// <summary>
            /// Time at which the next delayed attempt runs, or -1 when none is scheduled.
            /// </summary>
            private float        _retryTime;
            /// <summary>
            /// Retries left in this cycle; -1 means no close has happened yet, 0 means the next
            /// close ends in Disconnected.
            /// </summary>
            private int          _retriesRemaining;

            /// <summary>
            /// Resets the retry counters and flags on every entry, so each SwitchServer starts a
            /// fresh retry cycle.
            /// </summary>
            public override void Begin(SwitchServer connectInfo)
            {
                _switchRequest    = connectInfo;
                _retriesRemaining = -1;
                _retryTime        = -1;

                _hasClosed    = false;
                _hasConnected = false;
                TryConnect();
            }

            /// <summary>
            /// Detaches and closes any previous socket so its late events are not routed here, then
            /// builds the address by swapping the http scheme for ws (https becomes wss) and
            /// appending the redeem path, and sends the session id as the session cookie.
            /// </summary>
            private void TryConnect()
            {
                if (_websocket != null)
                {
                    ClearWebsocketHandlers(_websocket);
                    _websocket.Close();
                }

                var       info = _switchRequest.Info;
                var queryString = "/api/redeem_session";
                var wsAddr = info.ServerAddr.Replace("http", "ws") + queryString;
                _websocket = new WebSocket(wsAddr);
                _websocket.SetCookie(new Net.Cookie( "session", info.SessionId.ToString()));
                _websocket.WaitTime = TimeSpan.FromSeconds(DEFAULT_TIMEOUT);

                // In production only TLS 1.2 is enabled and server certificates go through
                // Backend.ValidateServerCertificate.
                Backend.AssertUsingProductionInRelease();
                if (BackendManager.Instance.Options.UseProduction)
                {
                    _websocket.SslConfiguration.EnabledSslProtocols  = SslProtocols.Tls12;
                    _websocket.SslConfiguration.ServerCertificateValidationCallback = Backend.ValidateServerCertificate;
                }
                _websocket.Log.Output = WebSocketToUnityLogAdapter;
                _websocket.Log.Level  = DEFAULT_LOG_LEVEL;
                _websocket.OnClose    += OnCloseHandler;
                _websocket.OnMessage  += OnMessageHandler;
                _websocket.OnError    += OnErrorHandler;
                _websocket.OnOpen     += OnOpenHandler;
                // ConnectAsync returns at once; the outcome arrives through the handlers as
                // messages that set the flags read by Update.
                _websocket.ConnectAsync();
            }

            public override void Update()
            {
                if (_hasConnected)
                {
                    // _connectInfo is set before the switch so Connected.Begin can read it, and
                    // the callback runs only after the switch.
                    var msg = _switchRequest;
                    _hasConnected     = false;
                    _connectInfo = msg.Info;
                    SwitchState<Connected>();
                    msg.OnConnectedCallback?.Invoke();
                    return;
                }

                // The > 0 test separates a scheduled retry from the -1 idle marker; once the time
                // has passed the marker is restored and one new attempt is made.
                if (_retryTime > 0 && _retryTime < Time.time)
                {
                    // try again after the arbitrary time lapsed
                    _retryTime = -1;
                    TryConnect();
                    return;
                }
                
                if (_hasClosed)
                {
                    // One close can lead to two close messages (1000 vs 1006) This check cleans up that issue in the same logical frame
                    _hasClosed = false;
                    switch (_retriesRemaining)
                    {
                        // Fails every request queued so far, including ones kept across a
                        // same-server reconnect or queued while offline, picks a fallback server
                        // and, if PickAServer did not move to Disconnected, reconnects without the
                        // delay.
                        case -1: // first retry
                            _retriesRemaining = RECONNECT_RETRY_COUNT;
                            ErrorAndClearAllRequests();
                            PickAServer();
                            if (Instance.CurrentStateIs<Connecting>())
                                TryConnect();
                            break;
                        case 0: // no more retries
                            ErrorAndClearAllRequests();
                            SwitchState<Disconnected>();
                            break;
                        default:
                            // Uses one retry and schedules the next attempt; this is the only
                            // branch that sets _retryTime.
                            _retriesRemaining--;
                            _retryTime = Time.time + DELAY_BETWEEN_RECONNECT_ATTEMPTS;
                            break;
                    }
                }
            }

            /// <summary>
            /// Keeps the session id and callback but targets the server ServerScanner gives after
            /// the current address and asks for a new scan; the later delayed retries reuse this
            /// new target.
            /// </summary>
            private void PickAServer()
            {
                if(ServerScanner.HasActiveServers)
                {
                    var info = _switchRequest.Info;
                    var nextBestServer = ServerScanner.GetNextServerAfter( info.ServerAddr );
                    var onConnected = _switchRequest.OnConnectedCallback;
                    _switchRequest = new SwitchServer(nextBestServer, info.SessionId, onConnected);
                    ServerScanner.RequestScan();
                }
                else
                {
                    // Also reached in the first retry branch, which then opens no new socket.
                    ErrorAndClearAllRequests();
                    SwitchState<Disconnected>();
                }
            }

            private void On(HasConnected msg)
            {
                _hasConnected = true;
            }

            private void On(HasClosed msg)
            {
                UnityEngine.Debug.LogWarning($"SOCKET CLOSED DURING CONNECT {{ Code={msg.CloseEventArgs.Code} Reason={msg.CloseEventArgs.Reason} WasClean={msg.CloseEventArgs.WasClean} }}");
                _hasClosed = true;
            }
            
            private void On(HasErrored msg)
            {
                UnityEngine.Debug.LogWarning($"OnError: {msg.Exception}");
            }
        }

        /// <summary>
        /// Live state: Begin sends work that was queued while offline, Update pumps heartbeats and
        /// the inbound queues, and a close is handled on the next Update by OnClosed, which decides
        /// from _nextConnection whether to reconnect or disconnect.
        /// </summary>
        private class Connected : State
        {
            /// <summary>
            /// Where to go after the socket closes; Begin points it at the current server, so a
            /// close nobody asked for reconnects there, and On(SwitchServer) replaces it.
            /// </summary>
            private SwitchServer _nextConnection;
            private bool         _hasClosed;

            public Connected()
            {
                Listen<HasClosed>(On);
                Listen<HasErrored>(On);
                Listen<SwitchServer>(On);
                Ignore<HasConnected>();
            }

            /// <summary>
            /// Subscriptions are re-sent with force true so the new socket receives them even
            /// though the remembered ids are unchanged.
            /// </summary>
            public override void Begin()
            {
                UnityEngine.Debug.Log($"## CONNECTED TO: {_connectInfo.ServerAddr}");
                _hasClosed      = false;
                _nextConnection = new SwitchServer(_connectInfo);
                var broadcastMsgsCount = _pendingMsgs.Count;
                var reqCount = _requests.Count;
                var lastRequestId = _lastRequestId;

                SetCampaignSubscription(_currentCampaignSubscription, true);
                SetBoardSubscription(_currentBoardSubscription, true);

                Log($"Sending {broadcastMsgsCount} broadcast messages that were enqueued before the connection was established");
                // Broadcasts that were queued while offline are sent in the order they were
                // queued, and the list is then emptied; a failed send is only logged.
                for (int i = 0; i < broadcastMsgsCount; ++i)
                {
                    SendBroadcast(_pendingMsgs[i]);
                }
                _pendingMsgs.Clear();

                Log($"Sending {reqCount} requests that were enqueued before the connection was established");
                // reqCount and lastRequestId were captured before the subscription calls above, so
                // requests just added by them, also in freed slots, are not sent a second time.
                for (int i = 0; i < reqCount; ++i)
                {
                    var req = _requests[i];
                    if (req == null || req.Id > lastRequestId) continue;
                    Send(req);
                }
                // Raised last, after every queued broadcast and request has been handed to the
                // socket.
                OnOpen?.Invoke();
            }

            /// <summary>
            /// A pending close is handled before anything else, so no heartbeat or delivery runs on
            /// a closed socket.
            /// </summary>
            public override void Update()
            {
                if (_hasClosed)
                {
                    OnClosed();
                    return;
                }
                
                // HEARTBEAT
                if (_nextHeartbeatTime < Time.time)
                {
                    // _nextHeartbeatTime is static and only set here, so a connection's first
                    // heartbeat goes out as soon as the previous schedule has lapsed; after that
                    // one goes out every HEARTBEAT_DELAY seconds, e.g. one sent at 100 s makes the
                    // next due after 130 s.
                    _nextHeartbeatTime = Time.time + HEARTBEAT_DELAY;
                    _websocket.SendAsync(_heartBeatMessage, IgnoreCompleted);
                }
                DeliverInboundRequests();
                DeliverInboundBroadcastMessages();
            }

            private void OnClosed()
            {
                // HACK?: When a server list change comes across the pipe, the server first says "goodbye", we kill the websocket, reconnect and get a new list.
                // In this essentially this function handles all soft disconnect cases which dont require retries at all
                UnityEngine.Debug.Log($"OnClosed 0");
                // Equals compares the ConnectInfo by reference, so this holds while the target is
                // still the one Begin set, the same server.
                if (_nextConnection.Equals(new SwitchServer(_connectInfo)))
                {
                    UnityEngine.Debug.Log($"OnClosed 1");
                    // We are trying to re-connect to the same server, we dont want to nuke all the requests, just retry them on the new connection
                    // we basically want the requests to live on
                    // we dont want to clear the broadcast messages that were enqueued before, should happen in the next timestep
                }
                else
                {
                    UnityEngine.Debug.Log($"OnClosed 2");
                    // We are connecting to a new server, we can cancel all requests with a failure and clear the broadcast messagess that happened before
                    ClearAllRequestsAndMessages();
                }
                if (_nextConnection.Info == null)
                {
                    UnityEngine.Debug.Log($"OnClosed 3");
                    // We are disconnecting, go to the base state, don't try to reconnect
                    SwitchState<Disconnected>();
                }
                else
                {
                    UnityEngine.Debug.Log($"OnClosed 4");
                    // OnLostConnection is raised only on this reconnect path, not when
                    // disconnecting on purpose.
                    OnLostConnection?.Invoke();
                    // We are getting disconnected, try to  reconnect (with retries in case the server doesnt go back up immediately
                    ClearWebsocketHandlers(_websocket);
                    _websocket = null;
                    SwitchState<Connecting, SwitchServer>(_nextConnection);
                }
            }

            private void On(HasClosed msg)
            {
                _hasClosed = true;
            }

            /// <summary>
            /// Only records the target and closes the socket; the state change happens when the
            /// resulting HasClosed reaches Update.
            /// </summary>
            private void On(SwitchServer msg)
            {
                _nextConnection = msg;
                _websocket.Close();
            }

            private void On(HasErrored msg)
            {
                UnityEngine.Debug.LogWarning($"OnError: {msg.Exception}");
            }
        }

        /// <summary>
        /// Typed entry point for request/response calls: bodies, responses and request wrappers
        /// each come from their own pool, and the three Return overloads put each kind back.
        /// </summary>
        public class Requestor<O, I> where O : WsRequestMsg, new()
                                     where I : WsResponseMsg, new()
        {
            readonly VerySimplePool<O>                _msgPool = new VerySimplePool<O>(3);
            readonly VerySimplePool<I>                _resPool = new VerySimplePool<I>(3);
            readonly VerySimplePool<WsRequest<O, I>>  _reqPool = new VerySimplePool<WsRequest<O, I>>(3);
            public   O GetMsgObj() => _msgPool.GetItem();

            /// <summary>
            /// Stamps the body with a fresh id and the message kind, sets the deadline to Time.time
            /// plus timeout (e.g. 12 + 15 gives 27), pairs a pooled request with an empty pooled
            /// response and queues it; it is sent at once only when connected. shouldRetryCallback
            /// is consulted only when a send fails, not on timeouts.
            /// </summary>
            public WsRequestHandle Request(Action<I>                successCallback,
                                           Action<Exception>        exceptionCallback,
                                           Func<WsRequestFailure, bool> shouldRetryCallback,
                                           float                    timeout,
                                           int                      messageId,
                                           O                        body = null)
            {
                if (exceptionCallback == null)
                {
                    throw new Exception("exceptionCallback is no longer optional");
                }
                var deadline = Time.time + timeout;
                // _lastRequestId starts at 1 and is pre-incremented, so the first id is 2 and each
                // request gets the next integer.
                var id = ++_lastRequestId;
                body.ReqId  = id;
                body.MsgKind = messageId;

                var req = _reqPool.GetItem();
                var res = _resPool.GetItem();
                req.Reset(id, body, successCallback, exceptionCallback, shouldRetryCallback, deadline, res, this);
                return Instance.EnqueueRequest(req);
            }

            public void Return(O         msgObj)      => _msgPool.ReturnItem(msgObj);
            public void Return(I         responseObj) => _resPool.ReturnItem(responseObj);
            public void Return(WsRequest<O, I> requestObj)  => _reqPool.ReturnItem(requestObj);
        }

        /// <summary>
        /// Address and session id of one connection; Equals compares both values and expects a
        /// non-null other.
        /// </summary>
        private class ConnectInfo : IEquatable<ConnectInfo>
        {
            public string  ServerAddr;
            public NGuid    SessionId;

            public ConnectInfo(string serverAddr, NGuid sessionId)
            {
                ServerAddr    = serverAddr;
                SessionId = sessionId;
            }

            public bool Equals(ConnectInfo other)
            {
                return ServerAddr == other.ServerAddr && SessionId == other.SessionId;
            }
        }

        /// <summary>
        /// Non-generic base that lets one dictionary hold the listener sets of every message type
        /// and dispatch without knowing T.
        /// </summary>
        public abstract class BroadcastListeners
        {
            public abstract void OnBroadcastMessage(IWsMsg msg);
        }
        public sealed class BroadcastListeners<T> : BroadcastListeners where T : IWsMsg
        {
            private readonly List<IBroadcastListener<T>> _listeners = new List<IBroadcastListener<T>>();

            /// <summary>
            /// The cast holds because sets are stored under typeof(T) and looked up by the
            /// message's exact runtime type; listeners run in the order they were added.
            /// </summary>
            public override void OnBroadcastMessage(IWsMsg msg)
            {
                var m = (T)msg;
                var count = _listeners.Count;
                for (int i = 0; i < count; ++i)
                {
                    _listeners[i].OnBroadcastMessage(m);
                }
            }

            /// <summary>
            /// A listener that is already present is not added again, so registering twice still
            /// means one call per message.
            /// </summary>
            public void Add(IBroadcastListener<T> listener)
            {
                if (!_listeners.Contains(listener))
                {
                    _listeners.Add(listener);
                }
            }

            /// <summary>
            /// Removes the listener if present and does nothing otherwise.
            /// </summary>
            public void Remove(IBroadcastListener<T> listener)
            {
                _listeners.Remove(listener);
            }
        }
    }
}
