/*
 * Sends JSON account and client-check calls to the backend over one shared HttpClient, and reports
 * each outcome only through callbacks the caller supplies. Each public method builds a request
 * object and hands it to SendRequest. SendRequest loops over SendSingleRequest, which serializes
 * the object with JsonUtility, PUTs it to the server URL plus "/api/" plus the method name, and
 * parses the reply into the response type. The static constructor runs the release-settings guard
 * before creating the client, and when production is selected it installs the certificate check
 * first. A request exception is retried only while the caller's retry callback returns true; every
 * other outcome ends the loop.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bounce.Unmanaged;
using UnityEngine;
using UnityEngine.Networking;

public static class BackendHttpsRequests
{
    /// <summary>
    /// This caps the per-call timeouts and is also the client's default Timeout; only a shorter
    /// timeout gets its own cancellation token.
    /// </summary>
    const int MAX_TIMEOUT_IN_SECONDS = 15;
    private const bool LOG_ERRORS = true;

    /// <summary>
    /// These request and response types use public fields because JsonUtility serializes public
    /// fields. Their field names are the JSON keys, so renaming a field changes what the server
    /// receives or what gets parsed back.
    /// </summary>
    public class SigninViaSteamRequest
    {
        public string Alias;
        public string SessionTicket;

        public SigninViaSteamRequest(string _alias, string _sessionTicket)
        {
            Alias = _alias;
            SessionTicket = _sessionTicket;
        }
    }
    
    public class SigninViaSteamResponse
    {
        public string Alias;
        public int ResCode;
        public string SessionId;
        public string UserIdNoncrit;
    }

    public class SigninRequest
    {
        public string Password;
        public string SignInName;

        public SigninRequest(string _password, string _signInName)
        {
            Password = _password;
            SignInName = _signInName;
        }
    }

    public class SigninResponse
    {
        public string Alias;
        public int ResCode;
        public NGuid SessionId;
        public string UserIdNoncrit;
    }

    public class SignoutRequest
    {
        public string SessionId;

        public SignoutRequest(NGuid _sessionId)
        {
            // The NGuid is sent in its string form, because the wire field is a string.
            SessionId = _sessionId.ToString();
        }
    }

    public class SignoutResponse
    {
        public string Reason;
        public bool Success;
    }

    public class EmailTakenRequest
    {
        public string Email;

        public EmailTakenRequest(string _email)
        {
            Email = _email;
        }
    }

    public class EmailTakenResponse
    {
        public string Reason;
        public bool Success;
        public bool Taken;
    }

    public class SigninNameTakenRequest
    {
        public string SignInName;

        public SigninNameTakenRequest(string _signInName)
        {
            SignInName = _signInName;
        }
    }

    public class SigninNameTakenResponse
    {
        public string Reason;
        public bool Success;
        public bool Taken;
    }

    public class SignupRequest
    {
        public string Email;
        public string Password;
        public string SignInName;

        public SignupRequest(string _email, string _password, string _signInName)
        {
            Email = _email;
            Password = _password;
            SignInName = _signInName;
        }
    }

    public class SignupResponse
    {
        public string Reason;
        public bool Success;
    }

    public class CheckClientRequest
    {
        public string Sha;
        public int Version;

        public CheckClientRequest(string _sha, int _version)
        {
            Sha = _sha;
            Version = _version;
        }
    }

    public class CheckClientResponse
    {
        public bool Success;
    }
    
    private static readonly HttpClient _client;

    /// <summary>
    /// This runs once, on first use of the class, so BackendManager.Instance must already exist by
    /// then. If this constructor throws, every later use of the type throws a
    /// TypeInitializationException.
    /// </summary>
    static BackendHttpsRequests()
    {
        var handler = new WebRequestHandler();
        handler.UseDefaultCredentials = true;
        handler.AllowPipelining = true;

        var o = BackendManager.Instance;
        // The guard runs before the production check, so a non-production setup shows the quit
        // message even though the client still gets built.
        Backend.AssertUsingProductionInRelease();
        if (o.Options.UseProduction)
        {
            // Only production connections get the key check; otherwise the handler keeps its
            // default certificate validation.
            handler.ServerCertificateValidationCallback = Backend.ValidateServerCertificate;
        }

        _client = HttpClientCreator.Create(handler);

        // This timeout applies to calls that do not pass their own cancellation token.
        _client.Timeout = TimeSpan.FromSeconds(MAX_TIMEOUT_IN_SECONDS);
    }

    /// <summary>
    /// Makes one attempt and returns true only when the caller should send again. That happens only
    /// when an HttpRequestException is thrown and shouldRetryCallback approves it. Every other path
    /// reports through a callback and returns false.
    /// </summary>
    private static async Task<bool> SendSingleRequest<O, I>(string method, O body, int timeout, Action<I> successCallback, Action<Exception> exceptionCallback, Func<object, bool> shouldRetryCallback)
    {
        string bodyJson;
        string url;

        try
        {
            // The prefix is built lazily on the first send, so the ServerUrl value at that moment
            // is used for the rest of the run.
            if (_urlSansMethod == null)
            {
                _urlSansMethod = BackendManager.ServerUrl + "/api/";
            }

            // Serialization and URL errors are caught here, so they reach exceptionCallback before
            // any network traffic happens.
            bodyJson = JsonUtility.ToJson(body);
            url = _urlSansMethod + method;
        }
        catch (Exception e)
        {
            MaybeLogException(method, e);
            exceptionCallback(e);
            return false;
        }

        try
        {
            using (var content = new StringContent(bodyJson, Encoding.UTF8, "application/json"))
            {
                // A timeout below 15 seconds gets a cancellation token of that length; 15 or more
                // relies on the client Timeout instead. For example, 5 cancels after 5 seconds,
                // while 30 still stops at 15. A cancellation surfaces as TaskCanceledException,
                // which the last catch reports without retrying.
                var sendTask = timeout < MAX_TIMEOUT_IN_SECONDS ? 
                _client.PutAsync(url, content, new CancellationTokenSource(TimeSpan.FromSeconds(timeout)).Token) 
                : _client.PutAsync(url, content);

                using (var response = await sendTask)
                {
                    // A non-2xx status is reported as a failure and never retried, whatever the
                    // retry callback would say.
                    if (!response.IsSuccessStatusCode)
                    {
                        var exception = new Exception("Message failed with code: " + response.StatusCode);
                        MaybeLogException(method, exception);
                        exceptionCallback(exception);
                    }
                    else
                    {
                        var resultJson = await response.Content.ReadAsStringAsync();
                        try
                        {
                            // An exception thrown from inside successCallback is also caught here
                            // and reported as a parse error, together with the raw JSON.
                            var res = JsonUtility.FromJson<I>(resultJson);
                            successCallback(res);
                        }
                        catch (Exception e)
                        {
                            MaybeLogException(method, e);
                            exceptionCallback(new Exception("Error on parsing result:" + e.Message + "\n\nJson:\n" + resultJson));
                        }
                    }
                    
                    // This returns false for both success and failure responses, so a response of
                    // any kind ends the retry loop.
                    return false;
                }
            }
        }
        catch (HttpRequestException requestException)
        {
            // The "is object" test is a null check, so with no retry callback every request
            // exception is reported once.
            if ((shouldRetryCallback is object) && shouldRetryCallback(requestException))
            {
                return true;
            }
            else
            {
                MaybeLogException(method, requestException);
                exceptionCallback(requestException);
                return false;
            }
        }
        catch (Exception e)
        {
            MaybeLogException(method, e);
            exceptionCallback(e);
            return false;
        }
    }

    private static void MaybeLogException(string method, Exception e)
    {
        // The round-trip "O" format gives a full timestamp, which lets log lines be matched to
        // individual requests.
        if (LOG_ERRORS) Debug.LogError($"[HttpsReqLog {method} {DateTime.Now:O}] {e}");
    }

    private static string _urlSansMethod;

    /// <param name="timeout">in seconds, must not exceed {MAX_TIMEOUT_IN_SECONDS}</param>
    private static async void SendRequest<O, I>(string method, O body, Action<I> successCallback, Action<Exception> exceptionCallback, Func<object, bool> shouldRetryCallback, int timeout = MAX_TIMEOUT_IN_SECONDS)
    {
        // Because SendRequest is async void, callers cannot await it or catch its exceptions, and
        // results arrive only through the callbacks. Retries are sent immediately, with no delay,
        // for as long as shouldRetryCallback keeps approving them.
        var retry = false;

        do
        {
            retry = await SendSingleRequest<O, I>(method, body, timeout, successCallback, exceptionCallback, shouldRetryCallback);
        } 
        while (retry);
    }
    
    /// <summary>
    /// Reads a finished UnityWebRequest the same way SendSingleRequest reads a response. HTTP
    /// errors are reported without a retry. Network errors are retried when the callback allows it,
    /// and that callback receives the error string rather than an exception. Otherwise the body
    /// text is parsed into T. It returns true only to ask for a retry.
    /// </summary>
    private static bool HandleResult<T>(UnityWebRequest req, Action<T> successCallback, Action<Exception> exceptionCallback, Func<object, bool> shouldRetryCallback = null)
    {
        if (req.isHttpError)
        {
            exceptionCallback(new Exception(req.error));
            return false;
        }
        else if (req.isNetworkError)
        {
            if (shouldRetryCallback is object && shouldRetryCallback(req.error))
            {
                return true;
            }

            exceptionCallback(new Exception(req.error));
            return false;
        }
        else
        {
            var resultJson = req.downloadHandler.text;
            try
            {
                var res = JsonUtility.FromJson<T>(resultJson);
                successCallback(res);
            }
            catch (Exception e)
            {
                exceptionCallback(new Exception("Error on parsing result:" + e.Message + "\n\nJson:\n" + resultJson));
            }

            return false;
        }
    }

    /// <summary>
    /// Each public call returns at once, and the method string is appended to the API prefix; for
    /// example, "signin_via_steam" becomes ServerUrl + "/api/signin_via_steam".
    /// </summary>
    public static void SigninViaSteam(string alias, string sessionTicket, Action<SigninViaSteamResponse> successCallback, Action<Exception> exceptionCallback, Func<object, bool> shouldRetryCallback = null)
    {
        var obj = new SigninViaSteamRequest(alias, sessionTicket);
        SendRequest("signin_via_steam", obj, successCallback, exceptionCallback, shouldRetryCallback, MAX_TIMEOUT_IN_SECONDS);
    }

    /// <summary>
    /// The password comes first here and in SigninRequest's constructor, ahead of the sign-in name.
    /// </summary>
    public static void Signin(string password, string username, Action<SigninResponse> successCallback, Action<Exception> exceptionCallback, Func<object, bool> shouldRetryCallback = null)
    {
        var obj = new SigninRequest(password, username);
        SendRequest("signin", obj, successCallback, exceptionCallback, shouldRetryCallback, MAX_TIMEOUT_IN_SECONDS);
    }

    public static void Signout(NGuid sessionIdStr, Action<SignoutResponse> successCallback, Action<Exception> exceptionCallback, Func<object, bool> shouldRetryCallback, int timeout = -1)
    {
        var obj = new SignoutRequest(sessionIdStr);
        SendRequest("signout", obj, successCallback, exceptionCallback, shouldRetryCallback, MAX_TIMEOUT_IN_SECONDS);
    }

    public static void EmailTaken(string emailAddress, Action<EmailTakenResponse> successCallback, Action<Exception> exceptionCallback, Func<object, bool> shouldRetryCallback = null)
    {
        var obj = new EmailTakenRequest(emailAddress);
        SendRequest("email_taken", obj, successCallback, exceptionCallback, shouldRetryCallback, MAX_TIMEOUT_IN_SECONDS);
    }

    public static void SigninNameTaken(string username, Action<SigninNameTakenResponse> successCallback, Action<Exception> exceptionCallback, Func<object, bool> shouldRetryCallback = null)
    {
        var obj = new SigninNameTakenRequest(username);
        SendRequest("signin_name_taken", obj, successCallback, exceptionCallback, shouldRetryCallback, MAX_TIMEOUT_IN_SECONDS);
    }

    public static void Signup(string emailAddress, string password, string username, Action<SignupResponse> successCallback, Action<Exception> exceptionCallback, Func<object, bool> shouldRetryCallback = null)
    {
        var obj = new SignupRequest(emailAddress, password, username);
        SendRequest("signup", obj, successCallback, exceptionCallback, shouldRetryCallback, MAX_TIMEOUT_IN_SECONDS);
    }

    public static void CheckClient(string sha, int apiVersion, Action<CheckClientResponse> successCallback, Action<Exception> exceptionCallback, Func<object, bool> shouldRetryCallback = null)
    {
        var obj = new CheckClientRequest(sha, apiVersion);
        SendRequest("check_client", obj, successCallback, exceptionCallback, shouldRetryCallback, MAX_TIMEOUT_IN_SECONDS);
    }
}
