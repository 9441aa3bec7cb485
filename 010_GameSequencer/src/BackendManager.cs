/*
 * Tracks the user's backend session as a state machine. A username/password or Steam sign-in over
 * HTTPS stores the session id, user id and alias in static fields, then switches to
 * RedeemingSessionIdForConnection, which asks BackendSocketClient to connect to ServerUrl.
 * Websocket open, lost and close events are turned into messages, and the current state decides
 * whether they move it between ConnectionNormal, WaitingForServerConnection and Disconnected.
 * ServerUrl is filled by a coroutine once ServerScanner reports an active server. Renames, whether
 * started locally or received as a broadcast, update Username, the Photon player name and
 * OnLocalUserNameUpdated listeners.
 */
using System;
using System.Collections;
using System.Linq;
using Bounce.Unmanaged;
using GarteTro;
using UnityEngine;
using Debug = UnityEngine.Debug;

[CreateAssetMenu(fileName = "BackendOptions", menuName = "Backend/BackendOptions")]
public class BackendOptions : ScriptableObject
{
    public bool         UseProduction = false;
    public string       Server = "https://staging2.backend.example";
}

public class BackendManager : SingletonStateMBehaviour<BackendManager>, IBroadcastListener<Api4UsernameUpdated>
{
    /// <summary>
    /// Seconds WaitingForServerConnection waits for a WsOpen before it gives up and switches to
    /// Disconnected.
    /// </summary>
    const float TIME_ALLOWED_BEFORE_ASSUMING_CONNECTION_LOST    = 30f;
    
    // messages ////////////////////////////////////////

    private class DoSignOut              : Message { };
    private class WsOpen                    : Message { };
    private class WsLost                    : Message { };
    private class WsClose                   : Message { };
    
    // states //////////////////////////////////////////

    public class Disconnected : State
    {
        public Disconnected()
        {
            // All four messages are ignored here, so websocket events cannot move the machine out
            // of this state; only an explicit SwitchState leaves it.
            Ignore<DoSignOut,WsOpen,WsLost,WsClose>();
        }

        public override void Begin()
        {
            // Clearing the session on entry means any route into this state drops the old session
            // id.
            SessionId = default;
        }
    }

    private class SignedOut : State
    {
        public SignedOut()
        {
            Ignore<DoSignOut,WsOpen,WsLost,WsClose>();
        }

        public override void Begin()
        {
            SessionId = default;
        }
    }

    private class SigningOut : State
    {
        public SigningOut()
        {
            Ignore<DoSignOut,WsOpen,WsLost,WsClose>();
        }

        public override void Begin()
        {
            // The retry callback decrements first, so it answers true on its first three calls (2,
            // 1, 0) and false on the fourth.
            var retries = 3;
            BackendHttpsRequests.Signout(
                SessionId,
                (resp) =>
                {
                    SwitchState<SignedOut>();
                },
                (e) =>
                {
                    // A failed signout ends in Disconnected rather than SignedOut, and both states
                    // clear SessionId in Begin. The request above reads SessionId before either
                    // switch clears it.
                    SwitchState<Disconnected>();
                },
                (_) =>
                {
                    retries--;
                    return retries >= 0;
                }
            );
        }
    }
    
    private class RedeemingSessionIdForConnection : State
    {
        public RedeemingSessionIdForConnection()
        {
            // Signing out before the socket opens goes through the HTTPS signout in SigningOut;
            // WsLost is ignored because no connection was open yet.
            Listen<DoSignOut>(On);
            ListenAndSwitch<WsOpen,   ConnectionNormal>();
            ListenAndSwitch<WsClose,  Disconnected>();
            Ignore<WsLost>();
        }

        public override void Begin()
        {
            // The result of this request comes back through the websocket events as WsOpen
            // (connected) or WsClose (back to Disconnected).
            BackendSocketClient.RequestSwitchServer(ServerUrl);
        }

        private void On(DoSignOut msg)
        {
            SwitchState<SigningOut>();
        }
    }

    private class ConnectionNormal : State
    {
        public ConnectionNormal()
        {
            // ConnectionNormal has id 5, the only state HasConnectionToBackend counts as
            // connected.
            ListenAndSwitch<DoSignOut, SigningOut>();
            ListenAndSwitch<WsLost,  WaitingForServerConnection>();
            Ignore<WsOpen>();
            ListenAndSwitch<WsClose, Disconnected>();
        }
    }
    
    private class WaitingForServerConnection : State
    {
        /// <summary>
        /// Absolute Time.time value, in seconds, after which the connection is treated as gone.
        /// </summary>
        private float _reconnectDeadline;

        public WaitingForServerConnection()
        {
            Listen<DoSignOut>(On);
            Listen<WsOpen>   (On);
            ListenAndSwitch<WsClose, Disconnected>();
            Ignore<WsLost>();
        }

        public override void Begin()
        {
            Log("May have lost connection to backend. Checking");
            // For example, entering at Time.time 100 gives a deadline of 130; the first Update
            // after 130 switches to Disconnected unless WsOpen arrived first.
            _reconnectDeadline = Time.time + TIME_ALLOWED_BEFORE_ASSUMING_CONNECTION_LOST;
        }

        public override void Update()
        {
            if (Time.time > _reconnectDeadline)
            {
                SwitchState<Disconnected>();
            }
        }

        private void On(WsOpen msg)
        {
            Log("Got the connection again");
            SwitchState<ConnectionNormal>();
        }

        private void On(DoSignOut msg)
        {
            // Unlike the other states, signing out here closes the socket and goes straight to
            // Disconnected without the HTTPS signout that SigningOut sends.
            BackendSocketClient.Disconnect();
            SwitchState<Disconnected>();
        }
    }
    
    // fields //////////////////////////////////////////

    public                         BackendOptions Options;

    /// <summary>
    /// Null until WaitForServerScannerToHaveFoundSomething assigns it; WaitForServerAndThen polls
    /// for that.
    /// </summary>
    public static string ServerUrl { get; private set; }

    /// <summary>
    /// Set only by InReasonablePlaceToPesterUser and never cleared here; until then NotifyUser
    /// shows nothing.
    /// </summary>
    private static bool _inReasonablePlaceToPesterUser;

    /// <summary>
    /// Static session data written by the sign-in callbacks and read by the states, so every state
    /// instance sees the same values.
    /// </summary>
    public static NGuid SessionId;
    public static string Username = "EditorGM";
    public static PlayerGuid TSUserID;
    public static SigninMethodKind SigninMethod;
    
    /// <summary>
    /// Depends on the ids given in OnSetupInternals: only id 5 passes the check. False when no
    /// instance exists.
    /// </summary>
    public static bool          HasConnectionToBackend  => HasInstance && !(Instance.CurrentState.ID < 5);
    public static bool          ShouldRetry             => HasConnectionToBackend;

    public static event Action OnLocalUserNameUpdated;

    protected override void OnSetupInternals()
    {
        // These ids order the states for HasConnectionToBackend, so renumbering them changes what
        // counts as connected.
        AddState<SignedOut>(0, true);
        AddState<Disconnected>(1);
        AddState<SigningOut>(2);
        AddState<RedeemingSessionIdForConnection>(3);
        AddState<WaitingForServerConnection>(4);
        AddState<ConnectionNormal>(5);
        
        // Paired with UnregisterFromBroadcast in OnInstanceDestroy; this is how OnBroadcastMessage
        // receives Api4UsernameUpdated.
        BackendSocketClient.RegisterForBroadcast(this);
    }

    protected override void OnInstanceSetup()
    {
        Noisy = DevSettings.NoisyStateMachines;

        // Removing before adding keeps exactly one subscription even if setup runs more than once.
        BackendSocketClient.OnOpen -= OnWebsocketOpen;
        BackendSocketClient.OnOpen += OnWebsocketOpen;

        BackendSocketClient.OnLostConnection -= OnWebsocketLostConnection;
        BackendSocketClient.OnLostConnection += OnWebsocketLostConnection;
        
        BackendSocketClient.OnClose -= OnWebsocketClose;
        BackendSocketClient.OnClose += OnWebsocketClose;


        StartCoroutine(WaitForServerScannerToHaveFoundSomething());
    }

    protected override void OnInstanceDestroy()
    {
        BackendSocketClient.UnregisterFromBroadcast(this);
    }

    public void InReasonablePlaceToPesterUser()
    {
        _inReasonablePlaceToPesterUser = true;
    }

    private static void NotifyUser(string msg)
    {
        if (_inReasonablePlaceToPesterUser)
        {
            SystemMessage.DisplayInfoText(msg, 2.5f);
        }
    }

    private static IEnumerator WaitForServerScannerToHaveFoundSomething()
    {
        // Waits each frame until the scanner reports an active server, then picks one at random.
        yield return new WaitUntil(() => ServerScanner.HasActiveServers);
        ServerUrl = ServerScanner.GetRandomActiveServer();
    }


    public static IEnumerator WaitForServerAndThen(Action callback)
    {
        // Polls each frame until ServerUrl is set, then invokes the callback once; a null callback
        // is allowed.
        yield return new WaitUntil(() => ServerUrl != null);
        callback?.Invoke();
    }

    /// <summary>
    /// The socket callbacks only post messages, so each state's Listen/Ignore table decides the
    /// reaction.
    /// </summary>
    private void OnWebsocketOpen()
    {
        Msg<WsOpen>();
    }

    private void OnWebsocketLostConnection()
    {
        Msg<WsLost>();
    }

    private void OnWebsocketClose()
    {
        Msg<WsClose>();
    }

    public static void SignIn(string username, string password, Action onSucceed, Action<string> onFailed)
    {
        Instance.SignInImpl(username, password, onSucceed, onFailed);
    }

    private void SignInImpl(string username, string password, Action onSucceed, Action<string> onFailed)
    {
        // Outside SignedOut the call does nothing, and neither callback fires.
        if (CurrentState.Is<SignedOut>())
        {
            var retries = 3;
            BackendHttpsRequests.Signin(
                password,
                username,
                (resp) =>
                {
                    // Code 0 stores the identity and starts the connection; 3 means bad
                    // credentials; 1 and 2 are internal errors; any other code is reported with
                    // its number.
                    switch (resp.ResCode)
                    {
                        case 0:
                            Username = resp.Alias;
                            SessionId = resp.SessionId;
                            TSUserID = new PlayerGuid(new NGuid(resp.UserIdNoncrit));
                            SigninMethod = SigninMethodKind.BRSignin;
                            // The switch happens before onSucceed, so the callback runs while the
                            // socket is still being set up, not yet in ConnectionNormal.
                            SwitchState<RedeemingSessionIdForConnection>();
                            onSucceed?.Invoke();
                            break;

                        case 3:
                            onFailed?.Invoke("Username or Password not recognised");
                            break; 
                        
                        case 1:
                        case 2:
                            onFailed?.Invoke("Internal error");
                            break;
                        
                        default:
                            onFailed?.Invoke("Unknown error code: " + resp.ResCode);
                            break;
                    }
                },
                (e) =>
                {
                    // Reached after the retry callback below has refused (three retries); the
                    // machine is put back in SignedOut so a later SignIn is accepted.
                    SwitchState<SignedOut>();
                    onFailed?.Invoke("Backend or connection failure");
                },
                (_) =>
                {
                    retries --;
                    return retries >= 0;
                }
            );
        }
    }

    public enum SigninMethodKind
    {
        BRSignin,
        Steam
    }


    public static void SignInWithSteam(System.Action onSucceed, Action<string> onFailed)
    {
        // Only ConnectionNormal counts here, so a call during redeeming or waiting starts a fresh
        // Steam sign-in.
        if (HasConnectionToBackend)
        {
            if (onSucceed != null) onSucceed.Invoke();
        }
        else
        {
            Instance.SignInWithSteamImpl(onSucceed, onFailed);
        }
    }

    public void SignInWithSteamImpl(System.Action onSucceed, Action<string> onFailed, int ticketAttempts = 0)
    {
        SteamAuth.RequestAuthSessionTicket(
            (sessionTicket) =>
            {
                GetBRSessionFromSteamSession(sessionTicket, onSucceed, onFailed);
            },
            (e) =>
            {
                // Attempts 0, 1 and 2 each schedule a retry two seconds later with the count plus
                // one; the failure at attempt 3 reports, so Steam is asked four times in all.
                if (ticketAttempts < 3)
                {
                    StartCoroutine(RetrySteamGetSession(onSucceed, onFailed, ticketAttempts));
                }
                else
                {
                    onFailed?.Invoke("Unable to aquire session ticket from Steam");
                }
            }
        );
    }

    private void GetBRSessionFromSteamSession(SteamAuth.SessionTicket sessionTicket, System.Action onSucceed, Action<string> onFailed, int fullAttempts = 0)
    {
        // The Steam persona name is sent as the alias and reused in the failure message.
        var alias = Steamworks.SteamFriends.GetPersonaName();

        int retries = 3;
        BackendHttpsRequests.SigninViaSteam(alias, sessionTicket.Ticket, (resp) =>
        {
            // The ticket is disposed once any response arrives, whatever the code; on the error
            // path it is kept and reused by RetryBRGetSession.
            sessionTicket.Dispose();

            if (resp.ResCode == 0)
            {
                Username = resp.Alias;
                // The session id arrives as a string here; if it does not parse, SessionId becomes
                // the default value.
                SessionId = NGuid.TryParse(resp.SessionId, out NGuid guid) ? guid : default;
                TSUserID = new PlayerGuid(new NGuid(resp.UserIdNoncrit));
                SigninMethod = SigninMethodKind.Steam;
                SwitchState<RedeemingSessionIdForConnection>();
                onSucceed?.Invoke();
            }
            else
            {
                string failMessage = $"Could not authenticate {alias}.";

                // Code 2 names Steam ownership, negative codes are shown in full, and other
                // non-zero codes get only the base message.
                if (resp.ResCode == 2)
                {
                    failMessage += " Could not confirm ownership from steam.";
                }
                else if (resp.ResCode < 0)
                {
                    failMessage += $" AuthFailure({resp.ResCode})";
                }

                onFailed?.Invoke(failMessage);
            }
        },
        (e) =>
        {
            // Up to ten delayed retries, each with its own three quick retries, so the request is
            // started at most eleven times.
            if (fullAttempts < 10)
            {
                StartCoroutine(RetryBRGetSession(sessionTicket, onSucceed, onFailed, fullAttempts));
            }
            else
            {
                onFailed?.Invoke("Seems to be a backend failure");
            }
        },
        (_) =>
        {
            retries --;
            return retries >= 0;
        });
    }

    private IEnumerator RetrySteamGetSession(Action onSucceed, Action<string> onFailed, int ticketAttempts)
    {
        // Shown only after InReasonablePlaceToPesterUser has been called.
        NotifyUser("Couldnt get session ticket from steam, trying again in 2 seconds");
        Debug.Log("RetrySteamGetSession");
        yield return new WaitForSeconds(2);
        SignInWithSteamImpl(onSucceed, onFailed, ticketAttempts + 1);
    }

    private IEnumerator RetryBRGetSession(SteamAuth.SessionTicket sessionTicket, Action onSucceed, Action<string> onFailed, int fullAttempts)
    {
        NotifyUser("Couldnt get session from server, trying again in 4 seconds");
        yield return new WaitForSeconds(4);
        GetBRSessionFromSteamSession(sessionTicket, onSucceed, onFailed, fullAttempts + 1);
    }
    
    public static void StartUserRename()
    {
        string title = "Rename User";
        string msg1 = "Please enter your new username";
        string choice1 = "OK";
        string prefilled = Username;

        // RenameUser runs only on OK; the field starts filled with the current name.
        SystemMessage.AskForTextInput(title, msg1, choice1, RenameUser, null, "Cancel", null, prefilled);
    }

    private static void RenameUser(string newUserName)
    {
        // The check in the retry callback below compares before decrementing, so it answers true
        // four times (3, 2, 1, 0) and false on the fifth, one more than the other retry callbacks.
        var retries = 3;
        Api4.UpdateOwnUserAlias(newUserName, (resp) =>
        {
            if (resp.ResCode == 0)
            {
                // The local name and Photon name change only after the backend accepts the new
                // alias.
                Username = newUserName;
           
                PhotonNetwork.playerName = newUserName;

                OnLocalUserNameUpdated?.Invoke();
            }
            else
            {
                SystemMessage.SendSystemMessage("Rename User", $"User rename failed [err:{resp.ResCode}]", "OK");
            }
        }, (e) =>
        {
            SystemMessage.SendSystemMessage("Rename User", $"User rename failed [err: -1]", "OK");
        }, (_) =>
        {
            return retries-- >= 0;
        }, 15f);
    }

    public void OnBroadcastMessage(Api4UsernameUpdated msg)
    {
        // Broadcasts may concern any user; local fields change only when the id matches TSUserID,
        // while the campaign manager, if present, is told about every rename.
        PlayerGuid userId  = new PlayerGuid(msg.UserId);
        string     newName = msg.NewAlias;

        if (userId == TSUserID)
        {
            Username = newName;

            PhotonNetwork.playerName = newName;

            OnLocalUserNameUpdated?.Invoke();
        }

        if (CampaignSessionManager.HasInstance)
        {
            CampaignSessionManager.Instance.UserRenamed(userId, newName);
        }
    }
};
